/*
 * Builds one column definition. The column's own clause is just its name, and the child builders
 * given to the base supply data type, nullability, timezone, collation and constraints.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
   public class ColumnBuilder : ClauseBuilder<IColumn>
   {
      public ColumnBuilder()
         : base(NonTerminalType.TABLE_COLUMN, new DataTypeBuilder(), new NullabilityBuilder(), new TimezoneBuilder(), new ColumnCollationBuilder(), new ColumnConstraintBuilder())
      {}

      protected override Node BuildClause(IColumn column)
      {
         return NodeFactory.CreateIdentifierNode(NameUtils.GetName(column));
      }

   }

}
