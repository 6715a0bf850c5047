/*
 * For a DropColumn change, returns the positions in allChanges of the unique, check and
 * foreign-key constraint drops whose comparison has the same SchemaName and Name as the column's
 * comparison. Other statement types, or a missing column name, give an empty list.
 */
namespace ScriptPlanning
{
    public class DropConstraintBeforeDropColumnEdgeCalculator: IEdgeCalculator
    {
        public System.Collections.Generic.List<int> GetStartNodes(ScriptChange scriptChange, System.Collections.Generic.List<ScriptChange> allChanges, DependencyChangeIndex typeIndex)
        {
            System.Collections.Generic.List<int> startNodeSignatures = new System.Collections.Generic.List<int>();

            if (scriptChange.Statement.StatementType != StatementType.DropColumn)
                return startNodeSignatures;

            // A null Comparison makes both values null. The null column then ends the call. A null
            // owner still matches only constraint drops whose SchemaName is also null.
            string owner = scriptChange.Comparison?.SchemaName;
            string column = scriptChange.Comparison?.Name;
            if (column == null)
                return startNodeSignatures;

            foreach (int i in typeIndex.OfAny(StatementType.DropUniqueConstraint, StatementType.DropCheckConstraint, StatementType.DropFkConstraint))
            {
                StatementType t = allChanges[i].Statement.StatementType;
                // The type index supplies the candidates. Their statement type is rechecked so
                // only these three drop kinds are accepted.
                if (t != StatementType.DropUniqueConstraint && t != StatementType.DropCheckConstraint && t != StatementType.DropFkConstraint)
                    continue;
                if (allChanges[i].Comparison?.SchemaName != owner)
                    continue;
                if (allChanges[i].Comparison?.Name != column)
                    continue;
                startNodeSignatures.Add(i);
            }

            return startNodeSignatures;
        }
    }
}
