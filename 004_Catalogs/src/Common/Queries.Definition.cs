/*
 * Holds the SQL text, as private constants, that reads PostgreSQL system catalogs into snapshot
 * rows; the properties and SetupQueriesByType of Queries pick one text per catalog type and server
 * version and add an optional schema filter. Many catalogs have variants named PreNN, each used
 * for servers below version NN, which fill columns those servers lack with constants so the
 * variants of one catalog line up by column name. Most texts drop pg_catalog, information_schema
 * and schemas matching 'pg_%'; in LIKE an unescaped underscore matches any one character, so that
 * pattern drops any name of three or more characters starting with 'pg'. A text that takes the
 * appended filter 'AND n.nspname IN (...)' must alias the namespace to test as n and end where an
 * AND can follow, while texts with a {0} slot take the filter there, ahead of their ORDER BY.
 */
namespace Snapshotting;

public partial class Queries
{
    /// <summary>
    /// Reads every user mapping from the pg_user_mappings view with server name, user name and
    /// options. The {0} slot at the end is where a WHERE clause could go; the PgUserMappings
    /// property fills it with an empty string, so all mappings are returned.
    /// </summary>
    private const string m_PgUserMappings = "SELECT umid, srvname, usename, umoptions FROM pg_user_mappings {0}";
    /// <summary>
    /// Yields one row per column on the referenced side of each foreign key: attributes of the
    /// referenced table (confrelid) whose number occurs in confkey. The namespace n, and so any
    /// appended schema filter, belongs to the referencing table (conrelid), not to the referenced
    /// one. A table referenced by two foreign keys gives its key columns once per key, all under
    /// the same attrelid.
    /// </summary>
    private const string m_PgFkReferencedColumns = @"SELECT a.attrelid, a.attname, a.attnum FROM pg_catalog.pg_attribute a 
INNER JOIN pg_catalog.pg_constraint con ON a.attrelid = con.confrelid AND a.attnum=ANY(con.confkey)
INNER JOIN pg_catalog.pg_class c ON c.oid = con.conrelid
INNER JOIN pg_catalog.pg_namespace n ON n.oid  = c.relnamespace
    WHERE n.nspname NOT IN ('information_schema')
    AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Reads roles from the pg_roles view, skipping names matching 'pg_%', which covers the
    /// predefined roles. rolbypassrls is returned as a constant false rather than read from the
    /// catalog. The text has no {0} slot, so the Format call in the PgRoles property returns it
    /// unchanged.
    /// </summary>
    private const string m_PgRoles = @"SELECT rolname, rolsuper, rolinherit, rolcreaterole, rolcreatedb,
            rolcanlogin, rolreplication, rolconnlimit, rolpassword, false as rolbypassrls, rolvaliduntil,
            rolconfig, oid, obj_description(oid, 'pg_roles') as comment

            FROM pg_roles
            WHERE rolname NOT LIKE 'pg_%'";
    /// <summary>
    /// Lists text-search templates with the names and schemas of their init and lexize functions.
    /// The init function is joined with LEFT JOIN because a template may have none (tmplinit of
    /// zero), and then tmplinit and tmplinitnspname come back null; lexize uses INNER JOIN, so a
    /// template whose lexize function is not found is dropped. The filter alias n is the template's
    /// own schema.
    /// </summary>
    private const string m_PgTsTemplate = @"SELECT 
    t.oid, 
    tmplname, 
    n.nspname as tmplnamespace, 
    p.proname as tmplinit, 
    n1.nspname as tmplinitnspname,
    p2.proname as tmpllexize,
    n2.nspname as tmpllexizenspname
FROM pg_ts_template t 
INNER JOIN pg_catalog.pg_namespace n ON t.tmplnamespace = n.oid
LEFT JOIN pg_catalog.pg_proc p ON t.tmplinit = p.oid
LEFT JOIN pg_catalog.pg_namespace n1 ON p.pronamespace = n1.oid
INNER JOIN pg_catalog.pg_proc p2 ON t.tmpllexize = p2.oid
INNER JOIN pg_catalog.pg_namespace n2 ON p2.pronamespace = n2.oid
             WHERE n.nspname NOT IN ('information_schema')
             AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Resolves each text-search parser's five support-function OIDs into name and schema pairs,
    /// one pg_proc and one pg_namespace alias per function: start, token, end, lextype and
    /// headline. Only the headline pair uses LEFT JOIN, since prsheadline can be zero; a missing
    /// required function drops the parser row. The bare prsnamespace in the first join resolves to
    /// the pg_ts_parser column because no other joined catalog has a column of that name.
    /// </summary>
    private const string m_PgTsParser = @"SELECT 
    p.oid, 
    prsname, 
    n.nspname as prsnamespace, 
    prst.proname as prsstart,
    prstn.nspname as prsstartnspname,
    prto.proname as prstoken,
    prton.nspname as prstokennspname,
    prse.proname as prsend, 
    prsen.nspname as prsendnspname,
    prle.proname as prslextype,
    prlen.nspname as prslextypenspname,
    prhe.proname as prsheadline,
    prhen.nspname as prsheadlinenspname
    FROM pg_ts_parser p
    INNER JOIN pg_catalog.pg_namespace n ON n.oid = prsnamespace
    INNER JOIN pg_catalog.pg_proc prst ON p.prsstart = prst.oid
    INNER JOIN pg_catalog.pg_namespace prstn ON prst.pronamespace = prstn.oid
    INNER JOIN pg_catalog.pg_proc prto ON p.prstoken = prto.oid
    INNER JOIN pg_catalog.pg_namespace prton ON prto.pronamespace = prton.oid
    INNER JOIN pg_catalog.pg_proc prse ON p.prsend = prse.oid
    INNER JOIN pg_catalog.pg_namespace prsen ON prse.pronamespace = prsen.oid
    INNER JOIN pg_catalog.pg_proc prle ON p.prslextype = prle.oid
    INNER JOIN pg_catalog.pg_namespace prlen ON prle.pronamespace = prlen.oid
    LEFT JOIN pg_catalog.pg_proc prhe ON prhe.oid = p.prsheadline
    LEFT JOIN pg_catalog.pg_namespace prhen ON prhe.pronamespace = prhen.oid
    WHERE n.nspname NOT IN ('information_schema')
    AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Lists text-search dictionaries with owner name, template name, the template's schema (n1)
    /// and dictinitoption as stored text. n is the dictionary's own schema and is what the appended
    /// filter tests, so a dictionary in the chosen schema is kept even when its template lives in
    /// another schema.
    /// </summary>
    private const string m_PgTsDict = @"SELECT t.oid, dictname, n.nspname as dictnamespace, r.rolname as dictowner, tt.tmplname as dicttemplate, n1.nspname as dicttemplatenamespace, dictinitoption
FROM pg_ts_dict  t
INNER JOIN pg_namespace n ON t.dictnamespace = n.oid
INNER JOIN pg_catalog.pg_roles r ON t.dictowner = r.oid
INNER JOIN pg_catalog.pg_ts_template tt ON t.dicttemplate = tt.oid
INNER JOIN pg_catalog.pg_namespace n1 ON tt.tmplnamespace = n1.oid
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Lists text-search configurations with owner name and the name and schema of their parser.
    /// The parser's schema is returned under the name prsnamespace, the same column name the parser
    /// query uses for a parser's own schema, while n, the configuration's schema, is what the
    /// schema filter tests.
    /// </summary>
    private const string m_PgTsConfig = @"SELECT t.oid, 
    cfgname, 
    n.nspname as cfgnamespace, 
    r.rolname as cfgowner, 
    tp.prsname,
    n1.nspname as prsnamespace
FROM pg_ts_config t
INNER JOIN pg_catalog.pg_namespace n ON n.oid = t.cfgnamespace
INNER JOIN pg_roles r ON t.cfgowner = r.oid
INNER JOIN pg_ts_parser tp ON t.cfgparser = tp.oid
INNER JOIN pg_catalog.pg_namespace n1 ON tp.prsnamespace = n1.oid
WHERE n.nspname not in ('information_schema')
AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Lists user triggers with table and function names and schemas; tgisinternal = FALSE drops
    /// triggers the server creates itself, such as those enforcing foreign keys. tgqual is cut from
    /// pg_get_triggerdef by regexp_match, capturing the text between ' WHEN (' and the following ')
    /// EXECUTE'; with no WHEN clause there is no match and tgqual is null. Example: a definition
    /// ending 'FOR EACH ROW WHEN ((new.qty &gt; 0)) EXECUTE FUNCTION f()' gives '(new.qty &gt; 0)'.
    /// tgoldtable and tgnewtable are the transition table names, null when unset.
    /// </summary>
    private const string m_PgTrigger = @"SELECT	
            t.oid, 
            tgname, 
            tgtype, 
            tgenabled,
            c.relname as relationname,
            n.nspname as relationnspname,
            p.proname as functionname,
            n1.nspname as functionnspname,
            ((regexp_match(pg_get_triggerdef(t.oid), '.{35,} WHEN \((.+)\) EXECUTE [PROCEDURE|FUNCTION]'::text))[1])::information_schema.character_data AS tgqual,
            tgoldtable,
            tgnewtable
            FROM pg_trigger t
            inner join pg_catalog.pg_class c on c.oid = tgrelid
            inner join pg_catalog.pg_namespace n on n.oid = c.relnamespace
            inner join pg_catalog.pg_proc p on t.tgfoid = p.oid
            inner join pg_catalog.pg_namespace n1 on n1.oid = p.pronamespace WHERE tgisinternal = FALSE";
    /// <summary>
    /// Same columns and WHEN extraction as m_PgTrigger, plus c.relispartition = FALSE, so triggers
    /// whose table is a partition are left out while those on the partitioned parent and on
    /// ordinary tables stay. The PgTrigger property picks this text when
    /// SnapshotOptions.IgnoreTablePartitions is set, and the factory only uses PgTrigger from
    /// version 10, where relispartition exists.
    /// </summary>
    private const string m_PgTriggerExcludingPartitions = @"SELECT	
            t.oid, 
            tgname, 
            tgtype, 
            tgenabled,
            c.relname as relationname,
            n.nspname as relationnspname,
            p.proname as functionname,
            n1.nspname as functionnspname,
            ((regexp_match(pg_get_triggerdef(t.oid), '.{35,} WHEN \((.+)\) EXECUTE [PROCEDURE|FUNCTION]'::text))[1])::information_schema.character_data AS tgqual,
            tgoldtable,
            tgnewtable
            FROM pg_trigger t
            inner join pg_catalog.pg_class c on c.oid = tgrelid
            inner join pg_catalog.pg_namespace n on n.oid = c.relnamespace
            inner join pg_catalog.pg_proc p on t.tgfoid = p.oid
            inner join pg_catalog.pg_namespace n1 on n1.oid = p.pronamespace 
            WHERE tgisinternal = FALSE AND c.relispartition = FALSE";
    /// <summary>
    /// Trigger text for servers below 10, where regexp_match does not exist: the set-returning
    /// regexp_matches is wrapped in a scalar subquery, which yields null instead of removing the
    /// row when the pattern finds no WHEN clause. Transition tables arrive in 10, so tgoldtable and
    /// tgnewtable are constant NULL to keep the column list equal to m_PgTrigger's.
    /// </summary>
    private const string m_PgTriggerPre10 = @"SELECT	
            t.oid, 
            tgname, 
            tgtype, 
            tgenabled,
            c.relname as relationname,
            n.nspname as relationnspname,
            p.proname as functionname,
            n1.nspname as functionnspname,
            (SELECT ((regexp_matches(pg_get_triggerdef(t.oid), '.{35,} WHEN \((.+)\) EXECUTE [PROCEDURE|FUNCTION]'::text))[1])::information_schema.character_data) AS tgqual,
            NULL AS tgoldtable,
            NULL AS tgnewtable
            FROM pg_trigger t
            inner join pg_catalog.pg_class c on c.oid = tgrelid
            inner join pg_catalog.pg_namespace n on n.oid = c.relnamespace
            inner join pg_catalog.pg_proc p on t.tgfoid = p.oid
            inner join pg_catalog.pg_namespace n1 on n1.oid = p.pronamespace
            WHERE tgisinternal = FALSE";
    /// <summary>
    /// Lists range types with subtype, collation and subtype operator class names; rngcanonical and
    /// rngsubdiff are cast to text so the function names arrive as strings. Collation and operator
    /// class use LEFT OUTER JOIN, so a range without a collation keeps its row with a null. The
    /// doubled quote in this verbatim C# string puts collation in double quotes in the SQL, which
    /// PostgreSQL needs because COLLATION is a reserved word.
    /// </summary>
    private const string m_PgRange = @"select rngtypid, n.nspname, t.typname as rangename, t1.typname as subtypename, c.collname as ""collation"", o.opcname as suboperator, rngcanonical::text, rngsubdiff::text
from
pg_catalog.pg_range r
inner join pg_catalog.pg_type t on r.rngtypid = t.oid
inner join pg_catalog.pg_type t1 on r.rngsubtype = t1.oid
inner join pg_catalog.pg_namespace n on t.typnamespace = n.oid
left outer join pg_catalog.pg_collation c on r.rngcollation = c.oid
left outer join pg_catalog.pg_opclass o on r.rngsubopc = o.oid 
WHERE n.nspname NOT LIKE 'pg_%' AND n.nspname != 'information_schema'";
    /// <summary>
    /// Lists operator families with access method, schema and owner names. The NOT IN subquery
    /// removes every family that pg_depend records as depending on an object of pg_extension, so
    /// families belonging to an extension are not listed. n is the family's schema and is what an
    /// appended filter tests.
    /// </summary>
    private const string m_PgOpFamily = @"SELECT
            o.oid
            , a.amname as opfmethod
            , opfname
            , n.nspname as opfnamespace
            , r.rolname as opfowner
            FROM pg_opfamily o
            INNER JOIN pg_catalog.pg_namespace n ON o.opfnamespace = n.oid
            INNER JOIN pg_catalog.pg_roles r ON o.opfowner = r.oid
            INNER JOIN pg_catalog.pg_am a ON o.opfmethod = a.oid
             WHERE n.nspname NOT IN ('information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND o.oid NOT IN (
                          select objid from pg_catalog.pg_depend 
                          where refclassid::regclass::text = 'pg_extension' 
                          and classid::regclass::text = 'pg_opfamily'
             )";
    
    /// <summary>
    /// Returns raw pg_opclass rows in which method, schema, owner, family, input type and key type
    /// are OIDs, not names. opcdefault IS NOT TRUE keeps only non-default operator classes. The
    /// factory uses this constant directly, so no schema filter is appended and classes from every
    /// schema, pg_catalog included, come back.
    /// </summary>
    private const string m_PgOpClass = @"SELECT o.oid, opcmethod, opcname, opcnamespace, opcowner, opcfamily, opcintype,
             opcdefault, opckeytype
             FROM pg_opclass o WHERE opcdefault IS NOT TRUE";
    /// <summary>
    /// Gives one row per pg_inherits link: the child (inhrelid), the parent OID with its name and
    /// schema, and inhseqno, the parent's position when a table has several parents. Partitions
    /// appear as well, since partitioning is stored as inheritance. Through PgForeignTableInherits
    /// the schema filter is appended although there is no WHERE, so the AND joins the ON clause of
    /// the last inner join and keeps only parents in that schema.
    /// </summary>
    private const string m_PgInherits = @"SELECT
            inhrelid,
            inhparent,
            c.relname as parentName,
            n.nspname as parentSchemaName,
            inhseqno 
            FROM pg_inherits
            INNER JOIN pg_class c ON c.oid = inhparent
            INNER JOIN pg_namespace n ON  c.relnamespace = n.oid";
    /// <summary>
    /// Lists, for each index, the table columns it uses: attributes of the indexed table whose
    /// attnum occurs in indkey. The ANY test sits in the ON clause of the namespace join, which for
    /// inner joins filters the same as a WHERE condition. attnum &gt; 0 drops system columns, and
    /// indkey stores 0 for an expression entry, so columns used only inside an index expression are
    /// not returned. A column in two indexes appears once per index.
    /// </summary>
    private const string m_PgClassIndexAttribute = @"SELECT i.indexrelid as indexOid, a.attname, a.attnum 
     FROM pg_catalog.pg_attribute a
     INNER JOIN pg_catalog.pg_index i ON i.indrelid = a.attrelid
     INNER JOIN pg_catalog.pg_class c ON i.indrelid = c.oid
     INNER JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
     AND a.attnum = ANY (i.indkey)
     WHERE a.attnum > 0
     AND n.nspname NOT IN ('pg_catalog', 'information_schema')
     AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Lists standalone indexes with names, access method and tablespace. The LEFT JOIN on
    /// pg_constraint plus conindid IS NULL drops any index that backs a primary key or unique
    /// constraint ('p', 'u'). An index in the default tablespace has reltablespace 0, so coalesce
    /// falls back to the current database's tablespace. indkey, indclass and indoption come as
    /// space-separated text, and pg_get_expr rebuilds expressions and the WHERE predicate as SQL,
    /// both null for a plain index. The escaped underscore drops only index names starting with
    /// 'pg_'.
    /// </summary>
    private const string m_PgClassIndex = @"SELECT
              indexrelid as oid
            , cl.relname as indexName
            , cl1.relname as tableName
            , n.nspname as schemaName
            , am.amname as accessMethodName
            , coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as tablespace
            , indrelid
            , indnatts
            , indnkeyatts
            , indisunique
            , indisexclusion
            , indimmediate
            , indkey::text
            , indclass::text
            , indoption::text
            , pg_get_expr(indexprs, indrelid) as indexpr
            , pg_get_expr(indpred, indrelid, true) as indpred
            , obj_description(indexrelid, 'pg_class') as comment
        FROM pg_index i
        INNER JOIN pg_class cl ON cl.oid = i.indexrelid
        INNER JOIN pg_class cl1 ON cl1.oid = i.indrelid
        INNER JOIN pg_am am ON cl.relam = am.oid
        INNER JOIN pg_catalog.pg_namespace n ON n.oid = cl.relnamespace
        LEFT JOIN pg_catalog.pg_tablespace tab ON tab.oid = cl.reltablespace
        LEFT JOIN pg_constraint c ON i.indexrelid = c.conindid AND c.contype IN ('p', 'u')
        WHERE c.conindid IS NULL
        AND n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'
        AND cl.relname NOT LIKE 'pg\_%' ESCAPE '\'";
    /// <summary>
    /// Returns one row per inheritance link with parent and child names and schemas and the child's
    /// partition bound as SQL, for example 'FOR VALUES FROM (1) TO (100)' for a range partition.
    /// Children joined by plain INHERITS have no bound, so their expression is null. No schema or
    /// system-schema condition applies, and the factory runs it only from version 10, where
    /// relpartbound exists.
    /// </summary>
    private const string m_PgTablePartitions = @"select parent_table.oid as parentoid, parent_table.relname as parentname, n1.nspname as parentschema, partition_table.relname as partitionname, n2.nspname as partitionschema,
       pg_get_expr(partition_table.relpartbound, partition_table.oid, true) as expression
from pg_class parent_table
inner join pg_inherits i on i.inhparent = parent_table.oid
inner join pg_class partition_table on partition_table.oid = i.inhrelid
inner join pg_catalog.pg_namespace n1 on parent_table.relnamespace = n1.oid
inner join pg_catalog.pg_namespace n2  on partition_table.relnamespace = n2.oid";
    /// <summary>
    /// Same as m_PgClassIndex for servers without indnkeyatts: indnatts is returned under that
    /// name, so every index column counts as a key column, which matches servers that have no
    /// INCLUDE columns. The factory also uses this text below 10, so it reads no column that those
    /// servers lack, such as relispartition.
    /// </summary>
    private const string m_PgClassIndexPre11 = @"SELECT
              indexrelid as oid
            , cl.relname as indexName
            , cl1.relname as tableName
            , n.nspname as schemaName
            , am.amname as accessMethodName
            , coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as tablespace
            , indrelid
            , indnatts
            , indnatts as indnkeyatts
            , indisunique
            , indisexclusion
            , indimmediate
            , indkey::text
            , indclass::text
            , indoption::text
            , pg_get_expr(indexprs, indrelid) as indexpr
            , pg_get_expr(indpred, indrelid, true) as indpred
            , obj_description(indexrelid, 'pg_class') as comment
        FROM pg_index i
        INNER JOIN pg_class cl ON cl.oid = i.indexrelid
        INNER JOIN pg_class cl1 ON cl1.oid = i.indrelid
        INNER JOIN pg_am am ON cl.relam = am.oid
        INNER JOIN pg_catalog.pg_namespace n ON n.oid = cl.relnamespace
        LEFT JOIN pg_catalog.pg_tablespace tab ON tab.oid = cl.reltablespace
        LEFT JOIN pg_constraint c ON i.indexrelid = c.conindid AND c.contype IN ('p', 'u')
        WHERE c.conindid IS NULL
        AND n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'
        AND cl.relname NOT LIKE 'pg\_%' ESCAPE '\'";
    /// <summary>
    /// Same as m_PgClassIndex with cl1.relispartition = false added, which drops indexes whose
    /// table is a partition; indexes on partitioned parents and ordinary tables stay. It is chosen
    /// from version 11 when SnapshotOptions.IgnoreTablePartitions is set.
    /// </summary>
    private const string m_PgClassIndexIgnoringTablePartitions = @"SELECT
              indexrelid as oid
            , cl.relname as indexName
            , cl1.relname as tableName
            , n.nspname as schemaName
            , am.amname as accessMethodName
            , coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as tablespace
            , indrelid
            , indnatts
            , indnkeyatts
            , indisunique
            , indisexclusion
            , indimmediate
            , indkey::text
            , indclass::text
            , indoption::text
            , pg_get_expr(indexprs, indrelid) as indexpr
            , pg_get_expr(indpred, indrelid, true) as indpred
            , obj_description(indexrelid, 'pg_class') as comment
        FROM pg_index i
        INNER JOIN pg_class cl ON cl.oid = i.indexrelid
        INNER JOIN pg_class cl1 ON cl1.oid = i.indrelid
        INNER JOIN pg_am am ON cl.relam = am.oid
        INNER JOIN pg_catalog.pg_namespace n ON n.oid = cl.relnamespace
        LEFT JOIN pg_catalog.pg_tablespace tab ON tab.oid = cl.reltablespace
        LEFT JOIN pg_constraint c ON i.indexrelid = c.conindid AND c.contype IN ('p', 'u')
        WHERE c.conindid IS NULL 
        AND n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'
        AND cl.relname NOT LIKE 'pg\_%' ESCAPE '\'
        AND cl1.relispartition = false";
    /// <summary>
    /// Combines both changes: indnatts stands in for indnkeyatts, and indexes on partitions are
    /// dropped. The factory uses it only from 10 up to below 11 with IgnoreTablePartitions set,
    /// since relispartition does not exist before 10.
    /// </summary>
    private const string m_PgClassIndexIgnoringTablePartitionsPre11 = @"SELECT
              indexrelid as oid
            , cl.relname as indexName
            , cl1.relname as tableName
            , n.nspname as schemaName
            , am.amname as accessMethodName
            , coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as tablespace
            , indrelid
            , indnatts
            , indnatts as indnkeyatts
            , indisunique
            , indisexclusion
            , indimmediate
            , indkey::text
            , indclass::text
            , indoption::text
            , pg_get_expr(indexprs, indrelid) as indexpr
            , pg_get_expr(indpred, indrelid, true) as indpred
            , obj_description(indexrelid, 'pg_class') as comment
        FROM pg_index i
        INNER JOIN pg_class cl ON cl.oid = i.indexrelid
        INNER JOIN pg_class cl1 ON cl1.oid = i.indrelid
        INNER JOIN pg_am am ON cl.relam = am.oid
        INNER JOIN pg_catalog.pg_namespace n ON n.oid = cl.relnamespace
        LEFT JOIN pg_catalog.pg_tablespace tab ON tab.oid = cl.reltablespace
        LEFT JOIN pg_constraint c ON i.indexrelid = c.conindid AND c.contype IN ('p', 'u')
        WHERE c.conindid IS NULL 
        AND n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'
        AND cl.relname NOT LIKE 'pg\_%' ESCAPE '\'
        AND cl1.relispartition = false";
    /// <summary>
    /// Lists foreign tables (relkind 'f') with server name and FDW options, followed by the same
    /// relation columns m_PgClassOrdinaryTable returns from relname on. The index join takes only
    /// the clustered index, the constraint join only the primary key ('p'), and c2 is that key's
    /// index, whose reloptions become primaryKeyOptions; all are LEFT JOINs, so a table lacking
    /// them keeps its row with nulls. relhasoids is constant false, and a foreign table's
    /// reltablespace is 0, so coalesce yields the database's default tablespace.
    /// </summary>
    private const string m_PgForeignTable = @"   SELECT
            ftrelid
            , fs.srvname as ftserver
            , ftoptions
                         ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,false as relhasoids
             ,c.relrowsecurity
             ,c.relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,p.partstrat as partitionedBy
             ,p.partattrs as partitioningColumns
            FROM pg_foreign_table f 
            INNER JOIN pg_class c ON f.ftrelid = c.oid
            INNER JOIN pg_catalog.pg_foreign_server fs on fs.oid = f.ftserver
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON  con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('f')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
";
    /// <summary>
    /// Lists the columns named by extended statistics objects: each attribute of the statistics'
    /// table whose attnum occurs in stxkeys. A column in two statistics objects appears twice, and
    /// rows carry only the table OID and column name, ordered by attnum across all tables. No
    /// schema filter is ever added, and below version 10 the factory returns a no-op query instead.
    /// </summary>
    private const string m_PgStatisticsAttribute = @"SELECT a.attrelid, a.attname FROM pg_attribute a 
INNER JOIN pg_class c 
ON a.attrelid = c.oid
INNER JOIN pg_catalog.pg_statistic_ext s ON s.stxrelid = c.oid AND a.attnum = ANY(s.stxkeys)
ORDER BY a.attnum";
    /// <summary>
    /// Columns of foreign tables for servers below 10. The default text is read from
    /// pg_attrdef.adsrc, and attidentity is a constant single space. The LEFT JOIN to pg_constraint
    /// with contype 'p' makes contype 'p' for a primary-key column and null otherwise; a table has
    /// at most one primary key, so it adds no duplicate rows. The {0} slot puts the schema filter
    /// inside the WHERE clause ahead of ORDER BY attrelid, attnum, which keeps each table's columns
    /// together in column order.
    /// </summary>
    private const string m_PgForeignTableAttributePre10 = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,ad.adsrc as columnDefault
             ,attisdropped
             ,' ' as attidentity
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('f')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// Foreign-table column text for version 10 and later: the default is rebuilt with
    /// pg_get_expr(adbin, adrelid) and attidentity is read from the catalog. It is otherwise the
    /// same as m_PgForeignTableAttributePre10, including the {0} slot ahead of ORDER BY, and unlike
    /// the ordinary-table column texts it has no attgenerated column.
    /// </summary>
    private const string m_PgForeignTableAttribute = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,pg_get_expr(adbin, adrelid)  as columnDefault
             ,attisdropped
             ,attidentity
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('f')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// Lists foreign servers with owner and foreign-data-wrapper names; the ACL is cast to text
    /// while srvoptions stays an array. Foreign servers belong to no schema, so no schema filter is
    /// applied.
    /// </summary>
    private const string m_PgForeignServer = @"SELECT
            f.oid
            , srvname
            , r.rolname as srvowner
            , fdw.fdwname as srvfdw
            , srvtype
            , srvversion
            , srvacl::text
            , srvoptions
            FROM pg_foreign_server f 
            INNER JOIN pg_roles r ON f.srvowner=r.oid
            INNER JOIN pg_catalog.pg_foreign_data_wrapper fdw ON f.srvfdw = fdw.oid";
    /// <summary>
    /// Lists foreign-data wrappers with owner and the names of their handler and validator
    /// functions. Both functions are optional, so they use LEFT JOIN and come back null when unset;
    /// only their names are taken, not their schemas.
    /// </summary>
    private const string m_PgForeignDataWrapper = @"SELECT
            f.oid
            , fdwname
            , r.rolname as fdwowner
            , p.proname as fdwhandler
            , p1.proname as fdwvalidator
            , fdwacl::text
            , fdwoptions
            FROM pg_foreign_data_wrapper f 
            INNER JOIN pg_roles r ON f.fdwowner = r.oid 
            LEFT JOIN pg_catalog.pg_proc p ON f.fdwhandler=p.oid
            LEFT JOIN pg_catalog.pg_proc p1 ON f.fdwvalidator=p1.oid";
    /// <summary>
    /// Lists installed extensions with the name of the schema they were installed into; extconfig
    /// and extcondition are the configuration tables an extension registers and their filter
    /// conditions. Extensions installed into pg_catalog, such as plpgsql in a default setup, are
    /// left out by the schema conditions, and an appended filter keeps only extensions in the
    /// chosen schema.
    /// </summary>
    private const string m_PgExtension = @"SELECT
            e.oid
            , extname
            , extowner
            , extnamespace
            , n.nspname as schemaname
            , extrelocatable
            , extversion
            , extconfig
            , extcondition
            FROM pg_extension e
            INNER JOIN pg_namespace n ON n.oid = e.extnamespace
            WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Returns every enum label of every enum type, with no schema filter, ordered by type and then
    /// enumsortorder. Reading the rows in order therefore gives each type's labels in their defined
    /// order, including labels added with ALTER TYPE ... ADD VALUE BEFORE or AFTER, which get
    /// fractional sort orders.
    /// </summary>
    private const string m_PgEnumLabels = @"SELECT
            oid
            , enumtypid
            , enumsortorder
            , enumlabel
            FROM pg_enum 
            ORDER BY enumtypid, enumsortorder";
    /// <summary>
    /// Lists encoding conversions with owner and schema names; pg_encoding_to_char turns the
    /// numeric source and target encodings into names such as 'UTF8', and conproc::text gives the
    /// conversion function's name. condefault tells whether it is the default conversion for that
    /// pair of encodings.
    /// </summary>
    private const string m_PgConversion = @"SELECT
            c.oid
            , conname
            , r.rolname as owner
            , n.nspname as schemaname
            , connamespace
            , conowner
            , pg_encoding_to_char(conforencoding) as conforencoding
            , pg_encoding_to_char(contoencoding) as contoencoding
            , conproc::text
            , condefault
            FROM pg_conversion c
            INNER JOIN pg_namespace n on c.connamespace = n.oid
            INNER JOIN pg_roles r on c.conowner = r.oid
            WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Lists event triggers with owner and function names; evttags is the command-tag list from a
    /// WHEN TAG IN clause and is null without one. Event triggers have no schema, so the trailing
    /// {0} slot is the only place a condition could go, and the PgEventTrigger property fills it
    /// with an empty string.
    /// </summary>
    private const string m_PgEventTrigger = @"SELECT
            evtname
            , evtevent
            , evtowner
            , evtfoid
            , evtenabled
            , evttags
            , r.rolname as owner
            , p.proname as functionname
            FROM pg_event_trigger t
            INNER JOIN pg_roles r ON t.evtowner = r.oid
            INNER JOIN pg_proc p ON p.oid = t.evtfoid {0}";
    /// <summary>
    /// Lists casts with source and target type names; castfunc::regproc::text yields the function
    /// name, or '-' for a cast without a function. The first condition keeps a cast only when at
    /// least one side is not a base type ('b'), so casts between two base types are not listed.
    /// Casts belonging to an extension are removed through pg_depend, and the PgCast property adds
    /// no schema filter.
    /// </summary>
    private const string m_PgCast = @"            SELECT
            c.oid
            , castsource
            , casttarget
            , castfunc::regproc::text
            , t.typname as sourcetypename
            , t2.typname as targettypename
            , castcontext
            , castmethod
            FROM pg_cast c
            INNER JOIN pg_type t ON c.castsource = t.oid
            INNER JOIN pg_type t2 ON c.casttarget = t2.oid
            WHERE (t.typtype != 'b' OR t2.typtype !='b')
            AND c.oid >= 16384 -- FirstNormalObjectId: the built-in casts (e.g. range -> multirange) are not the database's own
            AND c.oid NOT IN (
                          select objid from pg_catalog.pg_depend
                          where refclassid::regclass::text = 'pg_extension'
                          and classid::regclass::text = 'pg_cast'
             )
            -- Exclude internally-generated casts (the range -> multirange cast created
            -- automatically by CREATE TYPE ... AS RANGE), identified by an internal
            -- ('i') dependency. User casts depend on their types with a normal ('n') dep.
            AND NOT EXISTS (
                          select 1 from pg_catalog.pg_depend d
                          where d.classid = 'pg_catalog.pg_cast'::pg_catalog.regclass
                            and d.objid = c.oid and d.deptype = 'i'
             )";
    /// <summary>
    /// Returns one row per role membership with role, member and grantor names and the admin option
    /// flag; roleid is kept as an OID beside the names. The {0} slot is filled with an empty
    /// string, so every membership is returned, including those of predefined pg_ roles.
    /// </summary>
    private const string m_PgAuthMembers = @"select am.roleid, au.rolname as role, au1.rolname as member, au2.rolname as grantor, am.admin_option
FROM pg_auth_members am
inner join pg_roles au on am.roleid = au.oid
inner join pg_roles au1 on am.member = au1.oid
inner join pg_roles au2 on am.grantor = au2.oid {0}";
    /// <summary>
    /// Reads every server setting as name and current value text. The text ends with a semicolon,
    /// so no condition can be appended to it.
    /// </summary>
    private const string m_PgSettings = @"SELECT name, setting FROM pg_settings;";
    /// <summary>
    /// Lists aggregates with owner, transition function, state type and the name and schema of the
    /// first argument type only. proargtypes is an oidvector indexed from 0, so [0] is the first
    /// argument; for an aggregate with no arguments, such as count(*), it is null and the LEFT JOIN
    /// keeps the row with a null argtypename. The escaped underscore drops only schemas starting
    /// with 'pg_', and NOT EXISTS drops aggregates pg_depend marks as extension members (deptype
    /// 'e').
    /// </summary>
    private const string m_PgAggregate = @"SELECT p.proname as aggname,
       n.nspname as aggschema,
       r.rolname as owner,
       p1.proname as sfuncname,
       n1.nspname as sfuncschema,
       t.typname as stypename,
       n2.nspname as stypeschema,
       at0.typname as argtypename,
       an0.nspname as argtypeschema
       FROM pg_catalog.pg_aggregate a
inner join pg_proc p on a.aggfnoid = p.oid
inner join pg_namespace n on p.pronamespace = n.oid
inner join pg_roles r on p.proowner = r.oid
inner join pg_proc p1 on a.aggtransfn = p1.oid
inner join pg_namespace n1 on p1.pronamespace = n1.oid
inner join pg_type t on a.aggtranstype = t.oid
inner join pg_namespace n2 on t.typnamespace = n2.oid
left join pg_type at0 on at0.oid = p.proargtypes[0]
left join pg_namespace an0 on an0.oid = at0.typnamespace
            WHERE n.nspname not in ('information_schema')
            AND n.nspname not like 'pg\_%' ESCAPE '\'
            AND NOT EXISTS (
                SELECT 1 FROM pg_catalog.pg_depend d
                WHERE d.classid = 'pg_catalog.pg_proc'::pg_catalog.regclass
                AND d.objid = p.oid AND d.deptype = 'e')";
    /// <summary>
    /// Lists operators with each referenced OID turned into a name and schema pair: left and right
    /// operand types, result type, commutator, negator, implementing function and the restriction
    /// and join estimators. Those references can be zero, for example oprleft for a prefix
    /// operator, so their joins are LEFT JOINs that return nulls. Operators that pg_depend records
    /// as extension members are dropped, except those of the single extension named in the last
    /// condition.
    /// </summary>
    private const string m_PgOperator = @"SELECT
                o.oid
                , o.oprname
                , n.nspname as oprnamespace
                , r.rolname as oprowner
                , o.oprkind
                , o.oprcanmerge
                , o.oprcanhash
                , t.typname as oprleft
                , n2.nspname as oprleftnspname
                , t1.typname as oprright
                , n3.nspname as oprrightnspname
                , t2.typname as oprresult
                , o1.oprname as oprcom
                , n4.nspname as oprcomnspname
                , o2.oprname as oprnegate
                , n5.nspname as oprnegatenspname
                , p.proname as oprcode
                , n1.nspname as oprCodeNspName
                , p1.proname as oprrest
                , n6.nspname as oprrestnspname
                , p2.proname as oprjoin
                , n7.nspname as oprjoinnspname
            FROM pg_operator o
            inner join pg_catalog.pg_namespace n on o.oprnamespace = n.oid
            inner join pg_catalog.pg_roles r on o.oprowner = r.oid
            left join pg_catalog.pg_type t on o.oprleft = t.oid
            left join pg_catalog.pg_namespace n2 on t.typnamespace = n2.oid
            left join pg_catalog.pg_type t1 on o.oprright = t1.oid
            left join pg_catalog.pg_namespace n3 on t1.typnamespace = n3.oid
            left join pg_catalog.pg_type t2 on o.oprresult = t2.oid
            left join pg_catalog.pg_operator o1 on o.oprcom = o1.oid
            left join pg_catalog.pg_namespace n4 on o1.oprnamespace = n4.oid
            left join pg_catalog.pg_operator o2 on o.oprnegate = o2.oid
            left join pg_catalog.pg_namespace n5 on o2.oprnamespace = n5.oid
            left join pg_catalog.pg_proc p on o.oprcode = p.oid
            inner join pg_catalog.pg_namespace n1 on p.pronamespace = n1.oid
            left join pg_catalog.pg_proc p1 on o.oprrest = p1.oid
            left join pg_catalog.pg_namespace n6 on p1.pronamespace = n6.oid
            left join pg_catalog.pg_proc p2 on o.oprjoin = p2.oid
            left join pg_catalog.pg_namespace n7 on p2.pronamespace = n7.oid
            WHERE n.nspname not in ('information_schema')
            AND n.nspname not like 'pg_%'
            AND o.oid not in (
                          select objid from pg_catalog.pg_depend 
                          where refclassid::regclass::text = 'pg_extension' 
                          and classid::regclass::text = 'pg_operator'
                          and refobjid::regclass::text != 'citus'
             )";
    /// <summary>
    /// Lists table and domain constraints with raw OIDs, key column arrays and operator arrays as
    /// stored, plus consrc, the definition rebuilt by pg_get_constraintdef in pretty form, for
    /// example 'PRIMARY KEY (id)'. indtablespace is the backing index's tablespace, or the
    /// database's default when the index uses it or when the constraint has no index (conindid 0).
    /// referencedTableName and referencedTableSchema are filled only for foreign keys. c_src is a
    /// LEFT JOIN, so domain constraints, whose conrelid is 0, keep their rows with a null
    /// relispartition.
    /// </summary>
    private const string m_PgConstraint = @"SELECT
                con.oid
                , conname
                , connamespace
                , contype
                , condeferrable
                , condeferred
                , convalidated
                , conrelid
                , contypid
                , conindid
                , confrelid
                , c1.relname as referencedTableName
                , n1.nspname as referencedTableSchema
                , confupdtype
                , confdeltype
                , confmatchtype
                , conislocal
                , coninhcount
                , connoinherit
                , conkey
                , confkey
                , conpfeqop
                , conppeqop
                , conffeqop
                , conexclop
                , conbin::text
                , pg_get_constraintdef(con.oid, true) as consrc
                , coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as indtablespace
                
            FROM pg_constraint con
            LEFT JOIN pg_catalog.pg_class c ON con.conindid = c.oid 
            LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
            LEFT JOIN pg_catalog.pg_class c1 ON con.confrelid = c1.oid
            LEFT JOIN pg_catalog.pg_namespace n1 ON c1.relnamespace = n1.oid
            INNER JOIN pg_catalog.pg_namespace n ON n.oid = con.connamespace
            -- Join to get the source table to check if it's a partition
            LEFT JOIN pg_catalog.pg_class c_src ON con.conrelid = c_src.oid
            WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            -- Exclude constraints where source table is a partition (relispartition = true)
            -- This correctly excludes partitions but NOT tables using traditional INHERITS
            AND (c_src.relispartition IS NULL OR c_src.relispartition = false)
            -- Exclude FK constraints where referenced table is a partition
            AND (con.confrelid = 0 OR c1.relispartition IS NULL OR c1.relispartition = false)";
    /// <summary>
    /// Lists what each view or materialized view depends on, found through the view's rewrite rule:
    /// pg_depend rows whose objid is the rule and whose deptype is 'n'. The first branch returns
    /// relations with depKind from their relkind, the second returns functions with depKind 'f'.
    /// The rule also depends on its own view, which c.oid != d.refobjid removes. pg_depend holds a
    /// row per referenced column, so a view reading three columns of one table yields three rows,
    /// collapsed to one by DISTINCT and the UNION.
    /// </summary>
    private const string PgViewDependencies = @"select distinct c.oid, n.nspname as viewnspname, c.relname as viewname, c1.relname as depname, n1.nspname as depnspname, c1.relkind as depKind
from pg_depend d
inner join pg_rewrite r on r.oid = d.objid
inner join pg_catalog.pg_class c on r.ev_class = c.oid and c.relkind in ('v', 'm')
inner join pg_catalog.pg_namespace n on c.relnamespace = n.oid
inner join pg_catalog.pg_class c1 on d.refobjid = c1.oid and c1.relkind in ('v', 'r', 'm', 'p')
inner join pg_catalog.pg_namespace n1 on c1.relnamespace = n1.oid
where n.nspname not in ('pg_catalog', 'information_schema') and d.deptype = 'n' and c.oid != d.refobjid
UNION
select  c.oid, n.nspname as viewnspname, c.relname as viewname, p.proname as depname, n1.nspname as depnspname, 'f' as depKind
from pg_depend d
inner join pg_rewrite r on r.oid = d.objid
inner join pg_catalog.pg_class c on r.ev_class = c.oid and c.relkind in ('v', 'm')
inner join pg_catalog.pg_namespace n on c.relnamespace = n.oid
inner join pg_catalog.pg_proc p on d.refobjid = p.oid
inner join pg_catalog.pg_namespace n1 on p.pronamespace = n1.oid
where n.nspname not in ('pg_catalog', 'information_schema') and d.deptype = 'n' and c.oid != d.refobjid";
    /// <summary>
    /// Lists relations referenced by rules defined on tables or partitioned tables, as owner schema
    /// and name and referenced schema and name. Only pg_depend rows with classid pg_rewrite and
    /// deptype 'n' count, and c2.oid &lt;&gt; r.ev_class drops each rule's link to its own table.
    /// Both sides must lie outside the two system schemas; no DISTINCT is applied, so a rule
    /// reading several columns of one relation gives one row per column, and the factory adds no
    /// schema filter.
    /// </summary>
    private const string m_RuleTableDependencies = @"SELECT n.nspname AS ownerschema, c.relname AS ownername,
                 n2.nspname AS refschema, c2.relname AS refname
          FROM pg_rewrite r
          INNER JOIN pg_catalog.pg_class c ON r.ev_class = c.oid AND c.relkind IN ('r', 'p')
          INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
          INNER JOIN pg_catalog.pg_depend d ON d.classid = 'pg_rewrite'::regclass
                 AND d.objid = r.oid AND d.deptype = 'n'
          INNER JOIN pg_catalog.pg_class c2 ON d.refobjid = c2.oid
                 AND c2.relkind IN ('r', 'p', 'v', 'm') AND c2.oid <> r.ev_class
          INNER JOIN pg_catalog.pg_namespace n2 ON c2.relnamespace = n2.oid
          WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            AND n2.nspname NOT IN ('pg_catalog', 'information_schema')";
    /// <summary>
    /// Pairs each sequence with the table that owns it, using the automatic ('a') dependency from
    /// sequence to table that serial columns and ALTER SEQUENCE ... OWNED BY record. Both ends must
    /// be pg_class rows and the owner must be a table or partitioned table. Only the sequence's
    /// schema is tested against the system schemas, and the factory adds no schema filter.
    /// </summary>
    private const string m_SequenceOwnerships = @"SELECT sn.nspname AS seqschema, s.relname AS seqname,
                 tn.nspname AS ownerschema, t.relname AS ownertable
          FROM pg_catalog.pg_depend d
          INNER JOIN pg_catalog.pg_class s ON d.objid = s.oid AND s.relkind = 'S'
          INNER JOIN pg_catalog.pg_namespace sn ON s.relnamespace = sn.oid
          INNER JOIN pg_catalog.pg_class t ON d.refobjid = t.oid AND t.relkind IN ('r', 'p')
          INNER JOIN pg_catalog.pg_namespace tn ON t.relnamespace = tn.oid
          WHERE d.classid = 'pg_class'::regclass AND d.refclassid = 'pg_class'::regclass
            AND d.deptype = 'a'
            AND sn.nspname NOT IN ('pg_catalog', 'information_schema')";
    /// <summary>
    /// Lists tablespaces with owner, ACL, options, on-disk location from pg_tablespace_location and
    /// comment. NOT LIKE 'pg_%' drops the built-in pg_default and pg_global. Tablespaces are shared
    /// by the whole cluster, so no schema filter applies.
    /// </summary>
    private const string m_PgTablespace = @"SELECT
            t.oid
            , spcname
            , r.rolname as owner
            , spcowner
            , spcacl::text
            , spcoptions
            , pg_tablespace_location(t.oid) as spclocation
            , obj_description(t.oid, 'pg_tablespace') as comment
            FROM pg_tablespace t
            INNER JOIN pg_roles r ON t.spcowner = r.oid
            WHERE spcname NOT LIKE 'pg_%'";
    /// <summary>
    /// Lists access methods from version 9.6, with the handler function as text and amtype. Access
    /// methods have no schema, so n is the schema of the handler function: a method is kept only
    /// when its handler lies outside the system schemas, which removes the built-in methods, and an
    /// appended filter tests the handler's schema.
    /// </summary>
    private const string m_PgAm = @"             SELECT
            a.oid
            , amname
            , amhandler::text
            , amtype
            , n.nspname as nspname
        FROM pg_am a
        inner join pg_proc p on a.amhandler = p.oid
        inner join pg_namespace n on p.pronamespace = n.oid
        WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Servers below 9.6 have no amhandler or amtype, so constants fill them: an empty handler,
    /// type 'i' and an empty schema name. Every access method is returned, built-in ones included,
    /// because there is no handler schema to test and the PgAmPre96 property adds no filter.
    /// </summary>
    private const string m_PgAmPre96 = @"SELECT
            oid
            , amname
            , '' as amhandler
            , 'i' as amtype
            , '' as nspname

        FROM pg_am";
    /// <summary>
    /// Collations for servers below 10, where collprovider does not exist; it is filled with 'c',
    /// the code for the libc provider. Owner and schema names are resolved, and collations in
    /// pg_catalog are skipped by the schema conditions.
    /// </summary>
    private const string m_PgCollationPre10 = @"SELECT
                  c.oid
                , collname
                , collnamespace
                , n.nspname as schemaname
                , r.rolname as owner
                , collowner
                , collencoding
                , collcollate
                , collctype
                , 'c' as collprovider
            FROM pg_collation c
            INNER JOIN pg_namespace n ON n.oid = c.collnamespace
            INNER JOIN pg_roles r on r.oid = c.collowner
            WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Same as m_PgCollationPre10 but reads collprovider from the catalog, so ICU collations report
    /// 'i'.
    /// </summary>
    private const string m_PgCollation = @"SELECT
                  c.oid
                , collname
                , collnamespace
                , n.nspname as schemaname
                , r.rolname as owner
                , collowner
                , collencoding
                , collcollate
                , collctype
                , collprovider
            FROM pg_collation c
            INNER JOIN pg_namespace n ON n.oid = c.collnamespace
            INNER JOIN pg_roles r on r.oid = c.collowner
            WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Functions for 9.6 up to below 11. prokind does not exist there, so it is the constant 'f',
    /// and proiswindow is read directly. Arguments come three ways: raw arrays,
    /// pg_get_function_arguments with names and defaults, and pg_get_function_identity_arguments
    /// with only the identifying part, for example 'a integer, b text'. Function names and schemas
    /// matching 'pg_%' are dropped, as are functions owned by any extension except the one named in
    /// the NOT IN subquery.
    /// </summary>
    private const string m_PgFunctionPre11 = @"SELECT
                  p.oid
                , proname
                , n.nspname as pronamespace
                , r.rolname as proowner
                , l.lanname as prolang
                , procost
                , prorows
                , prosecdef
                , proleakproof
                , proisstrict
                , proiswindow
                , proretset
                , provolatile
                , pronargdefaults
                , t.typname as prorettype
                , n2.nspname as prorettypeschema
                , proargtypes::text
                , proallargtypes
                , proargmodes
                , proargnames
                , pg_catalog.pg_get_expr(proargdefaults, 0) as proargdefaults
                , pg_catalog.pg_get_function_arguments(p.oid) as profunctionarguments
                , pg_catalog.pg_get_function_identity_arguments(p.oid) as profunctionidentityarguments
                , prosrc
                , probin
                , proconfig
                , proacl::text
                , 'f' as prokind
                , proparallel
                , obj_description(p.oid, 'pg_proc') as comment
               FROM pg_proc p
               INNER JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
               INNER JOIN pg_catalog.pg_roles r on p.proowner = r.oid
               INNER JOIN pg_catalog.pg_language l on p.prolang = l.oid
               INNER JOIN pg_catalog.pg_type t on t.oid = p.prorettype
               INNER JOIN pg_catalog.pg_namespace n2 on n2.oid = t.typnamespace
                WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
                AND n.nspname NOT LIKE 'pg_%'
                AND p.proname NOT LIKE 'pg_%'
                AND p.oid NOT IN (SELECT d.objid 
                                FROM pg_depend d 
                                INNER JOIN pg_extension e 
                                ON d.refobjid = e.oid 
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_proc'::pg_catalog.regclass)";
    /// <summary>
    /// Functions for servers below 9.6, which have no proparallel; it is the constant 'u', the code
    /// for parallel unsafe, PostgreSQL's default. Everything else matches m_PgFunctionPre11.
    /// </summary>
    private const string m_PgFunctionPre96 = @"SELECT
                  p.oid
                , proname
                , n.nspname as pronamespace
                , r.rolname as proowner
                , l.lanname as prolang
                , procost
                , prorows
                , prosecdef
                , proleakproof
                , proisstrict
                , proiswindow
                , proretset
                , provolatile
                , pronargdefaults
                , t.typname as prorettype
                , n2.nspname as prorettypeschema
                , proargtypes::text
                , proallargtypes
                , proargmodes
                , proargnames
                , pg_catalog.pg_get_expr(proargdefaults, 0) as proargdefaults
                , pg_catalog.pg_get_function_arguments(p.oid) as profunctionarguments
                , pg_catalog.pg_get_function_identity_arguments(p.oid) as profunctionidentityarguments
                , prosrc
                , probin
                , proconfig
                , proacl::text
                , 'f' as prokind
                , 'u' as proparallel
                , obj_description(p.oid, 'pg_proc') as comment
               FROM pg_proc p
               INNER JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
               INNER JOIN pg_catalog.pg_roles r on p.proowner = r.oid
               INNER JOIN pg_catalog.pg_language l on p.prolang = l.oid
               INNER JOIN pg_catalog.pg_type t on t.oid = p.prorettype
               INNER JOIN pg_catalog.pg_namespace n2 on n2.oid = t.typnamespace
                WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
                AND n.nspname NOT LIKE 'pg_%'
                AND p.proname NOT LIKE 'pg_%'
                AND p.oid NOT IN (SELECT d.objid 
                                FROM pg_depend d 
                                INNER JOIN pg_extension e 
                                ON d.refobjid = e.oid 
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_proc'::pg_catalog.regclass)";
    /// <summary>
    /// Functions for version 11 and later. prokind in ('f', 'p') keeps plain functions and
    /// procedures, leaving out aggregates ('a') and window functions ('w'); proiswindow is computed
    /// from prokind so the column list matches the older variants. The extension and name
    /// conditions are those of m_PgFunctionPre11.
    /// </summary>
    private const string m_PgFunction = @"SELECT
                  p.oid
                , proname
                , n.nspname as pronamespace
                , r.rolname as proowner
                , l.lanname as prolang
                , procost
                , prorows
                , prosecdef
                , proleakproof
                , proisstrict
                , CASE WHEN prokind='w' THEN true ELSE false END as proiswindow
                , proretset
                , provolatile
                , pronargdefaults
                , t.typname as prorettype
                , n2.nspname as prorettypeschema
                , proargtypes::text
                , proallargtypes
                , proargmodes
                , proargnames
                , pg_catalog.pg_get_expr(proargdefaults, 0) as proargdefaults
                , pg_catalog.pg_get_function_arguments(p.oid) as profunctionarguments
                , pg_catalog.pg_get_function_identity_arguments(p.oid) as profunctionidentityarguments
                , prosrc
                , probin
                , proconfig
                , proacl::text
                , prokind
                , proparallel
                , obj_description(p.oid, 'pg_proc') as comment
               FROM pg_proc p
               INNER JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
               INNER JOIN pg_catalog.pg_roles r on p.proowner = r.oid
               INNER JOIN pg_catalog.pg_language l on p.prolang = l.oid
               INNER JOIN pg_catalog.pg_type t on t.oid = p.prorettype
               INNER JOIN pg_catalog.pg_namespace n2 on n2.oid = t.typnamespace
                WHERE p.prokind in ('f', 'p')
                AND n.nspname NOT IN ('pg_catalog', 'information_schema')
                AND n.nspname NOT LIKE 'pg_%'
                AND p.proname NOT LIKE 'pg_%'
                AND p.oid NOT IN (SELECT d.objid
                                FROM pg_depend d
                                INNER JOIN pg_extension e
                                ON d.refobjid = e.oid
                                AND e.extname != 'citus'
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_proc'::pg_catalog.regclass)
                -- Exclude internally-generated functions (range/multirange constructors
                -- created automatically by CREATE TYPE ... AS RANGE). They have an
                -- internal ('i') dependency and cannot be created independently.
                AND NOT EXISTS (SELECT 1 FROM pg_catalog.pg_depend d
                                WHERE d.classid = 'pg_catalog.pg_proc'::pg_catalog.regclass
                                  AND d.objid = p.oid AND d.deptype = 'i')";
    /// <summary>
    /// Lists each type used by a function argument, with its array type and schema, once per OID.
    /// proallargtypes is null for functions whose arguments are all input ones, and unnest of null
    /// yields no rows, so proargtypes is unioned in to cover them. It reads all of pg_proc, system
    /// functions included, and takes no schema filter, so built-in types are part of the result.
    /// </summary>
    private const string m_PgFunctionArgumentType = @"
    SELECT distinct typoid as oid, typname, t.typarray, n.nspname as typnamespace
    FROM (  SELECT unnest(proallargtypes) as typoid 
            FROM pg_proc
            UNION ALL
            SELECT unnest(proargtypes) as typoid FROM pg_proc) 
    functionTypes 
    INNER JOIN pg_catalog.pg_type t ON functionTypes.typoid = t.oid
    INNER JOIN pg_catalog.pg_namespace n ON t.typnamespace = n.oid";
    /// <summary>
    /// Lists standalone composite types, made by CREATE TYPE ... AS (...): the join needs a
    /// pg_class row of relkind 'c' and typtype 'c', which leaves out the row types that every
    /// table, view and foreign table also has. Types belonging to an extension are dropped, except
    /// those of the one extension named in the last condition.
    /// </summary>
    private const string m_PgCompositeType = @"SELECT
               t.oid
             , typname
             , n.nspname as typnamespace
             , r.rolname as typowner
             , typrelid
             , typacl::text
             , obj_description(t.oid, 'pg_type') as comment
             FROM pg_type t 
             INNER JOIN pg_roles r ON r.oid = t.typowner
             INNER JOIN pg_class c
                ON c.oid=t.typrelid 
                AND c.relkind = 'c' 
                AND t.typtype = 'c'
             INNER JOIN pg_namespace n 
                ON n.oid = t.typnamespace 
             WHERE n.nspname not in ('information_schema')
                AND n.nspname not like 'pg_%'
                AND t.oid not in (
                          select objid from pg_catalog.pg_depend 
                          where refclassid::regclass::text = 'pg_extension' 
                          and classid::regclass::text = 'pg_type'
                          and refobjid::regclass::text != 'citus'
                )";
    
    /// <summary>
    /// Lists every database of the cluster, not only the current one, with owner name, encoding
    /// name, locale settings, connection flags and limit, datfrozenxid and default tablespace name.
    /// No schema filter applies.
    /// </summary>
    private const string m_PgDatabase = @"SELECT
               d.oid
              ,datname
              ,r.rolname as datdba
              ,pg_encoding_to_char(encoding) as encoding
              ,datcollate
              ,datctype
              ,datistemplate
              ,datallowconn
              ,datconnlimit
              ,datfrozenxid
              ,t.spcname as dattablespace
              ,datacl::text
              FROM pg_database d
              INNER JOIN pg_roles r ON d.datdba=r.oid 
              INNER JOIN pg_catalog.pg_tablespace t ON d.dattablespace=t.oid";
    /// <summary>
    /// Lists schemas with owner name, ACL text and comment. PgNamespace fills the {0} slot with an
    /// empty string and the text has none of the usual system-schema conditions, so pg_catalog,
    /// information_schema and the other pg_ schemas are returned as well.
    /// </summary>
    private const string m_PgNamespace = @"SELECT
              n.oid
             ,nspname
             ,nspowner
             ,r.rolname as owner
             ,nspacl::text
             ,obj_description(n.oid, 'pg_namespace') as comment
              FROM pg_namespace n
              INNER JOIN pg_roles r ON n.nspowner = r.oid {0}";
    /// <summary>
    /// Tables and partitioned tables for servers below 9.3, with the same columns as
    /// m_PgClassOrdinaryTable. Columns these servers lack are constants: relrowsecurity and
    /// relforcerowsecurity false, relispopulated true, relreplident 'n', and both partitioning
    /// columns null, while relhasoids is read. The clustered-index and primary-key joins work as in
    /// m_PgForeignTable. Tables owned by an extension are dropped except for the one extension
    /// named in the NOT IN subquery.
    /// </summary>
    private const string m_PgClassOrdinaryTablePre93 = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname
                                     FROM pg_catalog.pg_database d
                                     INNER JOIN pg_catalog.pg_tablespace tab1
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,false as relrowsecurity
             ,false as relforcerowsecurity
             ,true as relispopulated
             ,'n' as relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,null as partitionedBy
             ,null as partitioningColumns
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              --LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('r', 'p')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid
                                FROM pg_depend d
                                INNER JOIN pg_extension e
                                ON d.refobjid = e.oid
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)";
    /// <summary>
    /// For 9.3: the same as m_PgClassOrdinaryTablePre93 except that relispopulated is read from
    /// pg_class.
    /// </summary>
    private const string m_PgClassOrdinaryTablePre94 = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname
                                     FROM pg_catalog.pg_database d
                                     INNER JOIN pg_catalog.pg_tablespace tab1
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,false as relrowsecurity
             ,false as relforcerowsecurity
             ,c.relispopulated
             ,'n' as relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,null as partitionedBy
             ,null as partitioningColumns
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              --LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('r', 'p')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid
                                FROM pg_depend d
                                INNER JOIN pg_extension e
                                ON d.refobjid = e.oid
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)";
    /// <summary>
    /// For 9.4: like m_PgClassOrdinaryTablePre94 but relreplident is read from pg_class; the
    /// row-security columns stay false.
    /// </summary>
    private const string m_PgClassOrdinaryTablePre95 = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname
                                     FROM pg_catalog.pg_database d
                                     INNER JOIN pg_catalog.pg_tablespace tab1
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,false as relrowsecurity
             ,false as relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,null as partitionedBy
             ,null as partitioningColumns
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              --LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('r', 'p')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid
                                FROM pg_depend d
                                INNER JOIN pg_extension e
                                ON d.refobjid = e.oid
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)";
    /// <summary>
    /// For 9.5 and 9.6: relrowsecurity and relforcerowsecurity are read as well, and only the
    /// partitioning columns remain null constants. Unlike the texts for 10 and later, it never gets
    /// m_ExcludePartitionsFilter, since relispartition does not exist on these servers.
    /// </summary>
    private const string m_PgClassOrdinaryTablePre10 = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname
                                     FROM pg_catalog.pg_database d
                                     INNER JOIN pg_catalog.pg_tablespace tab1
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,c.relrowsecurity
             ,c.relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,null as partitionedBy
             ,null as partitioningColumns
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              --LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('r', 'p')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid
                                FROM pg_depend d
                                INNER JOIN pg_extension e
                                ON d.refobjid = e.oid
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)";
    /// <summary>
    /// For 12 and later: relhasoids no longer exists, so it is constant false, and partitionedBy
    /// and partitioningColumns come from pg_partitioned_table by LEFT JOIN, for example strategy
    /// 'r' for a range-partitioned table and null for a table that is not partitioned. The
    /// PgClassOrdinaryTable property always appends m_ExcludePartitionsFilter before the schema
    /// filter, so partitions are left out whatever IgnoreTablePartitions says.
    /// </summary>
    private const string m_PgClassOrdinaryTable = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,false as relhasoids
             ,c.relrowsecurity
             ,c.relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,p.partstrat as partitionedBy
             ,p.partattrs as partitioningColumns
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON  con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('r', 'p')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid 
                                FROM pg_depend d 
                                INNER JOIN pg_extension e 
                                ON d.refobjid = e.oid 
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)
";
    /// <summary>
    /// For 10 and 11: the same as m_PgClassOrdinaryTable except that relhasoids is read from
    /// pg_class.
    /// </summary>
    private const string m_PgClassOrdinaryTablePre12 = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,t.typname as reloftype
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname 
                                     FROM pg_catalog.pg_database d 
                                     INNER JOIN pg_catalog.pg_tablespace tab1 
                                     ON d.dattablespace = tab1.oid
                                     WHERE d.datname = current_database())) as reltablespace
             ,c1.relname as clusteredonindex
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,c.relrowsecurity
             ,c.relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,con.conname as primaryKeyName
             ,con.conkey as primaryKeyCols
             ,c2.reloptions as primaryKeyOptions
             ,con.condeferrable as primaryKeyDeferrable
             ,con.condeferred as primaryKeyDeferred
             ,p.partstrat as partitionedBy
             ,p.partattrs as partitioningColumns
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_type t ON c.reloftype = t.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              left join pg_catalog.pg_index i on c.oid = i.indrelid and i.indisclustered = true
              left join pg_catalog.pg_class c1 on i.indexrelid = c1.oid
              LEFT JOIN pg_catalog.pg_constraint con ON  con.conrelid = c.oid AND con.contype = 'p'
              LEFT JOIN pg_catalog.pg_class c2 ON c2.oid = con.conindid
              LEFT JOIN pg_catalog.pg_partitioned_table p ON p.partrelid = c.oid
              WHERE c.relkind in ('r', 'p')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid 
                                FROM pg_depend d 
                                INNER JOIN pg_extension e 
                                ON d.refobjid = e.oid 
                                AND e.extname != 'citus' 
                                WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)
";
    /// <summary>
    /// Lists plain views (relkind 'v') with owner, ACL, options, comment and the SELECT text from
    /// pg_get_viewdef. Views owned by an extension are dropped except for the one extension named
    /// in the NOT IN subquery.
    /// </summary>
    private const string m_PgClassView = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,r.rolname as relowner
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,pg_get_viewdef(c.oid) as viewdefinition
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              WHERE c.relkind in ('v')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid
                                 FROM pg_depend d
                                 INNER JOIN pg_extension e
                                 ON d.refobjid = e.oid
                                 AND e.extname != 'citus' 
                                 WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)";
    /// <summary>
    /// Lists materialized views with owner, tablespace with the same fallback to the database's
    /// default, relispopulated (false after CREATE ... WITH NO DATA), comment and definition text.
    /// The factory returns a no-op query for servers below 9.3.
    /// </summary>
    private const string m_PgClassMaterializedView = @"SELECT
              c.oid
             ,c.relname
             ,n.nspname as relnamespace
             ,r.rolname as relowner
             ,coalesce(tab.spcname, (SELECT tab1.spcname
                                      FROM pg_catalog.pg_database d

                                       INNER JOIN pg_catalog.pg_tablespace tab1

                                       ON d.dattablespace = tab1.oid

                                       WHERE d.datname = current_database())) as reltablespace
             ,c.relispopulated
             ,obj_description(c.oid, 'pg_class') as comment
             ,pg_get_viewdef(c.oid) as viewdefinition
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              INNER JOIN pg_catalog.pg_roles r on c.relowner = r.oid
              LEFT JOIN pg_catalog.pg_tablespace tab ON c.reltablespace = tab.oid
              WHERE c.relkind in ('m')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'
              AND c.relname NOT LIKE 'pg\_%' ESCAPE '\'
              AND c.oid NOT IN (SELECT d.objid
                                 FROM pg_depend d
                                 INNER JOIN pg_extension e
                                 ON d.refobjid = e.oid
                                 AND e.extname != 'citus' 
                                 WHERE d.deptype = 'e'
                                AND d.classid = 'pg_catalog.pg_class'::pg_catalog.regclass)";
    /// <summary>
    /// Appended to the ordinary-table texts for 10 and later, after the base text and before the
    /// schema filter. It starts with a newline and AND, so it needs the base text to end inside its
    /// WHERE clause with the table aliased as c.
    /// </summary>
    private const string m_ExcludePartitionsFilter = @"
            AND c.relispartition = FALSE";
    /// <summary>
    /// Columns of tables and partitioned tables for servers below 10, one row per live user column
    /// (attnum &gt; 0, attisdropped false). The default is read from adsrc, and attidentity and
    /// attgenerated are single-space constants. contype is 'p' for a primary-key column and null
    /// otherwise, as in the foreign-table column text. The {0} slot keeps the schema filter inside
    /// the WHERE clause, ahead of ORDER BY attrelid, attnum.
    /// </summary>
    private const string m_PgOrdinaryTableAttributePre10 = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,ad.adsrc as columnDefault
             ,attisdropped
             ,' ' as attidentity
             ,' ' as attgenerated
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('r', 'p')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// For 10 and 11: the default is rebuilt with pg_get_expr(adbin, adrelid) and attidentity is
    /// read from the catalog, while attgenerated is still a single-space constant.
    /// </summary>
    private const string m_PgOrdinaryTableAttributePre12 = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,pg_get_expr(adbin, adrelid) as columnDefault
             ,attisdropped
             ,attidentity
             ,' ' as attgenerated
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('r', 'p')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// For 12 and later, reading attgenerated too, which is 's' for a stored generated column; for
    /// such a column columnDefault holds the generation expression, since it is kept in pg_attrdef
    /// like a default.
    /// </summary>
    private const string m_PgOrdinaryTableAttribute = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,pg_get_expr(adbin, adrelid) as columnDefault
             ,attisdropped
             ,attidentity
             ,attgenerated
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('r', 'p')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// Attributes of standalone composite types (relkind 'c') for servers below 10, with the same
    /// column list and constants as m_PgForeignTableAttributePre10. Composite type attributes take
    /// no defaults or constraints, so columnDefault and contype come back null.
    /// </summary>
    private const string m_PgCompositeTypeAttributesPre10 = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,ad.adsrc as columnDefault
             ,attisdropped
             ,' ' as attidentity
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('c')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// Version 10 and later form of the composite-type attribute text, with pg_get_expr for the
    /// default and attidentity read from the catalog.
    /// </summary>
    private const string m_PgCompositeTypeAttributes = @"SELECT
              attrelid
             ,attname
             ,atttypid
             ,t.typname as datatypename
             ,n1.nspname as datatypeschema
             ,t.typstorage as typstorage
             ,attstattarget
             ,attlen
             ,attnum
             ,attndims
             ,atttypmod
             ,attbyval
             ,attstorage
             ,attalign
             ,attnotnull
             ,atthasdef
             ,pg_get_expr(adbin, adrelid) as columnDefault
             ,attisdropped
             ,attidentity
             ,attislocal
             ,attinhcount
             ,attcollation
             ,col.collname as collationName
             ,n2.nspname as collationSchema
             ,attacl::text
             ,attoptions
             ,attfdwoptions
             ,col_description(attrelid, attnum) as comment
             ,c.contype
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             INNER JOIN pg_type t on t.oid = a.atttypid
             INNER JOIN pg_namespace n1 ON t.typnamespace = n1.oid
             LEFT JOIN pg_constraint c 
                ON a.attrelid = c.conrelid 
                AND a.attnum = ANY (c.conkey)
                AND c.contype = 'p'
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             LEFT JOIN pg_catalog.pg_collation col
                ON a.attcollation = col.oid
             LEFT JOIN pg_catalog.pg_namespace n2 
                ON n2.oid = col.collnamespace
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('c')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// Lists enum types (typtype 'e') with schema, owner and comment; their labels are in
    /// m_PgEnumLabels under enumtypid, which equals this oid.
    /// </summary>
    private const string m_PgEnumType = @"SELECT 
t.oid, 
typname, 
n.nspname as typnamespace,
r.rolname as typowner,
obj_description(t.oid, 'pg_type') as comment
FROM pg_type t
INNER JOIN pg_catalog.pg_namespace n ON t.typnamespace = n.oid  
INNER JOIN pg_roles r ON t.typowner = r.oid
WHERE typtype='e'
AND n.nspname not in ('information_schema')
AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Lists domains (typtype 'd') with owner, ACL, NOT NULL flag, array dimensions, type modifier,
    /// default text and base type name and schema. The collation joins are LEFT JOINs because a
    /// domain may have no collation, while the base type join is INNER since every domain has one.
    /// typtypmod is -1 when no modifier applies, for example varchar without a length.
    /// </summary>
    private const string m_PgDomainType = @"SELECT 
    t.oid, 
    t.typname, 
    n.nspname as typnamespace,
    r.rolname as typowner,
    t.typacl::text,
    t.typnotnull,
    t.typndims,
    t.typtypmod,
    t.typdefault,
    col.collname as typcollation,
    n1.nspname as typcollationnamespace,
    t1.typname as typbasetype,
    n2.nspname as typbasetypenamespace,
    obj_description(t.oid, 'pg_type') as comment
FROM pg_type t
INNER JOIN pg_catalog.pg_namespace n ON t.typnamespace = n.oid  
INNER JOIN pg_roles r ON t.typowner = r.oid
LEFT JOIN pg_catalog.pg_collation col ON t.typcollation = col.oid
LEFT JOIN pg_catalog.pg_namespace n1 on col.collnamespace = n1.oid
INNER JOIN pg_catalog.pg_type t1 ON t.typbasetype = t1.oid
INNER JOIN pg_catalog.pg_namespace n2 ON n2.oid = t1.typnamespace
WHERE t.typtype='d'
AND n.nspname not in ('information_schema')
AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Lists constraints attached to domains: the INNER JOIN on contypid selects them, as table
    /// constraints have contypid 0. contype is not selected, so the definition rebuilt by
    /// pg_get_constraintdef is where the kind shows. n is the constraint's schema, and each row
    /// points to its domain by contypid.
    /// </summary>
    private const string m_PgDomainCheckConstraint = @"SELECT
                  conname
                , condeferrable
                , condeferred
                , convalidated
                , contypid
                , connoinherit
                , pg_get_constraintdef(con.oid, true) as consrc
            FROM pg_constraint con
            INNER JOIN pg_catalog.pg_namespace n ON n.oid = con.connamespace
            INNER JOIN pg_catalog.pg_type t ON t.oid=con.contypid
            WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
            AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Lists view columns with their default and comment; a view column gets a default only through
    /// ALTER VIEW ... ALTER COLUMN ... SET DEFAULT, so columnDefault is usually null. The {0} slot
    /// puts the schema filter ahead of ORDER BY.
    /// </summary>
    private const string m_PgClassViewAttribute = @"SELECT
              attrelid
             ,attname
             ,pg_get_expr(adbin, adrelid) as columnDefault
             ,col_description(attrelid, attnum) as comment
             FROM pg_attribute a
             INNER JOIN pg_class c1 ON c1.oid = attrelid
             INNER JOIN pg_namespace n ON c1.relnamespace = n.oid
             LEFT JOIN pg_catalog.pg_attrdef ad
                ON a.attrelid = ad.adrelid
                AND a.attnum = ad.adnum
             WHERE attnum > 0
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             AND c1.relkind in ('v')
             AND attisdropped = false
             {0}
             ORDER BY attrelid, attnum";
    /// <summary>
    /// Publications for version 11 and later, with owner name, the all-tables flag and the insert,
    /// update, delete and truncate flags. No schema filter applies.
    /// </summary>
    private const string m_PgPublication = @"SELECT
              p.oid
             ,pubname
             ,r.rolname as pubowner
             ,puballtables
             ,pubinsert
             ,pubupdate
             ,pubdelete
             ,pubtruncate
             FROM pg_publication p INNER JOIN pg_roles r ON p.pubowner = r.oid";
    /// <summary>
    /// Lists subscriptions with their database name, owner, enabled flag, synchronous_commit
    /// setting, connection string, slot name and publication list. pg_subscription is shared by the
    /// cluster, so subscriptions of every database are returned.
    /// </summary>
    private const string m_PgSubscription = @"SELECT
              s.oid
             ,d.datname as subdb
             ,subname
             ,r.rolname as subowner
             ,subenabled
             ,subsynccommit
             ,subconninfo
             ,subslotname
             ,subpublications
             FROM pg_subscription s 
             INNER JOIN pg_catalog.pg_roles r ON s.subowner = r.oid
             INNER JOIN pg_catalog.pg_database d ON s.subdbid = d.oid";
    /// <summary>
    /// Lists the tables added by name to each publication (prpubid) with their names and schemas; a
    /// publication defined FOR ALL TABLES has no rows here.
    /// </summary>
    private const string m_PgPublicationRel = @"SELECT
              prpubid
             ,prrelid
             ,c.relname
             ,n.nspname as relnamespace
             FROM pg_publication_rel pr 
             INNER JOIN pg_class c ON pr.prrelid = c.oid
             INNER JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace";
    /// <summary>
    /// Version 10 form: pubtruncate does not exist, so it is the constant false, aliased without
    /// AS.
    /// </summary>
    private const string m_PgPublicationPre11 = @"SELECT
              p.oid
             ,pubname
             ,r.rolname as pubowner
             ,puballtables
             ,pubinsert
             ,pubupdate
             ,pubdelete
             ,false pubtruncate
             FROM pg_publication p INNER JOIN pg_roles r ON p.pubowner = r.oid";
    /// <summary>
    /// Lists extended statistics objects with their table's name and schema (n1), their own schema
    /// (n), owner, key column numbers and kinds. There is no WHERE clause, so the appended filter
    /// lands in the ON clause of the last join; it tests n, the statistics object's schema, and
    /// removes rows as a WHERE would because every join is inner. No system schemas are excluded.
    /// </summary>
    private const string m_PgStatisticExt = @"SELECT
              c.relname
             ,n1.nspname as relnamespace
             ,stxname
             ,stxrelid
             ,n.nspname as stxnamespace
             ,r.rolname as stxowner
             ,stxkeys
             ,stxkind
             FROM pg_statistic_ext s 
             INNER JOIN pg_catalog.pg_namespace n ON s.stxnamespace = n.oid
             INNER JOIN pg_catalog.pg_roles r ON r.oid=s.stxowner
             INNER JOIN pg_catalog.pg_class c ON c.oid=s.stxrelid
             INNER JOIN pg_catalog.pg_namespace n1 ON c.relnamespace = n1.oid";
    /// <summary>
    /// Lists row-level security policies with table name and schema, command code, permissive flag
    /// and the USING and WITH CHECK expressions rebuilt by pg_get_expr against the table; an
    /// expression the policy lacks comes back null. Roles are listed by m_PgPolicyRoles.
    /// </summary>
    private const string m_PgPolicy = @"SELECT	      
              p.oid
             ,polname
             ,polrelid
             ,c.relname as policyTable
             ,n.nspname as policyNamespace
             ,polcmd
             ,polpermissive
             ,pg_get_expr(polqual, polrelid) as polqual
             ,pg_get_expr(polwithcheck, polrelid) as polwithcheck
             FROM pg_policy p
             INNER JOIN pg_class c ON p.polrelid = c.oid
             INNER JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
             WHERE n.nspname not in ('information_schema')
             AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Expands each policy's role array into one row per role. A policy created TO PUBLIC has
    /// polroles {0}, which matches no pg_roles row, so the LEFT JOIN keeps one row with a null name
    /// and coalesce turns it into 'PUBLIC'; a policy for two roles gives two rows. The factory uses
    /// the constant directly, with no schema filter.
    /// </summary>
    private const string m_PgPolicyRoles = @"SELECT p.oid, coalesce(r.rolname, 'PUBLIC') as rolename FROM pg_catalog.pg_policy p  
          LEFT JOIN pg_roles r ON r.oid = ANY (p.polroles)";
    /// <summary>
    /// Version 9.5 and 9.6 form: polpermissive arrives in 10, so every policy is reported
    /// permissive through a constant true.
    /// </summary>
    private const string m_PgPolicyPre10 = @"SELECT	      
              p.oid
             ,polname
             ,polrelid
             ,c.relname as policyTable
             ,n.nspname as policyNamespace
             ,polcmd
             ,true as polpermissive
             ,pg_get_expr(polqual, polrelid) as polqual
             ,pg_get_expr(polwithcheck, polrelid) as polwithcheck
             FROM pg_policy p
             INNER JOIN pg_class c ON p.polrelid = c.oid
             INNER JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
             WHERE n.nspname not in ('information_schema')
             AND n.nspname not like 'pg_%'";
    /// <summary>
    /// Sequences for servers below 10, which lack pg_sequence: the lateral call to
    /// pg_sequence_parameters supplies start, increment, max, min and cycle for each sequence OID,
    /// while type and last value are null and cache is constant 1. The regular expression drops
    /// sequences whose name ends in '_seq' plus optional digits, such as 'orders_id_seq' or
    /// 'orders_id_seq1', and keeps 'invoice_numbers'.
    /// </summary>
    private const string m_PgSequencePre10 = @"SELECT
            c.oid as seqrelid,
            c.relname,
            c.relacl::text,
            r.rolname as relowner,
            n.nspname as relnamespace,
            null as seqtypid,
            null as seqtype,
            start_value as seqstart,
            increment as seqincrement,
            maximum_value as seqmax,
            minimum_value as seqmin,
            1 as seqcache,
            cycle_option as seqcycle,
            null as seqlastvalue
            FROM pg_catalog.pg_class c
            INNER JOIN pg_catalog.pg_roles r ON c.relowner = r.oid
            INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid,
            lateral pg_sequence_parameters(c.oid) s
            WHERE relkind = 'S'
             AND n.nspname not in ('information_schema')
             AND n.nspname not like 'pg_%'
             AND c.relname !~ '_seq\d*$'";
    /// <summary>
    /// Sequences for version 10 and later, from pg_sequence with type name, parameters and
    /// pg_sequence_last_value, which can be null, for example before the sequence is first used.
    /// The same '_seq' name condition as m_PgSequencePre10 applies.
    /// </summary>
    private const string m_PgSequence = @"SELECT
              seqrelid
             ,c.relname
             ,c.relacl::text
             ,r.rolname as relowner
             ,n.nspname as relnamespace
             ,t.typname as seqtype
             ,seqtypid
             ,seqstart
             ,seqincrement
             ,seqmax
             ,seqmin
             ,seqcache
             ,seqcycle
             ,pg_sequence_last_value(seqrelid) as seqlastvalue
             FROM pg_sequence s 
             INNER JOIN pg_class c ON s.seqrelid = c.oid
             INNER JOIN pg_catalog.pg_roles r ON c.relowner = r.oid
             INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
             LEFT JOIN pg_catalog.pg_type t ON s.seqtypid = t.oid
             WHERE n.nspname not in ('information_schema')
             AND n.nspname not like 'pg_%'
             AND c.relname !~ '_seq\d*$'";
    /// <summary>
    /// Raw pg_class rows for tables, indexes, sequences, views, materialized views, composite
    /// types, foreign tables, partitioned tables and partitioned indexes, with namespace, owner,
    /// type and tablespace left as OIDs. viewdefinition is filled only for views and materialized
    /// views. For 12 and later relhasoids is constant false, and nothing here filters out
    /// partitions.
    /// </summary>
    private const string m_PgClass = @"SELECT
              c.oid
             ,c.relname
             ,c.relnamespace
             ,c.reltype
             ,c.reloftype
             ,c.relowner
             ,c.relam
             ,c.reltablespace
             ,c.relpersistence
             ,c.relkind
             ,false as relhasoids
             ,c.relrowsecurity
             ,c.relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,CASE WHEN c.relkind IN ('v', 'm') THEN pg_get_viewdef(c.oid) END as viewdefinition
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              WHERE c.relkind IN ('r', 'i', 'S', 'v', 'm', 'c', 'f', 'p', 'I')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Version 9.5 to 11 form, reading relhasoids from pg_class.
    /// </summary>
    private const string m_PgClassPre12 = @"SELECT
              c.oid
             ,c.relname
             ,c.relnamespace
             ,c.reltype
             ,c.reloftype
             ,c.relowner
             ,c.relam
             ,c.reltablespace
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,c.relrowsecurity
             ,c.relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,CASE WHEN c.relkind IN ('v', 'm') THEN pg_get_viewdef(c.oid) END as viewdefinition
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              WHERE c.relkind IN ('r', 'i', 'S', 'v', 'm', 'c', 'f', 'p', 'I')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Form for servers below 9.5: relrowsecurity and relforcerowsecurity are constant false.
    /// </summary>
    private const string m_PgClassPre95 = @"SELECT
              c.oid
             ,c.relname
             ,c.relnamespace
             ,c.reltype
             ,c.reloftype
             ,c.relowner
             ,c.relam
             ,c.reltablespace
             ,c.relpersistence
             ,c.relkind
             ,c.relhasoids
             ,false as relrowsecurity
             ,false as relforcerowsecurity
             ,c.relispopulated
             ,c.relreplident
             ,c.relacl::text
             ,c.reloptions
             ,obj_description(c.oid, 'pg_class') as comment
             ,CASE WHEN c.relkind IN ('v', 'm') THEN pg_get_viewdef(c.oid) END as viewdefinition
              FROM pg_class c
              INNER JOIN pg_catalog.pg_namespace n ON c.relnamespace = n.oid
              WHERE c.relkind IN ('r', 'i', 'S', 'v', 'm', 'c', 'f', 'p', 'I')
              AND n.nspname NOT IN ('pg_catalog', 'information_schema')
              AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Raw attribute rows, with type and collation as OIDs, for tables, views, materialized views,
    /// composite types, foreign tables and partitioned tables. Unlike the per-kind column texts it
    /// keeps dropped columns, marked by attisdropped, and joins no constraints or defaults. The {0}
    /// slot puts the schema filter ahead of the ORDER BY.
    /// </summary>
    private const string m_PgAttribute = @"SELECT
              a.attrelid
             ,a.attname
             ,a.atttypid
             ,a.attstattarget
             ,a.attnum
             ,a.attndims
             ,a.atttypmod
             ,a.attstorage
             ,a.attnotnull
             ,a.atthasdef
             ,a.attisdropped
             ,a.attidentity
             ,a.attcollation
             ,a.attacl::text
             ,a.attoptions
             ,col_description(a.attrelid, a.attnum) as comment
             FROM pg_attribute a
             INNER JOIN pg_class c ON c.oid = a.attrelid
             INNER JOIN pg_namespace n ON c.relnamespace = n.oid
             WHERE a.attnum > 0
             AND c.relkind IN ('r', 'v', 'm', 'c', 'f', 'p')
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             {0}
             ORDER BY a.attrelid, a.attnum";
    /// <summary>
    /// Below version 10, attidentity is a constant single space.
    /// </summary>
    private const string m_PgAttributePre10 = @"SELECT
              a.attrelid
             ,a.attname
             ,a.atttypid
             ,a.attstattarget
             ,a.attnum
             ,a.attndims
             ,a.atttypmod
             ,a.attstorage
             ,a.attnotnull
             ,a.atthasdef
             ,a.attisdropped
             ,' ' as attidentity
             ,a.attcollation
             ,a.attacl::text
             ,a.attoptions
             ,col_description(a.attrelid, a.attnum) as comment
             FROM pg_attribute a
             INNER JOIN pg_class c ON c.oid = a.attrelid
             INNER JOIN pg_namespace n ON c.relnamespace = n.oid
             WHERE a.attnum > 0
             AND c.relkind IN ('r', 'v', 'm', 'c', 'f', 'p')
             AND n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'
             {0}
             ORDER BY a.attrelid, a.attnum";
    /// <summary>
    /// Lists column defaults by table OID and column number, with the expression rebuilt by
    /// pg_get_expr and returned as adsrc, for example nextval('orders_id_seq'::regclass) for a
    /// serial column.
    /// </summary>
    private const string m_PgAttrDef = @"SELECT
              ad.oid
             ,ad.adrelid
             ,ad.adnum
             ,pg_get_expr(ad.adbin, ad.adrelid) as adsrc
             FROM pg_attrdef ad
             INNER JOIN pg_class c ON c.oid = ad.adrelid
             INNER JOIN pg_namespace n ON c.relnamespace = n.oid
             WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Raw pg_type rows for every type in the database, system types included, since the factory
    /// uses this constant directly with no schema or system-schema filter. Schemas, owners, base
    /// types and collations are left as OIDs.
    /// </summary>
    private const string m_PgType = @"SELECT
              t.oid
             ,t.typname
             ,t.typnamespace
             ,t.typowner
             ,t.typtype
             ,t.typrelid
             ,t.typarray
             ,t.typstorage
             ,t.typnotnull
             ,t.typbasetype
             ,t.typtypmod
             ,t.typndims
             ,t.typcollation
             ,t.typdefault
             ,t.typacl::text
             ,obj_description(t.oid, 'pg_type') as comment
             FROM pg_type t";
    /// <summary>
    /// Raw pg_proc rows for version 11 and later, with namespace, owner, language and types as
    /// OIDs, covering every kind including aggregates, window functions and extension members.
    /// proiswindow is computed from prokind = 'w' so the column matches the older variants.
    /// </summary>
    private const string m_PgProc = @"SELECT
                  p.oid
                , p.proname
                , p.pronamespace
                , p.proowner
                , p.prolang
                , p.procost
                , p.prorows
                , p.provariadic
                , p.prosecdef
                , p.proleakproof
                , p.proisstrict
                , CASE WHEN p.prokind = 'w' THEN true ELSE false END as proiswindow
                , p.proretset
                , p.provolatile
                , p.pronargs
                , p.pronargdefaults
                , p.prorettype
                , p.proargtypes::text
                , p.proallargtypes
                , p.proargmodes
                , p.proargnames
                , pg_catalog.pg_get_expr(p.proargdefaults, 0) as proargdefaults
                , p.prosrc
                , p.probin
                , p.proconfig
                , p.proacl::text
                , p.prokind
                , p.proparallel
                , obj_description(p.oid, 'pg_proc') as comment
               FROM pg_proc p
               INNER JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
                WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
                AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// For 9.6 and 10: proiswindow is read directly and prokind is the constant 'f', since the
    /// column arrives in 11.
    /// </summary>
    private const string m_PgProcPre11 = @"SELECT
                  p.oid
                , p.proname
                , p.pronamespace
                , p.proowner
                , p.prolang
                , p.procost
                , p.prorows
                , p.provariadic
                , p.prosecdef
                , p.proleakproof
                , p.proisstrict
                , p.proiswindow
                , p.proretset
                , p.provolatile
                , p.pronargs
                , p.pronargdefaults
                , p.prorettype
                , p.proargtypes::text
                , p.proallargtypes
                , p.proargmodes
                , p.proargnames
                , pg_catalog.pg_get_expr(p.proargdefaults, 0) as proargdefaults
                , p.prosrc
                , p.probin
                , p.proconfig
                , p.proacl::text
                , 'f' as prokind
                , p.proparallel
                , obj_description(p.oid, 'pg_proc') as comment
               FROM pg_proc p
               INNER JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
                WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
                AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Below 9.6: proparallel is a constant 'u' as well.
    /// </summary>
    private const string m_PgProcPre96 = @"SELECT
                  p.oid
                , p.proname
                , p.pronamespace
                , p.proowner
                , p.prolang
                , p.procost
                , p.prorows
                , p.provariadic
                , p.prosecdef
                , p.proleakproof
                , p.proisstrict
                , p.proiswindow
                , p.proretset
                , p.provolatile
                , p.pronargs
                , p.pronargdefaults
                , p.prorettype
                , p.proargtypes::text
                , p.proallargtypes
                , p.proargmodes
                , p.proargnames
                , pg_catalog.pg_get_expr(p.proargdefaults, 0) as proargdefaults
                , p.prosrc
                , p.probin
                , p.proconfig
                , p.proacl::text
                , 'f' as prokind
                , 'u' as proparallel
                , obj_description(p.oid, 'pg_proc') as comment
               FROM pg_proc p
               INNER JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace
                WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
                AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Raw trigger rows for version 10 and later: OIDs, the tgtype bit mask, enable state,
    /// constraint links, deferral flags, argument count, column list as text and tgargs as bytea,
    /// with the same WHEN extraction and name joins as m_PgTrigger. Internal triggers are dropped;
    /// triggers on partitions are not.
    /// </summary>
    private const string m_PgTriggerV1 = @"SELECT
            t.oid,
            t.tgrelid,
            t.tgname,
            t.tgfoid,
            t.tgtype,
            t.tgenabled,
            t.tgisinternal,
            t.tgconstrrelid,
            t.tgconstraint,
            t.tgdeferrable,
            t.tginitdeferred,
            t.tgnargs,
            t.tgattr::text,
            t.tgargs,
            ((regexp_match(pg_get_triggerdef(t.oid), '.{35,} WHEN \((.+)\) EXECUTE [PROCEDURE|FUNCTION]'::text))[1])::information_schema.character_data AS tgqual,
            t.tgoldtable,
            t.tgnewtable,
            p.proname as functionname,
            n1.nspname as functionnspname,
            c.relname as relationname,
            n.nspname as relationnspname
            FROM pg_trigger t
            inner join pg_catalog.pg_class c on c.oid = t.tgrelid
            inner join pg_catalog.pg_namespace n on n.oid = c.relnamespace
            inner join pg_catalog.pg_proc p on t.tgfoid = p.oid
            inner join pg_catalog.pg_namespace n1 on n1.oid = p.pronamespace
            WHERE t.tgisinternal = FALSE";
    /// <summary>
    /// Below 10: tgqual uses the regexp_matches subquery form and the transition table columns are
    /// NULL, as in m_PgTriggerPre10.
    /// </summary>
    private const string m_PgTriggerV1Pre10 = @"SELECT
            t.oid,
            t.tgrelid,
            t.tgname,
            t.tgfoid,
            t.tgtype,
            t.tgenabled,
            t.tgisinternal,
            t.tgconstrrelid,
            t.tgconstraint,
            t.tgdeferrable,
            t.tginitdeferred,
            t.tgnargs,
            t.tgattr::text,
            t.tgargs,
            (SELECT ((regexp_matches(pg_get_triggerdef(t.oid), '.{35,} WHEN \((.+)\) EXECUTE [PROCEDURE|FUNCTION]'::text))[1])::information_schema.character_data) AS tgqual,
            NULL AS tgoldtable,
            NULL AS tgnewtable,
            p.proname as functionname,
            n1.nspname as functionnspname,
            c.relname as relationname,
            n.nspname as relationnspname
            FROM pg_trigger t
            inner join pg_catalog.pg_class c on c.oid = t.tgrelid
            inner join pg_catalog.pg_namespace n on n.oid = c.relnamespace
            inner join pg_catalog.pg_proc p on t.tgfoid = p.oid
            inner join pg_catalog.pg_namespace n1 on n1.oid = p.pronamespace
            WHERE t.tgisinternal = FALSE";
    /// <summary>
    /// Raw pg_index rows for indexes outside the system schemas, including those backing primary
    /// keys and unique constraints, with primary and clustered flags. indkey and indclass come as
    /// text, for example '1 3' for an index on a table's first and third columns, and expressions
    /// and predicates as SQL.
    /// </summary>
    private const string m_PgIndex = @"SELECT
              i.indexrelid
            , i.indrelid
            , i.indnkeyatts
            , i.indisunique
            , i.indisprimary
            , i.indisexclusion
            , i.indimmediate
            , i.indisclustered
            , i.indkey::text
            , i.indclass::text
            , pg_get_expr(i.indexprs, i.indrelid) as indexpr
            , pg_get_expr(i.indpred, i.indrelid, true) as indpred
        FROM pg_index i
        INNER JOIN pg_class cl ON cl.oid = i.indexrelid
        INNER JOIN pg_catalog.pg_namespace n ON n.oid = cl.relnamespace
        WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Below 11: indnatts stands in for indnkeyatts, as in m_PgClassIndexPre11.
    /// </summary>
    private const string m_PgIndexPre11 = @"SELECT
              i.indexrelid
            , i.indrelid
            , i.indnatts as indnkeyatts
            , i.indisunique
            , i.indisprimary
            , i.indisexclusion
            , i.indimmediate
            , i.indisclustered
            , i.indkey::text
            , i.indclass::text
            , pg_get_expr(i.indexprs, i.indrelid) as indexpr
            , pg_get_expr(i.indpred, i.indrelid, true) as indpred
        FROM pg_index i
        INNER JOIN pg_class cl ON cl.oid = i.indexrelid
        INNER JOIN pg_catalog.pg_namespace n ON n.oid = cl.relnamespace
        WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
        AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Lists partitioned tables with strategy code, key column numbers (0 for an expression entry),
    /// operator classes, collations and key expressions as SQL. partdefid is the OID of the default
    /// partition, or 0 when there is none.
    /// </summary>
    private const string m_PgPartitionedTable = @"SELECT
              p.partrelid
             ,p.partstrat
             ,p.partnatts
             ,p.partdefid
             ,p.partattrs
             ,p.partclass
             ,p.partcollation
             ,pg_get_expr(p.partexprs, p.partrelid) as partexprs
             FROM pg_partitioned_table p
             INNER JOIN pg_catalog.pg_class c ON c.oid = p.partrelid
             INNER JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
             WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Version 10 form: default partitions arrive in 11, so partdefid is the constant 0::oid, the
    /// value a table without one has.
    /// </summary>
    private const string m_PgPartitionedTablePre11 = @"SELECT
              p.partrelid
             ,p.partstrat
             ,p.partnatts
             ,0::oid as partdefid
             ,p.partattrs
             ,p.partclass
             ,p.partcollation
             ,pg_get_expr(p.partexprs, p.partrelid) as partexprs
             FROM pg_partitioned_table p
             INNER JOIN pg_catalog.pg_class c ON c.oid = p.partrelid
             INNER JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
             WHERE n.nspname NOT IN ('pg_catalog', 'information_schema')
             AND n.nspname NOT LIKE 'pg_%'";
    /// <summary>
    /// Raw pg_language rows, built-in languages included, with handler, inline and validator
    /// functions as OIDs and no filter.
    /// </summary>
    private const string m_PgLang = @"SELECT
              l.oid
             ,l.lanname
             ,l.lanowner
             ,l.lanispl
             ,l.lanpltrusted
             ,l.lanplcallfoid
             ,l.laninline
             ,l.lanvalidator
             ,l.lanacl::text
             FROM pg_language l";
    /// <summary>
    /// Returns raw pg_depend rows for objects with OIDs of 16384 or more, the boundary m_PgCast
    /// names as FirstNormalObjectId, limited to extension memberships (deptype 'e') and
    /// dependencies of rewrite rules, which is how views record what they read. Every column is an
    /// OID, a number or a dependency type code.
    /// </summary>
    private const string m_PgDepend = @"SELECT
              d.classid
             ,d.objid
             ,d.objsubid
             ,d.refclassid
             ,d.refobjid
             ,d.refobjsubid
             ,d.deptype
             FROM pg_catalog.pg_depend d
             WHERE d.objid >= 16384
             AND (d.deptype = 'e' OR d.classid = 'pg_catalog.pg_rewrite'::pg_catalog.regclass)";
}
