/*
 * Builds an IEnum from a PgType row, resolving schema and owner through the catalog; enum labels
 * looked up by the type's Oid keep their list order, and a type without labels gets an empty list.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public static class EnumFactory
    {
        public static IEnum Create(PgCatalog catalog, PgType enumType)
        {
            return new DbEnum
            {
                Oid = enumType.Oid.Value,
                Name = enumType.TypName,
                SchemaName = catalog.PgNamespaces[enumType.TypNamespace].NspName,
                Owner = catalog.PgRoles[enumType.TypOwner].RolName,
                Labels = (catalog.PgEnumLabels.TryGetValue(enumType.Oid, out var labels) ? labels : null)?.Select(e => new DatabaseObjectName(e.EnumLabel)).ToList<IEnumLabel>() ?? new List<IEnumLabel>()
            };
        }
    }
}
