/*
 * Wraps a statement builder for one object type T so a caller holding only an INameable can try
 * it. GetScript casts the object to T; on a match it builds the statement text and pairs it with
 * this scripter's fixed statement type, and otherwise it returns null.
 */
using DatabaseObjects;
using Scripting;
using ScriptPlanning;

namespace DraraVia.Controllers
{
    public interface ICreateObjectScripter
    {
        ScriptStatement GetScript(INameable objectToScript);
    }

    public class CreateObjectScripter<T> : ICreateObjectScripter
        where T: class
    {
        public CreateObjectScripter(Statement<T> createStatementBuilder, StatementType statementType) {
            CreateStatementBuilder = createStatementBuilder;
            StatementType = statementType;
        }
        
        private Statement<T> CreateStatementBuilder { get; }
        private StatementType StatementType { get; }

        public ScriptStatement GetScript(INameable objectToScript)
        {
            var typedObject = objectToScript as T;
            // Null means the object is not a T, not an error, so a caller can move on to the next
            // scripter; a null input also ends here.
            if (typedObject == null)
                return null;

            var createStatement = new ScriptStatement(CreateStatementBuilder.Build(typedObject), StatementType);
            
            return createStatement;
        }
    }
}
