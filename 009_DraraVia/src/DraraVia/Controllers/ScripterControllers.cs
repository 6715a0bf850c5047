using System.Linq;
using Catalogs;
using DraraVia.Controllers;
using Scripting.ParseTree;
using Scripting.Statements.Create.Table;
using Utils;

namespace DraraVia.Controllers
{
    // Registered by StdioHost, written nowhere: the neighbours' pattern with 003's Database and database formatter.
    public class CreateDatabaseScripter : ICreateDatabaseScripter
    {
        /// <summary>
        /// Each GetScript follows the same steps. It looks up one catalog row and wraps it as a
        /// database object. It builds one parse-tree Node and formats it with a one-element
        /// formatter list for that statement kind. The statement and the formatter must be for the
        /// same object kind.
        /// </summary>
        public string GetScript(PgCatalog pgCatalog, uint databaseId)
        {
            PgDatabase pgDatabase = pgCatalog.PgDatabases[new Oid(databaseId)];
            // Only the database statement has its own namespace; every other statement in this
            // file comes from Create.Table, whatever the object kind.
            var statement = new Scripting.Statements.Create.Database.CreateDatabaseStatement();
            Node node = statement.Build(new DatabaseObjects.Postgres.Database(pgDatabase));
            // Unlike the other scripters, this one gets its formatter by calling
            // GetDatabaseFormatter rather than by reading a FormatterFactory member.
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.GetDatabaseFormatter()]);
            // Format takes a list of nodes; here the list always holds exactly one.
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreatePublicationScripter : ICreatePublicationScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint publicationId)
        {
            PgPublication pgPublication = pgCatalog.PgPublications[new Oid(publicationId)];
            var statement = new Scripting.Statements.Create.Table.CreatePublicationStatement();
            // The factory gets the whole PgPublicationRel collection, not just the rows for this
            // publication; nothing is filtered here.
            Node node = statement.Build(DatabaseObjects.Postgres.PublicationFactory.Create(pgPublication, pgCatalog.PgPublicationRel));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreatePublicationFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateUserMappingScripter : ICreateUserMappingScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint userMappingId)
        {
            PgUserMapping pgUserMapping = pgCatalog.PgUserMappings[new Oid(userMappingId)];
            var statement = new Scripting.Statements.Create.Table.CreateUserMappingStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.UserMappingFactory.Create(pgUserMapping));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateUserMappingFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTextSearchDictionaryScripter : ICreateTextSearchDictionaryScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint dictionaryId)
        {
            // The dictionary and configuration row types come from Catalogs.V2, not from the
            // Catalogs namespace used by the other scripters.
            Catalogs.V2.PgTsDict pgTsDict = pgCatalog.PgTsDictionaries[new Oid(dictionaryId)];
            var statement = new Scripting.Statements.Create.Table.CreateTextSearchDictionaryStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.TextSearchDictionaryFactory.Create(pgTsDict));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateTextSearchDictionaryFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTextSearchConfigurationScripter : ICreateTextSearchConfigurationScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint configurationId)
        {
            Catalogs.V2.PgTsConfig pgTsConfig = pgCatalog.PgTsConfigs[new Oid(configurationId)];
            var statement = new Scripting.Statements.Create.Table.CreateTextSearchConfigStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.TextSearchConfigurationFactory.Create(pgTsConfig));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateTextSearchConfigurationFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTextSearchTemplateScripter : ICreateTextSearchTemplateScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint templateId)
        {
            PgTsTemplate pgTsTemplate = pgCatalog.PgTsTemplates[new Oid(templateId)];
            var statement = new Scripting.Statements.Create.Table.CreateTextSearchTemplateStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.TextSearchTemplateFactory.Create(pgTsTemplate));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateTextSearchTemplateFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTextSearchParser : ICreateTextSearchParser
    {
        public string GetScript(PgCatalog pgCatalog, uint parserId)
        {
            // The lookup key is the parser's Oid built from the uint id, as for every other kind
            // except event triggers.
            PgTsParser pgTsParser = pgCatalog.PgTsParsers[new Oid(parserId)];
            var statement = new Scripting.Statements.Create.Table.CreateTextSearchParserStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.TextSearchParserFactory.Create(pgTsParser));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateTextSearchParserFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateServerScripter : ICreateServerScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint serverId)
        {
            PgForeignServer pgForeignServer = pgCatalog.PgForeignServers[new Oid(serverId)];
            // The caller's ScriptingOptions are passed to the statement unchanged, as in the other
            // scripters whose interface takes them.
            var statement = new Scripting.Statements.Create.Table.CreateServerStatement(scriptingOptions);
            Node node = statement.Build(DatabaseObjects.Postgres.ForeignServerFactory.Create(pgForeignServer));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateServerFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTablespaceScripter : ICreateTablespaceScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint tablespaceId)
        {
            PgTablespace pgTablespace = pgCatalog.PgTablespaces[new Oid(tablespaceId)];
            var statement = new Scripting.Statements.Create.Table.CreateTablespaceStatement(scriptingOptions);
            Node node = statement.Build(DatabaseObjects.Postgres.TableSpaceFactory.Create(pgTablespace));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateTablespaceFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateOperatorFamilyScripter : ICreateOperatorFamilyScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint operatorFamilyId)
        {
            PgOpFamily pgOperatorFamily = pgCatalog.PgOpFamilies[new Oid(operatorFamilyId)];
            var statement = new Scripting.Statements.Create.Table.CreateOperatorFamilyStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.OperatorFamilyFactory.Create(pgOperatorFamily));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateOperatorFamilyFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateForeignDataWrapperScripter : ICreateForeignDataWrapperScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint fwdId)
        {
            PgForeignDataWrapper pgForeignDataWrapper = pgCatalog.PgForeignDataWrappers[new Oid(fwdId)];
            // This interface takes no ScriptingOptions, so the statement is always built with null
            // options here.
            var statement = new Scripting.Statements.Create.Table.CreateForeignDataWrapperStatement(scriptingOptions: null);
            Node node = statement.Build(DatabaseObjects.Postgres.ForeignDataWrapperFactory.Create(pgForeignDataWrapper));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateForeignDataWrapperFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateEventTriggerScripter : ICreateEventTriggerScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint eventTriggerId)
        {
            // The id here is not an Oid but NameUtils.HashName of the trigger name, so the caller
            // must hash the name the same way. First throws InvalidOperationException when no name
            // matches. If two names hash to the same value, the trigger enumerated first is the
            // one scripted.
            PgEventTrigger pgEventTrigger = pgCatalog.PgEventTriggers.First(e => Utils.NameUtils.HashName(e.EvtName) == eventTriggerId);
            var statement = new Scripting.Statements.Create.Table.CreateEventTriggerStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.EventTriggerFactory.Create(pgEventTrigger));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateEventTriggerFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateConversionScripter : ICreateConversionScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint conversionId)
        {
            PgConversion pgConversion = pgCatalog.PgConversions[new Oid(conversionId)];
            var statement = new Scripting.Statements.Create.Table.CreateConversionStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.ConversionFactory.Create(pgConversion));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateConversionFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateCastScripter : ICreateCastScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint castId)
        {
            PgCast pgCast = pgCatalog.PgCasts[new Oid(castId)];
            var statement = new Scripting.Statements.Create.Table.CreateCastMethodStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.CastFactory.Create(pgCast));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateCastFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateAccessMethodScripter : ICreateAccessMethodScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint accessMethodId)
        {
            PgAm pgAccessMethod = pgCatalog.PgAccessMethods[new Oid(accessMethodId)];
            var statement = new Scripting.Statements.Create.Table.CreateAccessMethodStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.AccessMethodFactory.Create(pgAccessMethod));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateAccessMethodFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateExtensionScripter : ICreateExtensionScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint extensionId)
        {
            PgExtension pgExtension = pgCatalog.PgExtensions[new Oid(extensionId)];
            var statement = new Scripting.Statements.Create.Table.CreateExtensionStatement();
            Node node = statement.Build(DatabaseObjects.Postgres.ExtensionFactory.Create(pgExtension));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateExtensionFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateMaterializedViewScripter : ICreateMaterializedViewScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint materializedViewId)
        {

            // Tables, views, materialized views and indexes are all looked up in PgClasses with
            // the same kind of Oid. Nothing here checks the row's kind, so the caller must pass
            // the id of a materialized view.
            PgClass pgClass = pgCatalog.PgClasses[new Oid(materializedViewId)];

            // A factory instance is created on every call here and in the schema, role, table,
            // trigger, function, view and composite type scripters; the other scripters use static
            // factory methods.
            var factory = new DatabaseObjects.Postgres.MaterializedViewFactory();

            var statement = new Scripting.Statements.Create.Table.CreateMaterializedViewStatement(scriptingOptions);
            Node node = statement.Build(factory.Create(pgCatalog, pgClass));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateMaterializedViewFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateDomainScripter : ICreateDomainScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint domain_id)
        {
            // Domains and composite types both come from PgTypes; the caller must pass the id of a
            // domain, because the row's kind is not checked here.
            PgType pgType = pgCatalog.PgTypes[new Oid(domain_id)];
            var statement = new Scripting.Statements.Create.Table.CreateDomainStatement(scriptingOptions);
            Node node = statement.Build(DatabaseObjects.Postgres.DomainFactory.CreateDomain(pgCatalog, pgType));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateDomainFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateCompositeTypeScripter : ICreateCompositeTypeScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint composite_type_id)
        {
            // The caller must pass the id of a composite type, because this is the same PgTypes
            // lookup the domain scripter uses.
            PgType pgType = pgCatalog.PgTypes[new Oid(composite_type_id)];

            var factory = new DatabaseObjects.Postgres.CompositeTypeFactory();

            var statement = new Scripting.Statements.Create.Table.CreateCompositeTypeStatement(scriptingOptions);
            Node node = statement.Build(factory.CreateCompositeType(pgCatalog, pgType));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateCompositeTypeFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateSchemaScripter : ICreateSchemaScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint schema_id)
        {
            PgNamespace pgSchema = pgCatalog.PgNamespaces[new Oid(schema_id)];

            var factory = new DatabaseObjects.Postgres.SchemaFactory();

            var statement = new Scripting.Statements.Create.Table.CreateSchemaStatement(scriptingOptions);
            Node node = statement.Build(factory.CreateSchema(pgSchema));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateSchemaFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateUserScripter : ICreateUserScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint user_id)
        {
            PgRole pgUser = pgCatalog.PgRoles[new Oid(user_id)];

            var factory = new DatabaseObjects.Postgres.RoleFactory();

            var statement = new Scripting.Statements.Create.Table.CreateRoleStatement();
            // The role factory likewise gets all of PgAuthMembers, unfiltered.
            Node node = statement.Build(factory.CreateRole(pgUser, pgCatalog.PgAuthMembers));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateRoleFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTableScripter : ICreateTableScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint table_id)
        {
            // This is the same PgClasses lookup as for views, indexes and materialized views; the
            // caller must pass the id of a table.
            PgClass pgClass = pgCatalog.PgClasses[new Oid(table_id)];
           
            var factory = new DatabaseObjects.Postgres.TableFactory();

            var statement = new Scripting.Statements.Create.Table.CreateTableStatement(scriptingOptions);
            Node node = statement.Build(factory.CreateTable(pgCatalog, pgClass));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.TableFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateTriggerScripter : ICreateTriggerScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint trigger_id)
        {
            PgTrigger pgTrigger = pgCatalog.PgTriggers[new Oid(trigger_id)];

            var factory = new DatabaseObjects.Postgres.TriggerFactory();

            var statement = new Scripting.Statements.Create.Table.CreateTriggerStatement();
            Node node = statement.Build(factory.CreateTrigger(pgTrigger));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateTriggerFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateFunctionScripter : ICreateFunctionScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint function_id)
        {
            PgProc pgProc = pgCatalog.PgProcs[new Oid(function_id)];

            var factory = new DatabaseObjects.Postgres.FunctionFactory();

            var statement = new Scripting.Statements.Create.Table.CreateFunctionStatement(scriptingOptions);
            Node node = statement.Build(factory.CreateFunction(pgCatalog, pgProc));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateFunctionFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateViewScripter : ICreateViewScripter
    {
        public string GetScript(PgCatalog pgCatalog, uint view_id)
        {
            // The caller must pass the id of a view, because the PgClasses row's kind is not
            // checked here.
            PgClass pgClass = pgCatalog.PgClasses[new Oid(view_id)];

            var factory = new DatabaseObjects.Postgres.ViewFactory();

            // As with foreign data wrappers, no options reach the view statement, and the second
            // argument is always false.
            var statement = new Scripting.Statements.Create.Table.CreateViewStatement(scriptingOptions: null, false);
            Node node = statement.Build(factory.CreateView(pgCatalog, pgClass));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateViewFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }

    public class CreateIndexScripter : ICreateIndexScripter
    {
        public string GetScript(PgCatalog pgCatalog, ScriptingOptions scriptingOptions, uint index_id)
        {
            // The caller must pass the id of an index, because the PgClasses row's kind is not
            // checked here.
            PgClass pgClass = pgCatalog.PgClasses[new Oid(index_id)];
            var statement = new Scripting.Statements.Create.Table.CreateIndexStatement(scriptingOptions);

            Node node = statement.Build(DatabaseObjects.Postgres.IndexFactory.CreateIndex(pgCatalog,pgClass));
            var formatter = new Scripting.Formatting.ScriptFormatter([Scripting.Formatting.FormatterFactory.CreateIndexFormatter]);
            return formatter.Format([node]).ScriptText();
        }
    }
}
