/*
 * Holds a Postgres aggregate and builds one from a PgAggregate row. The factory copies the name,
 * state function, state type, argument type and owner, each with its schema held in a separate
 * string.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Aggregate : IAggregate
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public string SFuncName { get; set; }
        public string SFuncSchema { get; set; }
        public string STypeName { get; set; }
        public string STypeSchema { get; set; }
        public string ArgTypeName { get; set; }
        public string ArgTypeSchema { get; set; }
        public string Owner { get; set; }
    }

    public static class AggregateFactory
    {
        public static IAggregate Create(PgAggregate pgAggregate)
        {
            // Oid keeps its default of zero and Comment stays null because neither is copied here,
            // so two aggregates built this way never differ by Oid.
            return new Aggregate
            {
                Name = pgAggregate.AggName,
                SchemaName = pgAggregate.AggSchema,
                SFuncName = pgAggregate.SFuncName,
                SFuncSchema = pgAggregate.SFuncSchema,
                STypeName = pgAggregate.STypeName,
                STypeSchema = pgAggregate.STypeSchema,
                ArgTypeName = pgAggregate.ArgTypeName,
                ArgTypeSchema = pgAggregate.ArgTypeSchema,
                Owner = pgAggregate.Owner
            };
        }
    }
}
