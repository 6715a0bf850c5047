/*
 * Turns any database object into its create statement by trying a fixed, ordered list of
 * scripters. Each scripter pairs an object interface with the statement builder and statement type
 * for that kind of object. The first scripter that returns a statement wins, and an object that no
 * scripter handles causes an exception.
 */
using System;
using System.Collections.Generic;
using Comparison;
using DatabaseObjects;
using Scripting.Statements.Create.Database;
using Scripting.Statements.Create.Table;
using Scripting;

using System.Data.SqlTypes;



namespace ScriptPlanning;

/// <summary>
/// The catalogue covers tables, views, functions, roles and indexes, along with many other
/// PostgreSQL object kinds such as extensions, publications and policies.
/// </summary>
public class PgCreateScriptCreator : ICreateScriptCreator
{
    /// <summary>
    /// Returns the statement from the first scripter whose GetScript gives a non-null result for
    /// objectToScript. If every scripter returns null, it throws, naming the object.
    /// </summary>
    public ScriptStatement CreateChangeScript(ScriptingOptions scriptingOptions, INameable objectToScript)
    {
        // The list is rebuilt on every call, so each builder that takes scriptingOptions receives
        // the options for this call. Order matters: because the first non-null script is returned,
        // an earlier entry takes precedence over a later one if both could script the same object.
        // Reorder entries with that in mind. The configuration-parameters entry is last and uses a
        // SET-style builder rather than a create statement.
        foreach (ICreateObjectScripter scripter in new List<ICreateObjectScripter>
        {
            new CreateObjectScripter<IDatabase>(new CreateDatabaseStatement(), StatementType.CreateDatabase),
            new CreateObjectScripter<ITable>(new CreateTableStatement(scriptingOptions), StatementType.CreateTable),
            new CreateObjectScripter<IView>(new CreateViewStatement(scriptingOptions, false), StatementType.CreateView),
            new CreateObjectScripter<ITrigger>(new CreateTriggerStatement(), StatementType.CreateTrigger),
            new CreateObjectScripter<IFunction>(new CreateFunctionStatement(scriptingOptions), StatementType.CreateFunction),
            new CreateObjectScripter<IRole>(new CreateRoleStatement(), StatementType.CreateRole),
            new CreateObjectScripter<IIndex>(new CreateIndexStatement(scriptingOptions), StatementType.CreateIndex),
            new CreateObjectScripter<ISchema>(new CreateSchemaStatement(scriptingOptions), StatementType.CreateSchema),
            new CreateObjectScripter<ICompositeType>(new CreateCompositeTypeStatement(scriptingOptions), StatementType.CreateCompositeType),
            new CreateObjectScripter<IDomain>(new CreateDomainStatement(scriptingOptions), StatementType.CreateDomain),
            new CreateObjectScripter<IMaterializedView>(new CreateMaterializedViewStatement(scriptingOptions), StatementType.CreateMaterializedView),
            new CreateObjectScripter<IExtension>(new CreateExtensionStatement(), StatementType.CreateExtension),
            new CreateObjectScripter<IAccessMethod>(new CreateAccessMethodStatement(), StatementType.CreateAccessMethod),
            new CreateObjectScripter<ICast>(new CreateCastMethodStatement(), StatementType.CreateCast),
            new CreateObjectScripter<IConversion>(new CreateConversionStatement(), StatementType.CreateConversion),
            new CreateObjectScripter<IEventTrigger>(new CreateEventTriggerStatement(), StatementType.CreateEventTrigger),
            new CreateObjectScripter<IForeignDataWrapper>(new CreateForeignDataWrapperStatement(null), StatementType.CreateForeignDataWrapper),
            new CreateObjectScripter<IOperatorFamily>(new CreateOperatorFamilyStatement(), StatementType.CreateOperatorFamily),
            new CreateObjectScripter<ITableSpace>(new CreateTablespaceStatement(scriptingOptions), StatementType.CreateTablespace),
            new CreateObjectScripter<IForeignServer>(new CreateServerStatement(scriptingOptions), StatementType.CreateServer),
            new CreateObjectScripter<ITextSearchParser>(new CreateTextSearchParserStatement(), StatementType.CreateTextSearchParser),
            new CreateObjectScripter<ITextSearchTemplate>(new CreateTextSearchTemplateStatement(), StatementType.CreateTextSearchTemplate),
            new CreateObjectScripter<ITextSearchConfiguration>(new CreateTextSearchConfigStatement(), StatementType.CreateTextSearchConfiguration),
            new CreateObjectScripter<ITextSearchDictionary>(new CreateTextSearchDictionaryStatement(), StatementType.CreateTextSearchDictionary),
            new CreateObjectScripter<IUserMapping>(new CreateUserMappingStatement(), StatementType.CreateUserMapping),

            new CreateObjectScripter<IPublication>(new CreatePublicationStatement(), StatementType.CreatePublication),
            new CreateObjectScripter<ISubscription>(new CreateSubscriptionStatement(), StatementType.CreateSubscription),
            new CreateObjectScripter<IStatistics>(new CreateStatisticsStatement(), StatementType.CreateStatistics),
            new CreateObjectScripter<IPolicy>(new CreatePolicyStatement(), StatementType.CreatePolicy),
            new CreateObjectScripter<IEnum>(new CreateEnumStatement(scriptingOptions), StatementType.CreateEnum),
            new CreateObjectScripter<ICollation>(new CreateCollationStatement(), StatementType.CreateCollation),
            new CreateObjectScripter<ISequence>(new CreateSequenceStatement(scriptingOptions), StatementType.CreateSequence),

            new CreateObjectScripter<IOperator>(new CreateOperatorStatement(), StatementType.CreateOperator),
            new CreateObjectScripter<IForeignTable>(new CreateForeignTableStatement(scriptingOptions), StatementType.CreateForeignTable),
            new CreateObjectScripter<IAggregate>(new CreateAggregateStatement(scriptingOptions), StatementType.CreateAggregate),
            new CreateObjectScripter<IRange>(new CreateRangeStatement(scriptingOptions), StatementType.CreateRange),

            new CreateObjectScripter<IConfigurationParameters>(new SetConfigurationParameters(), StatementType.ConfigurationParameters),
        })
        {
            // Every scripter in the list receives the object unchanged. A null result means this
            // scripter produced nothing and the loop moves on.
            var script = scripter.GetScript(objectToScript);
            if (script != null)
            {
                return script;
            }
        }
        // This is reached only when all scripters returned null. The thrown exception carries only
        // the object's name.
        throw new Exception("Failed to create sql for object " + objectToScript.Name);
    }
}
