/*
 * Copies a PgExtension row's name, Oid, schema name and version into an Extension model; Create
 * does not assign Comment, so it stays null.
 */
using Catalogs;
using System;

namespace DatabaseObjects.Postgres
{
    public class Extension: IExtension
    {
        public string Version { get; set; }
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
    }
    public class ExtensionFactory
    {
        public static IExtension Create(PgExtension pgExtension)
        {
            return new Extension
            {
                Name = pgExtension.ExtName,
                Oid = pgExtension.Oid.Value,
                SchemaName = pgExtension.SchemaName,
                Version = pgExtension.ExtVersion,
            };
        }
    }
}
