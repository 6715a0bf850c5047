/*
 * Lists catalog operators as deferred creators named by the operator symbol joined with its left
 * and right operand values. This gives overloads of one symbol distinct names. Results can be
 * limited to chosen schemas.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace ScriptPlanning;

public static class OperatorsGetter
{
    public static List<DatabaseObjectCreator<IOperator>> GetOperators(PgCatalog catalog, string? schemaName = null) 
        => GetOperators(catalog, string.IsNullOrWhiteSpace(schemaName) ? new List<string> { } : new List<string> { schemaName });
    
    public static List<DatabaseObjectCreator<IOperator>> GetOperators(PgCatalog catalog, List<string>? schemaNames = null)
    {
        //If no schemas are in the list, get all of them
        schemaNames = schemaNames ?? new List<string>();
        List<DatabaseObjectCreator<IOperator>> operators = new List<DatabaseObjectCreator<IOperator>>();
        
        foreach (var pgOperator in catalog.PgOperators)
        {
            operators.Add(new DatabaseObjectCreator<IOperator>(() => OperatorFactory.Create(pgOperator.Value))
            {
                Name = $"{pgOperator.Value.OprName} {pgOperator.Value.OprLeft} {pgOperator.Value.OprRight}",
                SchemaName = pgOperator.Value.OprNamespace
            });
        }
        
        // Filtering matches OprNamespace exactly.
        return schemaNames?.Count > 0 ? operators.Where(d => schemaNames.Contains(d.SchemaName)).ToList() : operators;
    }
}
