/*
 * Builds an IEnum from a Catalogs.V2 enum row whose schema and owner are already names. Labels
 * come from a map keyed by the type's Oid, keep their list order and default to an empty list. The
 * comment is copied.
 */
using Catalogs;
using Catalogs.V2;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public static class EnumMaker
    {
        public static IEnum Create(PgEnumType enumType, IDictionary<Oid, List<PgEnumLabel>> enumLabels)
        {
            return new DbEnum
            {
                Oid = enumType.Oid.Value,
                Name = enumType.TypName,
                SchemaName = enumType.TypNamespace,
                Owner = enumType.TypOwner,
                Labels = (enumLabels.TryGetValue(enumType.Oid, out var labels) ? labels : null)?.Select(e=>new DatabaseObjectName(e.EnumLabel)).ToList<IEnumLabel>() ?? new List<IEnumLabel>(),
                Comment = enumType.Comment,
            };
        }
    }
}
