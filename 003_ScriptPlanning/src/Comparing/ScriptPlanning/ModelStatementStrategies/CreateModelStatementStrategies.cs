/*
 * Turns a model object into a ScriptStatement of a fixed StatementType by passing it to the
 * configured statement builder, but only when the object is of the builder's type T; any other
 * object yields null.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public class CreateObjectScripter<T>(Scripting.Statement<T> createStatementBuilder, StatementType statementType) : ICreateObjectScripter where T : class
{
    private Scripting.Statement<T> CreateStatementBuilder { get; } = createStatementBuilder;
    private StatementType StatementType { get; } = statementType;

    public ScriptStatement GetScript(INameable objectToScript)
    {
        if (objectToScript is not T table) return null;

        return new ScriptStatement
               (
                CreateStatementBuilder.Build(table),
                StatementType
               );
    }
}
