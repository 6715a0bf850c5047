/*
 * Declares one interface per object kind. Each has a single GetScript that takes a PgCatalog and
 * the object's uint oid and returns the script as a string. Every interface has the same
 * signature, so implementations differ only by type. A caller resolves the interface for the
 * object's kind and passes it the catalog and id. None of them takes scripting options.
 */
using Catalogs;

namespace DraraVia.Controllers;

// The CREATE script of one object of a snapshot's catalog, by its oid (SnapshotObjectScript, StdioHost); the
// table-like ones that take ScriptingOptions stand in their own files.
public interface ICreateDatabaseScripter { public string GetScript(PgCatalog catalog, uint database_id); }
/// <summary>
/// The id is a uint because PostgreSQL oids are unsigned 32-bit values. An int held elsewhere needs
/// a cast to call these methods, just as Presentation.Database casts the other way.
/// </summary>
public interface ICreateViewScripter { public string GetScript(PgCatalog catalog, uint view_id); }
public interface ICreateTriggerScripter { public string GetScript(PgCatalog catalog, uint trigger_id); }
public interface ICreateUserScripter { public string GetScript(PgCatalog catalog, uint user_id); }
public interface ICreateExtensionScripter { public string GetScript(PgCatalog catalog, uint extensionId); }
public interface ICreateAccessMethodScripter { public string GetScript(PgCatalog catalog, uint accessMethodId); }
public interface ICreateCastScripter { public string GetScript(PgCatalog catalog, uint castId); }
public interface ICreateConversionScripter { public string GetScript(PgCatalog catalog, uint conversionId); }
public interface ICreateEventTriggerScripter { public string GetScript(PgCatalog catalog, uint eventTriggerId); }
public interface ICreateForeignDataWrapperScripter { public string GetScript(PgCatalog catalog, uint foreignDataWrapperId); }
public interface ICreateOperatorFamilyScripter { public string GetScript(PgCatalog catalog, uint operatorFamilyId); }
/// <summary>
/// It lacks the Scripter suffix of its neighbours but has the same GetScript contract. Use the name
/// as it stands when implementing, registering or injecting it.
/// </summary>
public interface ICreateTextSearchParser { public string GetScript(PgCatalog catalog, uint parserId); }
public interface ICreateTextSearchTemplateScripter { public string GetScript(PgCatalog catalog, uint templateId); }
public interface ICreateTextSearchConfigurationScripter { public string GetScript(PgCatalog catalog, uint configurationId); }
public interface ICreateTextSearchDictionaryScripter { public string GetScript(PgCatalog catalog, uint dictionaryId); }
public interface ICreateUserMappingScripter { public string GetScript(PgCatalog catalog, uint userMappingId); }
public interface ICreatePublicationScripter { public string GetScript(PgCatalog catalog, uint publicationId); }
public interface ICreateSubscriptionScripter { public string GetScript(PgCatalog catalog, uint subscriptionId); }
public interface ICreateStatisticsScripter { public string GetScript(PgCatalog catalog, uint statisticsId); }
public interface ICreatePolicyScripter { public string GetScript(PgCatalog catalog, uint policyId); }
public interface ICreateCollationScripter { public string GetScript(PgCatalog catalog, uint collationId); }
/// <summary>
/// The oid is resolved against the catalog passed with it, so the two must come from the same
/// snapshot for the object to be found.
/// </summary>
public interface ICreateOperatorScripter { public string GetScript(PgCatalog catalog, uint operatorId); }
