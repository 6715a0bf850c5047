/*
 * Generic drop planner that writes a drop statement for each object of type T reported as to be
 * dropped. Callers set the statement type and may supply a statement-builder factory and a filter
 * deciding which objects get a statement.
 */
using Comparison;
using DatabaseObjects;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;

namespace ScriptPlanning
{
	public class DropObjectPlanner<T> : Planner
		where T : class, INameable
	{
		public DropObjectPlanner(Scripting.KeyWords objectTypeKeyword, StatementType statementType, Func<Scripting.Statement<T>> statementBuilder = null, Func<T, bool> objectFilter = null)
		{
			ObjectTypeKeyword = objectTypeKeyword;
			StatementType = statementType;
			StatementBuilder = statementBuilder;
			// A null filter becomes one that accepts every object.
			ObjectFilter = objectFilter ?? (o => true);
		}

		private Scripting.KeyWords ObjectTypeKeyword { get; }

		private StatementType StatementType { get; }

		private Func<Scripting.Statement<T>> StatementBuilder { get; }

		private Func<T, bool> ObjectFilter { get; }



		public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions)
		{
			var objectsToBeDropped = ObjectsToBeDropped<T>(script);
			objectsToBeDropped.ForEach(c =>
			{
				var dropObject = (c.XObject ?? c.YObject) as T;

				// Objects rejected by the filter are skipped without any statement.
				if (!ObjectFilter(dropObject))
				{
					return;
				}

				// Without a supplied factory, a DropObjectStatement keyed by the object-type
				// keyword is used; a supplied factory is called once per object.
				var builder = StatementBuilder == null
					? new DropObjectStatement<T>(ObjectTypeKeyword)
					: StatementBuilder();

				var sqlText = builder.Build(dropObject);

				var scriptStatement = new ScriptStatement(sqlText, StatementType);

				script.AddScriptStatement(scriptStatement, dropObject, c);
			});
		}
	}
}
