/*
 * Produces the identifier node for a domain's base data type; the base constructor pairs this
 * clause with a DomainDataTypeLengthBuilder.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class DomainDataTypeBuilder : ClauseBuilder<IDomain>
    {
        public DomainDataTypeBuilder() : base(NonTerminalType.DOMAIN_DATATYPE, new DomainDataTypeLengthBuilder()) { }
        protected override Node BuildClause(IDomain domain)
        {
            // The type name and its schema are wrapped in a DatabaseObjectName so that
            // NameUtils.GetDatatypeName receives both together.
            return NodeFactory.CreateIdentifierNode(
                NameUtils.GetDatatypeName((INameable)new DatabaseObjectName() { Name = domain.DataType, SchemaName = domain.DataTypeSchema })
             );
        }
    }
}
