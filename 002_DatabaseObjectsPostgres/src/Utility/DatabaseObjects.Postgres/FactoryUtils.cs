/*
 * Parses PostgreSQL ACL text into ObjectAcl entries, one per grantee/grantor item, each listing
 * the privileges granted and which carry grant option. Null or blank input yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public static class FactoryUtils
    {
        public static List<ObjectAcl> CreatePrivileges(string acl)
        {
            var objectAcls = new List<ObjectAcl>();
            if (!string.IsNullOrWhiteSpace(acl))
            {
                acl = acl.Substring(1, acl.Length - 2);  //Remove the leading and trailing braces.
                var splits = acl.Split(",", StringSplitOptions.RemoveEmptyEntries);
                foreach (var split in splits)
                {
                    //split grantee = chars/grantor
                    var granteeGrantorChars = split.Split(new[] { '=', '/' });
                    var objectAcl = new ObjectAcl
                    {
                        Grantee = string.IsNullOrWhiteSpace(granteeGrantorChars[0]) ? "PUBLIC" : granteeGrantorChars[0],
                        Grantor = granteeGrantorChars[2],
                        Privileges = new List<Privilege>()
                    };
                    objectAcl.Name = objectAcl.Grantee + '/' + objectAcl.Grantor;
                    var privilegeDictionary = new Dictionary<char, string>()
                    {
                        {'X',"EXECUTE"},
                        {'r',"SELECT"},
                        {'a',"INSERT"},
                        {'d',"DELETE"},
                        {'D',"TRUNCATE"},
                        {'x',"REFERENCES"},
                        {'t',"TRIGGER"},
                        {'c',"CONNECT"},
                        {'C',"CREATE"},
                        {'T',"TEMPORARY"},
                        {'U',"USAGE"},
                        {'w',"UPDATE"},
                        {'m',"MAINTAIN"}
                    };
                    var privileges = granteeGrantorChars[1];
                    // Each letter maps through the table to a privilege name, and an unmapped
                    // letter makes the dictionary lookup throw. An asterisk marks the privilege
                    // just before it as grantable, so arw* yields SELECT, INSERT and UPDATE, with
                    // grant option on UPDATE.
                    foreach (char privilege in privileges)
                    {
                        if (privilege == '*')
                        {
                            objectAcl.Privileges.Last().WithGrantOption = true;
                        }
                        else
                        {
                            objectAcl.Privileges.Add(new Privilege { Name = privilegeDictionary[privilege] });
                        }
                    }
                    objectAcls.Add(objectAcl);
                }
            }

            return objectAcls;
        }
    }
}
