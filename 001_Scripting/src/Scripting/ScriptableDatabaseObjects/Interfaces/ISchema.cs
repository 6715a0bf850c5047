/*
 * Describes a schema as a named object with an owner name, a system-schema flag, and a separate
 * getter-only list for each kind of object it can contain, from tables and views through operators
 * and text search objects to triggers and types. Callers reach a contained object by walking the
 * list for its kind, because the interface offers no lookup by name or oid.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using System.Collections;
using System.Collections.Generic;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface ISchema : INameable
    {
        string Owner { get; }
        bool IsSystemSchema { get; }
        IList<ITable> Tables { get; }
        IList<IView> Views { get; }
        IList<ISequence> Sequences { get; }
        /// <summary>
        /// The schema keeps its own index list, while each IIndex also points back to its table.
        /// </summary>
        IList<IIndex> Indices { get; }
        IList<IFunction> Functions { get; }
        IList<IAggregate> Aggregates { get; }
        IList<ICollation> Collations { get; }
        IList<IConversion> Conversions { get; }
        IList<IDomain> Domains { get; }
        IList<IForeignTable> ForeignTables { get; }
        IList<IMaterializedView> MaterializedViews { get; }
        IList<IOperator> Operators { get; }
        IList<IOperatorClass> OperatorClasses { get; }
        IList<IOperatorFamily> OperatorFamilies { get; }
        IList<IRule> Rules { get; }
        IList<ITextSearchConfiguration> TextSearchConfigurations { get; }
        IList<ITextSearchDictionary> TextSearchDictionaries { get; }
        IList<ITextSearchParser> TextSearchParsers { get; }
        IList<ITextSearchTemplate> TextSearchTemplates { get; }
        IList<ITrigger> Triggers { get; }
        IList<IType> Types { get; }
    }
}
