/*
 * Records the privilege names granted to one grantee on a named object, tagged with the kind of
 * object being compared.
 */
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using System.Collections.Generic;

namespace Scripting.Differences.Interfaces
{
    public class NewPrivilegesDifference : DatabaseObjectName
    {
        public ComparisonObjectType ComparisonObjectType { get; set; }
        public string Grantee { get; set; }
        public List<string> Privileges { get; set; }
    }
}
