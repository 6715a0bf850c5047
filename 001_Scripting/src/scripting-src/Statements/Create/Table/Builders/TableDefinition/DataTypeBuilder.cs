/*
 * Produces the data type name of a column definition. Its child DataTypeLengthBuilder adds the
 * length, precision and array brackets.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using System;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
   public class DataTypeBuilder : ClauseBuilder<IColumn>
   {
      public DataTypeBuilder() : base(NonTerminalType.COLUMN_DATATYPE, new DataTypeLengthBuilder())
      {}

      public string GetDataTypeName(IColumn column)
      {
         string dataType = column.DataType;

         // An array type is reduced to its element type by removing a leading underscore and a
         // trailing [], so _int4 becomes int4. DataTypeLengthBuilder adds one pair of brackets
         // back for each dimension.
         if (column.IsArray)
         {
            if (dataType.StartsWith("_"))
               dataType = dataType.Substring(1);

            if (dataType.EndsWith("[]"))
               dataType = dataType.Substring(0, dataType.Length - 2);

         }

         // A time type with precision gets the precision built into the name here, which is why
         // DataTypeLengthBuilder skips precision for time types.
         if (DataType.IsTimeType(dataType) && column.HasPrecision)
            return DataType.GetTimeTypeWithPrecision(dataType, column.Precision);

         return NameUtils.GetDatatypeName(new DatabaseObjects.DatabaseObjectName { Name = dataType, SchemaName = column.DataTypeSchema });

      }

      protected override Node BuildClause(IColumn column)
      {
         return NodeFactory.CreateIdentifierNode(GetDataTypeName(column));
      }

   }

}
