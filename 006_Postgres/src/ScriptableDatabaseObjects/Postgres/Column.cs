/*
 * Turns one pg_attribute catalog row into a scriptable Column. CreateColumn copies the plain flags
 * first, then runs setter steps in a fixed order, because later steps read what earlier ones
 * wrote. SetDefault fills Default before SetDataType uses that default to spot serial columns,
 * rename their type and clear the default. SetMaxLength and SetPrecisionAndScale then read the
 * final DataType. Type names are turned from internal catalog names into SQL spellings through
 * static lookup tables that every call shares.
 */
using System.Collections.Generic;
using System.Linq;

using Catalogs;
using DatabaseObjects;
using Scripting.ScriptableDatabaseObjects.Interfaces;
using IColumn = Scripting.ScriptableDatabaseObjects.Interfaces.IColumn;

namespace Scripting.ScriptableDatabaseObjects.Postgres
{
    public class Column : DatabaseObjects.Postgres.Column, IColumn
    {
    }

	internal class ColumnFactory
    {
		/// <summary>
		/// Maps the storage code of an attribute to StorageType; a code not listed here makes
		/// SetStorage throw KeyNotFoundException.
		/// </summary>
		private static Dictionary<string, StorageType> m_StorageMap = new Dictionary<string, StorageType>
		{
			{ "p", StorageType.Plain },
			{ "e", StorageType.External },
			{ "m", StorageType.Main },
			{ "x", StorageType.Extended }
		};

		/// <summary>
		/// Internal type names to their SQL spellings. The listed array forms, such as _int4, map
		/// to the base name, and array-ness is kept in IsArray and NumDimensions. Unlisted names
		/// pass through unchanged.
		/// </summary>
		private static Dictionary<string, string> m_DatatypeMap = new Dictionary<string, string>
		{
		    { "bpchar", "character" },
		    { "_bpchar", "character" },
            { "bool", "boolean" },
		    { "int8", "bigint" },
		    { "_int8", "bigint" },
		    { "int2", "smallint" },
		    { "_int2", "smallint" },
		    { "int4", "integer" },
		    { "_int4", "integer" },
		    { "float4", "real" },
		    { "float8", "double precision" },
		    { "varbit", "bit varying" },
		    { "varchar", "character varying" },
            { "timetz", "time with time zone" },
		    { "timestamptz", "timestamp with time zone" }
		};

		/// <summary>
		/// Applied only after m_DatatypeMap, so its keys are SQL spellings; for example, integer
		/// becomes serial.
		/// </summary>
		private static Dictionary<string, string> m_SerialDatatypeMap = new Dictionary<string, string>
		{
		    { "integer", "serial" },
		    { "bigint", "bigserial" },
		    { "smallint", "smallserial" }
		};

		internal static IColumn CreateColumn(PgCatalog catalog, PgClass pgClass, PgAttribute pgAttribute)
		{
			var column = new Column
			{
				Statistics = pgAttribute.AttStatTarget,

				Position = pgAttribute.AttNum,
				Name = pgAttribute.AttName,
				AllowsNull = !pgAttribute.AttNotNull,
				IsScriptable = pgAttribute.AttNum > -1,
				IsArray = pgAttribute.AttNDims > 0,
                NumDimensions = pgAttribute.AttNDims,

			    IsPrimaryKey = catalog.PgConstraints.Any(c => c.Value.ConRelId == pgClass.Oid && c.Value.ConType == "p" && c.Value.ConKey.Contains(pgAttribute.AttNum))
			};
            
            // An identity flag of the default char or a blank means no identity column; 'a' gives
            // GeneratedAlways and any other value gives GeneratedByDefault.
            if (pgAttribute.AttIdentity != default && pgAttribute.AttIdentity != ' ')
            {
                column.IdentityCol = (pgAttribute.AttIdentity == 'a') ? IdentityColType.GeneratedAlways : IdentityColType.GeneratedByDefault;
            }

			column.Comment = pgAttribute.Comment ?? string.Empty;
			SetStorage(column, pgAttribute);
            SetAttributeOptions(column, pgAttribute);
			SetDefault(column, pgAttribute, catalog);
            SetDataType(column, pgAttribute, catalog);
            SetCollation(column, pgAttribute, pgClass, catalog);
            SetMaxLength(column, pgAttribute);
            SetPrecisionAndScale(column, pgAttribute);

			return column;
		}

        /// <summary>
        /// A type modifier of -1 means none. Character types store the length plus 4, so
        /// varchar(20) arrives as 24 and yields 20; bit types store the length as is. HasLength is
        /// set for any modified type, and SetPrecisionAndScale, which runs later, clears it again
        /// for numeric and time types.
        /// </summary>
        private static void SetMaxLength(IColumn column, PgAttribute pgAttribute)
        {
            List<string> CharacterTypes = new List<string>(){"character", "character varying"};
            List<string> BitTypes = new List<string>(){"bit", "bit varying"};
            if (pgAttribute.AttTypMod != -1)
            {
                if (CharacterTypes.Contains(column.DataType))
                {
                    column.MaxLength = pgAttribute.AttTypMod - 4;
                }
                else if (BitTypes.Contains(column.DataType))
                {
                    column.MaxLength = pgAttribute.AttTypMod;
                }
                column.HasLength = true;
            }
        }

        private static void SetPrecisionAndScale(IColumn column, PgAttribute pgAttribute)
        {
            if (column.DataType == "numeric" && pgAttribute.AttTypMod != -1)
            {
                // numeric packs precision and scale into one modifier offset by 4. For
                // numeric(10,2) the modifier is ((10 << 16) | 2) + 4 = 655366, so 655362 >> 16
                // gives 10 and 655362 & 0xffff gives 2.
                column.Precision = ((pgAttribute.AttTypMod - 4) >> 16) & 0xffff;
                column.Scale = (pgAttribute.AttTypMod - 4) & 0xffff;
                column.HasPrecision = true;
                column.HasLength = false;
            }
            else if (column.DataType.StartsWith("time") && pgAttribute.AttTypMod != -1)
            {
                // Types whose SQL name starts with time, such as timestamp and its time zone form,
                // hold fractional-second precision directly in the modifier; for example,
                // timestamp(3) has modifier 3.
                column.Precision = pgAttribute.AttTypMod;
                column.HasPrecision = true;
                column.HasLength = false;
            }
        }

        private static void SetCollation(IColumn column, PgAttribute pgAttribute, PgClass pgClass, PgCatalog catalog)
        {
            column.Collation = string.Empty;
            column.Collatable = false;
            if (pgAttribute.AttCollation != Oid.Zero)
            {
                PgCollation cat = catalog.PgCollations[pgAttribute.AttCollation];

                if (cat.CollName != "default")
                {
                    // The schema prefix appears only when the collation lives in a schema other
                    // than the table's, and the name is double-quoted when it has an uppercase
                    // letter. For example, collation C in pg_catalog on a public table becomes
                    // pg_catalog."C".
                    var showNamespace = cat.CollNamespace != pgClass.RelNamespace;
                    var schemaName = catalog.PgNamespaces[cat.CollNamespace].NspName;
                    var namespacePart = showNamespace ? $"{schemaName}." : "";
                    var catName = cat.CollName.Any(c => char.IsUpper(c)) ? $"\"{cat.CollName}\"" : cat.CollName;
                    var fullCatName = namespacePart + catName;
                    column.Collatable = true;
                    column.Collation = fullCatName;
                }
            }   
        }

        private static void SetDefault(IColumn column, PgAttribute pgAttribute, PgCatalog catalog)
        {
            // CreateColumn has not yet set IsSerial when this runs. First throws if the attribute
            // claims a default but no matching attrdef row exists.
            if (pgAttribute.AttHasDef && !column.IsSerial)
            {
                column.Default = catalog.PgAttrDefs.First(d => d.Value.AdRelId == pgAttribute.AttRelId && d.Value.AdNum == pgAttribute.AttNum).Value.AdSrc;
            }
            else
            {
                column.Default = string.Empty;
            }
        }

        private static void SetDataType(IColumn column, PgAttribute pgAttribute, PgCatalog pgCatalog)
        {
            PgType type = pgCatalog.PgTypes[pgAttribute.AttTypId];
            string dataType = type.TypName;
            column.DataType = m_DatatypeMap.ContainsKey(dataType) ? m_DatatypeMap[dataType] : dataType;
            // A serial column is recognised from its NOT NULL integer type plus a nextval default.
            // It is then reported as serial with no default, because serial implies that sequence
            // default.
            if (ColumnIsSerial(column))
            {
                column.DataType = m_SerialDatatypeMap[column.DataType];
                column.Default = string.Empty;
                column.IsSerial = true;
            }
        }

        private static bool ColumnIsSerial(IColumn column)
        {
            // Example: int8 NOT NULL with default nextval('t_id_seq'::regclass) maps to bigint and
            // matches here, so SetDataType renames it bigserial.
            return (new [] { "bigint", "smallint", "integer" }).Contains(column.DataType) &&
                           !column.AllowsNull && 
                           column.Default.StartsWith("nextval");
        }

        private static void SetStorage(IColumn column, PgAttribute pgAttribute)
        {
            column.Storage = m_StorageMap[pgAttribute.AttStorage];
        }

        private static void SetAttributeOptions(IColumn column, PgAttribute pgAttribute)
        {
            // Each option is name=value. First and Last take the text before the first and after
            // the last '=', so an entry without '=' gets its whole text as both name and value.
            // Null options leave AttributeOptions null.
            column.AttributeOptions = pgAttribute.AttOptions?.Select(o => 
                                                             {
                                                                 var parts = o.Split('=');
                                                                 return new AttributeOption
                                                                 {
                                                                     Name = parts.First(),
                                                                     Value = parts.Last()
                                                                 };
                                                             }).ToList<IAttributeOption>();
        }
    }
}
