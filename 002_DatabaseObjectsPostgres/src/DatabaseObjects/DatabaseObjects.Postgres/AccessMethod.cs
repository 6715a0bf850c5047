/*
 * Holds a Postgres access method and builds one from a PgAm catalog row. The factory copies name,
 * schema, oid and handler, and always sets the type to Index. It never sets Comment, so Comment
 * stays null.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class AccessMethod : IAccessMethod
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public string HandlerFunction { get; set; }
        public AccessMethodType AmType { get; set; }
    }

    public static class AccessMethodFactory
    {
        public static IAccessMethod Create(PgAm pgAm)
        {
            return new AccessMethod
            {
                Name = pgAm.AmName,
                SchemaName = pgAm.NspName,
                Oid = pgAm.Oid.Value,
                HandlerFunction = pgAm.AmHandler,
                AmType = AccessMethodType.Index
            };
        }
    }
}
