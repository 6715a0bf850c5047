// Stand-in for the PostgreSQLParser library (see SqlSchemaLoader.cs): reads the statements of a .sql file into
// the model objects, with the values the 002 makers (TableMaker, ColumnMaker, ViewMaker, FunctionMaker, IndexMaker,
// SequenceFactory, EnumMaker, DomainMaker, CompositeTypeMaker, TriggerMaker, SchemaFactory, ExtensionFactory,
// MaterializedViewMaker) give the same object read from a live database. Unknown statements are skipped.
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace PostgreSQLParser
{
    internal class SqlDdlReader
    {
        private static readonly Dictionary<string, string> m_SerialTypes = new Dictionary<string, string>
        {
            { "serial", "integer" }, { "serial4", "integer" }, { "bigserial", "bigint" }, { "serial8", "bigint" },
            { "smallserial", "smallint" }, { "serial2", "smallint" }
        };

        private static readonly HashSet<string> m_ExtendedTypes = new HashSet<string>
        {
            "bytea", "text", "json", "xml", "path", "polygon", "character", "character varying", "bit", "bit varying",
            "refcursor", "tsvector", "jsonb", "jsonpath", "txid_snapshot", "pg_snapshot"
        };

        private static readonly HashSet<string> m_MainTypes = new HashSet<string> { "numeric", "inet", "cidr" };

        private readonly SqlSchema m_Schema = new SqlSchema();
        private SqlStatement m_Statement;
        private List<SqlToken> m_Tokens;
        private int m_Pos;

        public SqlSchema Read(string sql)
        {
            foreach (var statement in SqlTokenizer.Split(sql))
            {
                m_Statement = statement;
                m_Tokens = statement.Tokens;
                m_Pos = 0;
                ReadStatement();
            }
            Finish();
            return m_Schema;
        }

        // ---- statements -------------------------------------------------------------------------------

        private void ReadStatement()
        {
            if (Accept("create"))
            {
                Accept("or", "replace");
                if (Accept("schema")) CreateSchema();
                else if (Accept("extension")) CreateExtension();
                else if (Accept("type")) CreateType();
                else if (Accept("domain")) CreateDomain();
                else if (Accept("function")) CreateFunction(false);
                else if (Accept("procedure")) CreateFunction(true);
                else if (Accept("view")) CreateView();
                else if (Accept("materialized", "view")) CreateMaterializedView();
                else if (Accept("sequence")) CreateSequence();
                else if (Accept("trigger")) CreateTrigger();
                else if (Accept("unique", "index")) CreateIndex(true);
                else if (Accept("index")) CreateIndex(false);
                else if (Accept("unlogged", "table")) CreateTable(false);
                else if (Accept("table")) CreateTable(true);
            }
            else if (Accept("alter"))
            {
                if (Accept("table")) AlterTable();
                else if (Accept("schema")) AlterOwner(FindSchema(Name()));
                else if (Accept("type") || Accept("domain")) AlterType();
                else if (Accept("function") || Accept("procedure")) AlterOwner(FindFunction());
                else if (Accept("sequence") || Accept("view") || Accept("materialized", "view")) AlterOwner(FindRelation(QualifiedName()));
            }
            else if (Accept("comment", "on"))
            {
                CommentOn();
            }
        }

        private void CreateSchema()
        {
            Accept("if", "not", "exists");
            var schema = new DatabaseObjects.Postgres.Schema { Name = Name(), Comment = string.Empty, Privileges = FactoryUtils.CreatePrivileges(null) };
            if (Accept("authorization")) schema.Owner = Name();
            m_Schema.Schemas.Add(schema);
        }

        private void CreateExtension()
        {
            Accept("if", "not", "exists");
            // The version pg_dump leaves out is the one installed: it can't be known from the file.
            var extension = new Extension { Name = Name(), SchemaName = "public", Version = string.Empty };
            while (Peek() != null)
            {
                if (Accept("schema")) extension.SchemaName = Name();
                else if (Accept("version")) extension.Version = Peek().Value.Trim('\'', '"');
                else m_Pos++;
                if (Peek() != null && !Peek().IsName) m_Pos++;
            }
            m_Schema.Extensions.Add(extension);
        }

        private void CreateType()
        {
            var (schemaName, name) = QualifiedName();
            if (!Accept("as")) return;
            if (Accept("enum"))
            {
                var labels = new List<IEnumLabel>();
                foreach (var token in m_Tokens.Skip(m_Pos).Where(t => t.Kind == SqlTokenKind.String))
                {
                    labels.Add(new DatabaseObjectName(token.Value));
                }
                m_Schema.Enums.Add(new DbEnum { Name = name, SchemaName = schemaName, Labels = labels, Comment = null });
            }
            else if (Peek() != null && Peek().IsSymbol("("))
            {
                int close = MatchingParen(m_Pos);
                var columns = new List<IColumn>();
                foreach (var (from, to) in SplitList(m_Pos + 1, close - 1))
                {
                    m_Pos = from;
                    var column = NewColumn(Name(), ReadType(to, schemaName));
                    column.AllowsNull = true;
                    if (Accept("collate")) column.Collation = CollationName(QualifiedName());
                    column.Collatable = column.Collation != string.Empty;
                    column.Position = columns.Count + 1;
                    columns.Add(column);
                }
                m_Schema.CompositeTypes.Add(new CompositeType
                {
                    Name = name, SchemaName = schemaName, Columns = columns, Comment = string.Empty, Privileges = FactoryUtils.CreatePrivileges(null)
                });
            }
        }

        private void CreateDomain()
        {
            var (schemaName, name) = QualifiedName();
            Accept("as");
            var type = ReadType(m_Tokens.Count - 1, schemaName, "collate", "default", "constraint", "not", "null", "check");
            string collation = string.Empty, defaultValue = string.Empty, constraintName = null;
            bool allowsNull = true;
            var checks = new List<ICheckConstraint>();
            while (Peek() != null)
            {
                if (Accept("collate")) collation = CollationName(QualifiedName());
                else if (Accept("default")) defaultValue = ExpressionText(m_Tokens.Count - 1, "constraint", "not", "null", "check");
                else if (Accept("constraint")) { constraintName = Name(); continue; }
                else if (Accept("not", "null")) allowsNull = false;
                else if (Accept("null")) allowsNull = true;
                else if (Accept("check")) checks.Add(DomainCheck(constraintName ?? name + "_check"));
                else m_Pos++;
                constraintName = null;
            }
            var domain = DomainFactory.CreateFromDump(name, schemaName, type.DataType, type.Schema, allowsNull, defaultValue, collation, checks,
                DomainLength(type), type.DataType == "numeric" && type.Modifiers.Count > 0 ? type.Modifiers[0] : -1,
                type.DataType == "numeric" && type.Modifiers.Count > 0 ? (type.Modifiers.Count > 1 ? type.Modifiers[1] : 0) : -1);
            domain.NumDimensions = type.Dimensions;
            domain.Comment = string.Empty;
            m_Schema.Domains.Add(domain);
        }

        private static int DomainLength(TypeName type)
        {
            if (type.Modifiers.Count == 0) return -1;
            return type.DataType is "character" or "character varying" or "bit" or "bit varying" ? type.Modifiers[0] : -1;
        }

        // DomainMaker keeps pg_get_constraintdef(oid, true) as it is: "CHECK (VALUE > 0)".
        private ICheckConstraint DomainCheck(string name)
        {
            var check = ReadCheck(name);
            check.Expression = "CHECK " + check.Expression;
            return check;
        }

        private CheckConstraint ReadCheck(string name)
        {
            int close = MatchingParen(m_Pos);
            var check = new CheckConstraint
            {
                Name = name,
                Expression = "(" + PrettyExpression(StripOuterParens(m_Statement.Text(m_Pos + 1, close - 1).Trim())) + ")",
                CanBeInherited = true,
                Validated = true
            };
            m_Pos = close + 1;
            while (Peek() != null && !Peek().IsSymbol(","))
            {
                if (Accept("no", "inherit")) check.CanBeInherited = false;
                else if (Accept("not", "valid")) check.Validated = false;
                else break;
            }
            return check;
        }

        private void CreateFunction(bool procedure)
        {
            var (schemaName, baseName) = QualifiedName();
            int close = MatchingParen(m_Pos);
            var arguments = ReadArguments(m_Pos + 1, close - 1, schemaName);
            m_Pos = close + 1;
            var function = new Function
            {
                BaseName = baseName, SchemaName = schemaName, Procedure = procedure, Arguments = arguments,
                ReturnType = procedure ? null : string.Empty, ReturnTypeSchema = procedure ? null : string.Empty,
                FunctionVolatility = Volatility.Volatile, ParallelMode = ParallelOption.UNSAFE, Cost = -1, Rows = -1,
                ConfigurationParameters = new List<string>(), Comment = string.Empty, ObjectFileName = string.Empty,
                LinkSymbol = string.Empty, Definition = string.Empty, Privileges = FactoryUtils.CreatePrivileges(null)
            };
            string definition = null, link = null;
            while (Peek() != null)
            {
                if (Accept("returns"))
                {
                    if (Accept("table"))
                    {
                        int end = MatchingParen(m_Pos);
                        foreach (var column in ReadArguments(m_Pos + 1, end - 1, schemaName))
                        {
                            column.ArgumentMode = ArgMode.TABLE;
                            arguments.Add(column);
                        }
                        m_Pos = end + 1;
                        function.ReturnsSet = true;
                        function.ReturnType = "record";
                        function.ReturnTypeSchema = "pg_catalog";
                        continue;
                    }
                    function.ReturnsSet = Accept("setof");
                    var type = ReadType(m_Tokens.Count - 1, schemaName, "language", "immutable", "stable", "volatile", "strict", "security",
                        "leakproof", "not", "parallel", "cost", "rows", "set", "as", "window", "called", "return", "begin", "support", "transform", "external");
                    function.ReturnType = type.DataType;
                    function.ReturnTypeSchema = type.Schema;
                }
                else if (Accept("language")) function.Language = Name().ToLowerInvariant();
                else if (Accept("immutable")) function.FunctionVolatility = Volatility.Immutable;
                else if (Accept("stable")) function.FunctionVolatility = Volatility.Stable;
                else if (Accept("volatile")) function.FunctionVolatility = Volatility.Volatile;
                else if (Accept("strict") || Accept("returns", "null", "on", "null", "input")) function.Strict = true;
                else if (Accept("security", "definer")) function.SecurityDefiner = true;
                else if (Accept("not", "leakproof")) function.LeakProof = false;
                else if (Accept("leakproof")) function.LeakProof = true;
                else if (Accept("window")) function.Window = true;
                else if (Accept("parallel"))
                {
                    var mode = Name();
                    function.ParallelMode = mode == "safe" ? ParallelOption.SAFE : mode == "restricted" ? ParallelOption.RESTRICTED : ParallelOption.UNSAFE;
                }
                else if (Accept("cost")) function.Cost = float.Parse(Next().Value, System.Globalization.CultureInfo.InvariantCulture);
                else if (Accept("rows")) function.Rows = float.Parse(Next().Value, System.Globalization.CultureInfo.InvariantCulture);
                else if (Accept("set"))
                {
                    string parameter = Name();
                    if (!(Accept("to") || Accept("=")))
                    {
                        continue;
                    }
                    var values = new List<string>();
                    do { values.Add(Next().Value); } while (Accept(","));
                    function.ConfigurationParameters.Add(parameter + "=" + string.Join(", ", values));
                }
                else if (Accept("as"))
                {
                    definition = Next().Value;
                    if (Accept(",")) link = Next().Value;
                }
                else if (Accept("begin") || Accept("return"))
                {
                    // SQL-standard body: the catalog keeps no source text for it.
                    definition = string.Empty;
                    break;
                }
                else m_Pos++;
            }
            if (function.Language == "c")
            {
                function.ObjectFileName = definition ?? string.Empty;
                function.LinkSymbol = link ?? string.Empty;
                definition = link;
            }
            function.Definition = CheckExpressionNormalizer.NormalizeFunctionBody(definition ?? string.Empty);
            if (function.Cost < 0) function.Cost = function.Language is "c" or "internal" ? 1 : 100;
            if (function.Rows < 0) function.Rows = function.ReturnsSet ? 1000 : 0;
            if (procedure)
            {
                function.ReturnType = arguments.Any(a => a.ArgumentMode is ArgMode.OUT or ArgMode.INOUT) ? "record" : "void";
                function.ReturnTypeSchema = "pg_catalog";
            }
            function.Name = FunctionName(baseName, arguments);
            m_Schema.Functions.Add(function);
        }

        // FunctionMaker.GetFunctionName
        private static string FunctionName(string baseName, List<IFunctionArgument> arguments)
        {
            var args = arguments.Where(a => a.ArgumentMode != ArgMode.TABLE).Select(a => ((a.ArgumentMode == ArgMode.IN ? string.Empty : a.ArgumentMode.ToString()) + " " + (a.Name ?? string.Empty) + " " + a.ArgumentType).Trim());
            return baseName + "(" + string.Join(", ", args) + ")";
        }

        private List<IFunctionArgument> ReadArguments(int from, int to, string defaultSchema)
        {
            var arguments = new List<IFunctionArgument>();
            foreach (var (start, end) in SplitList(from, to))
            {
                m_Pos = start;
                var argument = new FunctionArgument { ArgumentMode = ArgMode.IN, Name = string.Empty };
                if (Accept("in")) argument.ArgumentMode = Accept("out") ? ArgMode.INOUT : ArgMode.IN;
                else if (Accept("out")) argument.ArgumentMode = ArgMode.OUT;
                else if (Accept("inout")) argument.ArgumentMode = ArgMode.INOUT;
                else if (Accept("variadic")) argument.ArgumentMode = ArgMode.VARIADIC;
                var first = Peek();
                var second = Peek(1);
                bool named = first != null && first.IsName && second != null && m_Pos + 1 <= end
                    && (second.IsName || second.Kind == SqlTokenKind.QuotedIdentifier)
                    && !second.IsWord("default") && !IsTypeStart(first.Value, second.Value);
                if (named) argument.Name = Name();
                var type = ReadType(end, defaultSchema, "default");
                argument.ArgumentType = type.DataType;
                argument.SchemaName = type.Schema;
                argument.IsArray = type.Dimensions > 0;
                if (Accept("default") || Accept("="))
                {
                    argument.Default = m_Statement.Text(m_Pos, end).Trim();
                }
                arguments.Add(argument);
            }
            return arguments;
        }

        private static bool IsTypeStart(string first, string second) =>
            (first, second) is ("character", "varying") or ("double", "precision") or ("bit", "varying") or ("national", "character")
            || (first is "timestamp" or "time" && second is "with" or "without");

        private void CreateTable(bool logged)
        {
            Accept("if", "not", "exists");
            var (schemaName, name) = QualifiedName();
            var table = new Table
            {
                Name = name, SchemaName = schemaName, Logged = logged, Comment = string.Empty, Privileges = FactoryUtils.CreatePrivileges(null),
                ReplicaIdentity = ReplicaIdentityType.Default, StorageParameters = new List<IStorageParameter>(), OfType = string.Empty,
                Tablespace = "pg_default", ClusteredOnIndex = string.Empty, ParentTables = new List<IParentTableName>(),
                Columns = new List<IColumn>(), CheckConstraints = new List<ICheckConstraint>(), UniqueConstraints = new List<IUniqueConstraint>(),
                ForeignKeyConstraints = new List<IForeignKeyConstraint>(), Partitions = new List<IPartition>(),
                PartitionedTableOptions = new PartitionedTableOptions { ColumnNames = new List<IColumnName>() }
            };
            m_Schema.Tables.Add(table);
            if (Peek() == null || !Peek().IsSymbol("(")) return;
            int close = MatchingParen(m_Pos);
            foreach (var (from, to) in SplitList(m_Pos + 1, close - 1))
            {
                m_Pos = from;
                if (Peek().IsWord("constraint") || Peek().IsWord("primary") || Peek().IsWord("unique") || Peek().IsWord("check")
                    || Peek().IsWord("foreign") || Peek().IsWord("exclude") || Peek().IsWord("like"))
                {
                    AddConstraint(table, to, null);
                }
                else
                {
                    ReadColumn(table, to);
                }
            }
            m_Pos = close + 1;
            while (Peek() != null)
            {
                if (Accept("inherits"))
                {
                    int end = MatchingParen(m_Pos);
                    m_Pos++;
                    while (m_Pos < end)
                    {
                        var (parentSchema, parentName) = QualifiedName();
                        table.ParentTables.Add(new DatabaseObjectName { SchemaName = parentSchema, Name = parentName });
                        Accept(",");
                    }
                    m_Pos = end + 1;
                }
                else if (Accept("with") && Peek() != null && Peek().IsSymbol("("))
                {
                    table.StorageParameters = ReadStorageParameters();
                }
                else m_Pos++;
            }
        }

        private List<IStorageParameter> ReadStorageParameters()
        {
            int end = MatchingParen(m_Pos);
            var parameters = SplitList(m_Pos + 1, end - 1).Select(p => m_Statement.Text(p.Item1, p.Item2).Replace(" ", string.Empty).Split('='))
                .Select(kv => new StorageParameter { Name = kv.First(), Value = kv.Last().Trim('\'') }).ToList<IStorageParameter>();
            m_Pos = end + 1;
            return parameters;
        }

        private void ReadColumn(Table table, int to)
        {
            string name = Name();
            var type = ReadType(to, table.SchemaName, "collate", "default", "constraint", "not", "null", "check", "primary", "unique",
                "references", "generated");
            var column = NewColumn(name, type);
            table.Columns.Add(column);
            if (m_SerialTypes.ContainsKey(type.DataType))
            {
                column.AllowsNull = false;
                column.IsSerial = true;
                AddSequence(table.SchemaName, table.Name + "_" + name + "_seq", m_SerialTypes[type.DataType], new SequenceOptions());
            }
            string constraintName = null;
            while (m_Pos <= to)
            {
                if (Accept("constraint")) { constraintName = Name(); continue; }
                if (Accept("not", "null")) column.AllowsNull = false;
                else if (Accept("null")) column.AllowsNull = true;
                else if (Accept("collate")) { column.Collation = CollationName(QualifiedName()); column.Collatable = column.Collation != string.Empty; }
                else if (Accept("default")) column.Default = StripOuterParens(ExpressionText(to, "constraint", "not", "null", "check", "primary",
                    "unique", "references", "generated", "collate"));
                else if (Accept("generated"))
                {
                    if (Accept("always"))
                    {
                        if (Accept("as", "identity")) Identity(table, column, IdentityColType.GeneratedAlways, to);
                        else if (Accept("as"))
                        {
                            int end = MatchingParen(m_Pos);
                            column.Default = StripOuterParens(m_Statement.Text(m_Pos, end));
                            column.IsGenerated = true;
                            m_Pos = end + 1;
                            Accept("stored");
                        }
                    }
                    else if (Accept("by", "default", "as", "identity")) Identity(table, column, IdentityColType.GeneratedByDefault, to);
                }
                else if (Peek().IsWord("primary") || Peek().IsWord("unique") || Peek().IsWord("check") || Peek().IsWord("references"))
                {
                    AddConstraint(table, to, column.Name, constraintName);
                }
                else m_Pos++;
                constraintName = null;
            }
        }

        private void Identity(Table table, IColumn column, IdentityColType identity, int to)
        {
            column.IdentityCol = identity;
            column.AllowsNull = false;
            var options = new SequenceOptions();
            if (m_Pos <= to && Peek().IsSymbol("("))
            {
                int end = MatchingParen(m_Pos);
                m_Pos++;
                options = ReadSequenceOptions(end - 1, table.SchemaName);
                m_Pos = end + 1;
            }
            var sequence = AddSequence(options.SchemaName ?? table.SchemaName, options.Name ?? table.Name + "_" + column.Name + "_seq",
                options.DataType ?? column.DataType, options);
            sequence.Owner = table.Owner;
        }

        private IColumn NewColumn(string name, TypeName type)
        {
            var column = new Column
            {
                Name = name, DataType = type.DataType, DataTypeSchema = type.Schema, AllowsNull = true, Default = string.Empty,
                Comment = string.Empty, Collation = string.Empty, Statistics = -1, NumDimensions = type.Dimensions, IsArray = type.Dimensions > 0,
                IsScriptable = true, Privileges = FactoryUtils.CreatePrivileges(null), StorageIsDefaultForType = true, Storage = StorageOf(type)
            };
            // ColumnMaker.SetMaxLength / SetPrecisionAndScale from atttypmod
            if (type.Modifiers.Count > 0)
            {
                column.HasLength = true;
                if (type.DataType is "character" or "character varying" or "bit" or "bit varying") column.MaxLength = type.Modifiers[0];
                if (type.DataType == "numeric")
                {
                    column.Precision = type.Modifiers[0];
                    column.Scale = type.Modifiers.Count > 1 ? type.Modifiers[1] : 0;
                    column.HasPrecision = true;
                    column.HasLength = false;
                }
                else if (type.DataType.StartsWith("time"))
                {
                    column.Precision = type.Modifiers[0];
                    column.HasPrecision = true;
                    column.HasLength = false;
                }
            }
            else if (type.DataType == "character")
            {
                // bpchar without a length is character(1)
                column.HasLength = true;
                column.MaxLength = 1;
            }
            return column;
        }

        private StorageType StorageOf(TypeName type)
        {
            if (type.Dimensions > 0) return StorageType.Extended;
            var domain = m_Schema.Domains.FirstOrDefault(d => d.Name == type.DataType && d.SchemaName == type.Schema);
            if (domain != null) return StorageOf(new TypeName { DataType = domain.DataType, Schema = domain.DataTypeSchema });
            if (m_Schema.CompositeTypes.Any(c => c.Name == type.DataType && c.SchemaName == type.Schema)) return StorageType.Extended;
            if (m_ExtendedTypes.Contains(type.DataType)) return StorageType.Extended;
            if (m_MainTypes.Contains(type.DataType)) return StorageType.Main;
            if (type.Schema == "pg_catalog" || m_Schema.Enums.Any(e => e.Name == type.DataType && e.SchemaName == type.Schema)) return StorageType.Plain;
            return StorageType.Extended;
        }

        // A table constraint, a column constraint (column != null) or ALTER TABLE ... ADD CONSTRAINT.
        private void AddConstraint(Table table, int to, string column, string constraintName = null)
        {
            if (Accept("constraint")) constraintName = Name();
            if (Accept("primary", "key"))
            {
                var columns = column != null ? new List<IColumnName> { new ColumnName { Name = column } } : ColumnList();
                var primaryKey = new PrimaryKeyConstraint
                {
                    Name = constraintName ?? table.Name + "_pkey", Columns = columns, StorageParameters = new List<IStorageParameter>()
                };
                primaryKey.ConstraintName = primaryKey.Name;
                while (m_Pos <= to)
                {
                    if (Accept("with") && Peek().IsSymbol("(")) primaryKey.StorageParameters = ReadStorageParameters();
                    else if (Accept("deferrable")) primaryKey.Deferrable = true;
                    else if (Accept("initially", "deferred")) primaryKey.InitiallyDeferred = true;
                    else if (IsColumnConstraintStart(column)) break;
                    else m_Pos++;
                }
                table.PrimaryKeyConstraint = primaryKey;
            }
            else if (Accept("unique"))
            {
                Accept("nulls", "not", "distinct");
                var columns = column != null ? new List<IColumnName> { new ColumnName { Name = column } } : ColumnList();
                var unique = new UniqueConstraint
                {
                    Name = constraintName ?? table.Name + "_" + string.Join("_", columns.Select(c => c.Name)) + "_key", Columns = columns,
                    IndexTablespace = "pg_default"
                };
                while (m_Pos <= to)
                {
                    if (Accept("using", "index", "tablespace")) unique.IndexTablespace = Name();
                    else if (Accept("deferrable")) unique.Deferrable = true;
                    else if (Accept("initially", "deferred")) unique.InitiallyDeferred = true;
                    else if (IsColumnConstraintStart(column)) break;
                    else m_Pos++;
                }
                table.UniqueConstraints.Add(unique);
            }
            else if (Accept("check"))
            {
                table.CheckConstraints.Add(ReadCheck(constraintName ?? table.Name + "_" + (column ?? string.Empty) + (column == null ? "check" : "_check")));
            }
            else if (Accept("foreign", "key") || Peek().IsWord("references"))
            {
                var columns = column != null ? new List<IColumnName> { new ColumnName { Name = column } } : ColumnList();
                Accept("references");
                var (referencedSchema, referencedTable) = QualifiedName();
                var foreignKey = new ForeignKeyConstraint
                {
                    Name = constraintName ?? table.Name + "_" + string.Join("_", columns.Select(c => c.Name)) + "_fkey",
                    Columns = columns, ReferencedTable = referencedTable, ReferencedTableSchema = referencedSchema,
                    ReferencedColumns = m_Pos <= to && Peek().IsSymbol("(") ? ColumnList() : null, MatchType = DatabaseObjects.MatchType.Simple,
                    OnDelete = ReferencedColumnChangeActionType.NoAction, OnUpdate = ReferencedColumnChangeActionType.NoAction
                };
                while (m_Pos <= to)
                {
                    if (Accept("match", "full")) foreignKey.MatchType = DatabaseObjects.MatchType.Full;
                    else if (Accept("match", "partial")) foreignKey.MatchType = DatabaseObjects.MatchType.Partial;
                    else if (Accept("on", "delete")) foreignKey.OnDelete = ReadAction();
                    else if (Accept("on", "update")) foreignKey.OnUpdate = ReadAction();
                    else if (Accept("deferrable")) foreignKey.Deferrable = true;
                    else if (Accept("initially", "deferred")) foreignKey.InitiallyDeferred = true;
                    else if (IsColumnConstraintStart(column)) break;
                    else m_Pos++;
                }
                table.ForeignKeyConstraints.Add(foreignKey);
            }
            else
            {
                m_Pos = to + 1;
            }
        }

        private bool IsColumnConstraintStart(string column) =>
            column != null && (Peek().IsWord("not") && !(Peek(1)?.IsWord("deferrable") ?? false) || Peek().IsWord("null") || Peek().IsWord("default")
                || Peek().IsWord("constraint") || Peek().IsWord("primary") || Peek().IsWord("unique") || Peek().IsWord("check")
                || Peek().IsWord("references") || Peek().IsWord("collate") || Peek().IsWord("generated"));

        private ReferencedColumnChangeActionType ReadAction()
        {
            if (Accept("cascade")) return ReferencedColumnChangeActionType.Cascade;
            if (Accept("restrict")) return ReferencedColumnChangeActionType.Restrict;
            if (Accept("set", "null")) return ReferencedColumnChangeActionType.SetNull;
            if (Accept("set", "default")) return ReferencedColumnChangeActionType.SetDefault;
            Accept("no", "action");
            return ReferencedColumnChangeActionType.NoAction;
        }

        private List<IColumnName> ColumnList()
        {
            int end = MatchingParen(m_Pos);
            var names = new List<IColumnName>();
            for (int i = m_Pos + 1; i < end; i++)
            {
                if (m_Tokens[i].IsName) names.Add(new ColumnName { Name = m_Tokens[i].Value });
            }
            m_Pos = end + 1;
            return names;
        }

        private void AlterTable()
        {
            Accept("if", "exists");
            Accept("only");
            var key = QualifiedName();
            var relation = FindRelation(key);
            var table = relation as Table;
            foreach (var (from, to) in SplitList(m_Pos, m_Tokens.Count - 1))
            {
                m_Pos = from;
                if (Accept("owner", "to"))
                {
                    SetOwner(relation, Name());
                }
                else if (table == null)
                {
                    continue;
                }
                else if (Accept("add"))
                {
                    if (Peek().IsWord("constraint") || Peek().IsWord("primary") || Peek().IsWord("unique") || Peek().IsWord("check") || Peek().IsWord("foreign"))
                    {
                        AddConstraint(table, to, null);
                    }
                    else
                    {
                        Accept("column");
                        Accept("if", "not", "exists");
                        ReadColumn(table, to);
                    }
                }
                else if (Accept("alter"))
                {
                    Accept("column");
                    var column = table.Columns.FirstOrDefault(c => c.Name == Peek().Value);
                    m_Pos++;
                    if (column == null) continue;
                    if (Accept("set", "default")) column.Default = StripOuterParens(m_Statement.Text(m_Pos, to));
                    else if (Accept("set", "not", "null")) column.AllowsNull = false;
                    else if (Accept("drop", "not", "null")) column.AllowsNull = true;
                    else if (Accept("set", "statistics")) column.Statistics = int.Parse(Next().Value);
                    else if (Accept("add", "generated"))
                    {
                        var identity = Accept("always") ? IdentityColType.GeneratedAlways : IdentityColType.GeneratedByDefault;
                        Accept("by", "default");
                        Accept("as", "identity");
                        Identity(table, column, identity, to);
                    }
                }
                else if (Accept("enable", "row", "level", "security")) table.RowLevelSecurityEnabled = true;
                else if (Accept("force", "row", "level", "security")) table.RowLevelSecurityForced = true;
                else if (Accept("cluster", "on")) table.ClusteredOnIndex = Name();
                else if (Accept("disable", "trigger"))
                {
                    string triggerName = Name();
                    foreach (var trigger in m_Schema.Triggers.Where(t => t.Name == triggerName && t.RelationName == table.Name && t.SchemaName == table.SchemaName))
                    {
                        trigger.Enabled = false;
                    }
                }
            }
        }

        private void AlterType()
        {
            var key = QualifiedName();
            object type = (object)m_Schema.Enums.FirstOrDefault(e => (e.SchemaName, e.Name) == key)
                ?? (object)m_Schema.Domains.FirstOrDefault(d => (d.SchemaName, d.Name) == key)
                ?? m_Schema.CompositeTypes.FirstOrDefault(c => (c.SchemaName, c.Name) == key);
            if (Accept("owner", "to")) SetOwner(type, Name());
            else if (type is IDomain domain && Accept("add", "constraint"))
            {
                string name = Name();
                if (Accept("check")) domain.CheckConstraints.Add(DomainCheck(name));
            }
        }

        private void AlterOwner(object target)
        {
            while (Peek() != null && !Peek().IsWord("owner")) m_Pos++;
            if (Accept("owner", "to")) SetOwner(target, Name());
        }

        private static void SetOwner(object target, string owner)
        {
            switch (target)
            {
                case Relation relation: relation.Owner = owner; break;
                case Sequence sequence: sequence.Owner = owner; break;
                case Function function: function.Owner = owner; break;
                case DbEnum dbEnum: dbEnum.Owner = owner; break;
                case IDomain domain: domain.Owner = owner; break;
                case DatabaseObjects.Postgres.Schema schema: schema.Owner = owner; break;
            }
        }

        private void CreateView()
        {
            var (schemaName, name) = QualifiedName();
            var view = new View
            {
                Name = name, SchemaName = schemaName, Comment = string.Empty, Privileges = FactoryUtils.CreatePrivileges(null),
                ReferencedObjects = new List<ViewReferencedObject>()
            };
            List<string> columnNames = null;
            if (Peek().IsSymbol("(")) columnNames = ColumnList().Select(c => c.Name).ToList();
            if (Accept("with") && Peek().IsSymbol("("))
            {
                foreach (var option in ReadStorageParameters())
                {
                    if (option.Name == "security_barrier") view.SecurityBarrier = option.Value == option.Name || ViewFactory.IsTrue(option.Value);
                    if (option.Name == "check_option") view.CheckOptionType = option.Value == "cascaded" ? ViewCheckOption.Cascaded : ViewCheckOption.Local;
                }
            }
            Accept("as");
            int last = m_Tokens.Count - 1;
            if (last >= 3 && m_Tokens[last].IsWord("option") && m_Tokens[last - 1].IsWord("check"))
            {
                view.CheckOptionType = m_Tokens[last - 2].IsWord("local") ? ViewCheckOption.Local : ViewCheckOption.Cascaded;
                last -= m_Tokens[last - 2].IsWord("with") ? 3 : 4;
            }
            view.RawQuery = QueryText(last);
            view.Query = CheckExpressionNormalizer.NormalizeViewQuery(view.RawQuery);
            view.Columns = (columnNames ?? SelectListNames(m_Pos, last))
                .Select(c => (IColumn)new Column { Name = c, Comment = string.Empty, Default = string.Empty }).ToList();
            m_Schema.Views.Add(view);
        }

        // The query as pg_get_viewdef gives it: pg_dump writes "AS\n" then the definition.
        private string QueryText(int last)
        {
            int start = m_Tokens[m_Pos - 1].End;
            string text = m_Statement.Source.Substring(start, m_Tokens[last].End - start);
            if (text.StartsWith("\r\n")) return text.Substring(2);
            return text.StartsWith("\n") ? text.Substring(1) : text;
        }

        // Output names of the first SELECT: ruleutils writes "expr AS name" unless the item is a column of that name.
        private List<string> SelectListNames(int from, int to)
        {
            var names = new List<string>();
            while (from <= to && !m_Tokens[from].IsWord("select")) from++;
            from++;
            if (from <= to && m_Tokens[from].IsWord("distinct"))
            {
                from++;
                if (from <= to && m_Tokens[from].IsWord("on")) from = MatchingParen(from + 1) + 1;
            }
            int end = from;
            int depth = 0;
            while (end <= to && !(depth == 0 && (m_Tokens[end].IsWord("from") || m_Tokens[end].IsWord("where") || m_Tokens[end].IsWord("union")
                || m_Tokens[end].IsWord("group") || m_Tokens[end].IsWord("order") || m_Tokens[end].IsWord("limit"))))
            {
                if (m_Tokens[end].IsSymbol("(")) depth++;
                if (m_Tokens[end].IsSymbol(")")) depth--;
                end++;
            }
            foreach (var (start, stop) in SplitList(from, end - 1))
            {
                names.Add(m_Tokens[stop].Value);
            }
            return names;
        }

        private void CreateMaterializedView()
        {
            Accept("if", "not", "exists");
            var (schemaName, name) = QualifiedName();
            var view = new MaterializedView { Name = name, SchemaName = schemaName, ReferencedObjects = new List<ViewReferencedObject>(), Tablespace = "pg_default" };
            while (Peek() != null && !Peek().IsWord("as"))
            {
                if (Accept("tablespace")) view.Tablespace = Name();
                else if (Peek().IsSymbol("(")) m_Pos = MatchingParen(m_Pos) + 1;
                else m_Pos++;
            }
            Accept("as");
            int last = m_Tokens.Count - 1;
            // pg_dump writes WITH NO DATA for every materialized view and fills it in its data section (REFRESH).
            view.WithData = true;
            if (last >= 2 && m_Tokens[last].IsWord("data") && m_Tokens[last - 1].IsWord("no") && m_Tokens[last - 2].IsWord("with"))
            {
                last -= 3;
            }
            else if (last >= 1 && m_Tokens[last].IsWord("data") && m_Tokens[last - 1].IsWord("with"))
            {
                last -= 2;
            }
            view.RawQuery = QueryText(last);
            view.Query = CheckExpressionNormalizer.NormalizeViewQuery(view.RawQuery);
            m_Schema.MaterializedViews.Add(view);
        }

        private class SequenceOptions
        {
            public string SchemaName, Name, DataType;
            public long? Increment, MinValue, MaxValue, Start, Cache;
            public bool Cycle;
        }

        private void CreateSequence()
        {
            Accept("if", "not", "exists");
            var (schemaName, name) = QualifiedName();
            var options = ReadSequenceOptions(m_Tokens.Count - 1, schemaName);
            AddSequence(schemaName, name, options.DataType ?? "bigint", options);
        }

        private SequenceOptions ReadSequenceOptions(int to, string defaultSchema)
        {
            var options = new SequenceOptions();
            while (m_Pos <= to)
            {
                if (Accept("sequence", "name")) (options.SchemaName, options.Name) = QualifiedName();
                else if (Accept("as")) options.DataType = ReadType(to, defaultSchema, "increment", "minvalue", "maxvalue", "no", "start", "cache", "cycle", "owned").DataType;
                else if (Accept("no", "minvalue") || Accept("no", "maxvalue")) continue;
                else if (Accept("increment")) { Accept("by"); options.Increment = Number(); }
                else if (Accept("minvalue")) options.MinValue = Number();
                else if (Accept("maxvalue")) options.MaxValue = Number();
                else if (Accept("start")) { Accept("with"); options.Start = Number(); }
                else if (Accept("cache")) options.Cache = Number();
                else if (Accept("no", "cycle")) options.Cycle = false;
                else if (Accept("cycle")) options.Cycle = true;
                else m_Pos++;
            }
            return options;
        }

        private long Number()
        {
            bool negative = Accept("-");
            long value = long.Parse(Next().Value);
            return negative ? -value : value;
        }

        private Sequence AddSequence(string schemaName, string name, string dataType, SequenceOptions options)
        {
            long typeMax = dataType == "integer" ? int.MaxValue : dataType == "smallint" ? short.MaxValue : long.MaxValue;
            long typeMin = dataType == "integer" ? int.MinValue : dataType == "smallint" ? short.MinValue : long.MinValue;
            long increment = options.Increment ?? 1;
            var sequence = new Sequence
            {
                Name = name, SchemaName = schemaName, DataType = dataType, Increment = increment,
                MinValue = options.MinValue ?? (increment > 0 ? 1 : typeMin), MaxValue = options.MaxValue ?? (increment > 0 ? typeMax : -1),
                Cache = options.Cache ?? 1, Cycle = options.Cycle, Privileges = FactoryUtils.CreatePrivileges(null), OwnedByColumn = null
            };
            sequence.Start = options.Start ?? (increment > 0 ? sequence.MinValue : sequence.MaxValue);
            m_Schema.Sequences.RemoveAll(s => s.Name == name && s.SchemaName == schemaName);
            m_Schema.Sequences.Add(sequence);
            return sequence;
        }

        private void CreateIndex(bool unique)
        {
            Accept("concurrently");
            Accept("if", "not", "exists");
            string name = Name();
            Accept("on");
            Accept("only");
            var (schemaName, tableName) = QualifiedName();
            string method = "btree";
            if (Accept("using")) method = Name();
            int close = MatchingParen(m_Pos);
            var columns = SplitList(m_Pos + 1, close - 1).Select(e => IndexColumn(e.Item1, e.Item2)).ToList<IColumnName>();
            m_Pos = close + 1;
            List<IColumnName> included = new List<IColumnName>();
            string tablespace = "pg_default", predicate = null;
            while (Peek() != null)
            {
                if (Accept("include")) included = ColumnList();
                else if (Accept("tablespace")) tablespace = Name();
                else if (Accept("where")) { predicate = CheckExpressionNormalizer.NormalizeLiveExpression(m_Statement.Text(m_Pos, m_Tokens.Count - 1)); break; }
                else if (Peek().IsSymbol("(")) m_Pos = MatchingParen(m_Pos) + 1;
                else m_Pos++;
            }
            var index = IndexFactory.CreateFromDump(name, schemaName, tableName, unique, method, columns, included, predicate);
            ((DatabaseObjects.Postgres.Index)index).Tablespace = tablespace;
            m_Schema.Indexes.Add(index);
        }

        private ColumnName IndexColumn(int from, int to)
        {
            var column = new ColumnName();
            int end = from;
            if (m_Tokens[from].IsSymbol("("))
            {
                end = MatchingParen(from);
                column.IsExpression = true;
                column.Expression = column.Name = m_Statement.Text(from + 1, end - 1);
            }
            else
            {
                while (end + 2 <= to && m_Tokens[end + 1].IsSymbol(".")) end += 2;
                if (end + 1 <= to && m_Tokens[end + 1].IsSymbol("("))
                {
                    end = MatchingParen(end + 1);
                    column.IsExpression = true;
                    column.Expression = column.Name = m_Statement.Text(from, end);
                }
                else
                {
                    column.Name = m_Tokens[end].Value;
                }
            }
            m_Pos = end + 1;
            while (m_Pos <= to)
            {
                if (Accept("collate")) QualifiedName();
                else if (Accept("asc")) column.IsDescending = false;
                else if (Accept("desc")) { column.IsDescending = true; column.NullsFirst = true; }
                else if (Accept("nulls", "first")) column.NullsFirst = true;
                else if (Accept("nulls", "last")) column.NullsFirst = false;
                else if (Peek().IsName && !column.IsExpression) column.OperatorClassName = QualifiedName().Item2;
                else m_Pos++;
            }
            return column;
        }

        private void CreateTrigger()
        {
            string name = Name();
            var trigger = new Trigger
            {
                Name = name, Events = new List<ITriggerEvent>(), Enabled = true, ForEach = TriggerForEach.STATEMENT, ActionCondition = string.Empty,
                ReferencingNewTable = string.Empty, ReferencingOldTable = string.Empty
            };
            if (Accept("before")) trigger.When = TriggerWhen.BEFORE;
            else if (Accept("after")) trigger.When = TriggerWhen.AFTER;
            else if (Accept("instead", "of")) trigger.When = TriggerWhen.INSTEAD;
            var events = new HashSet<string>();
            while (Peek() != null && !Peek().IsWord("on"))
            {
                var token = Next();
                if (token.IsWord("insert") || token.IsWord("delete") || token.IsWord("update") || token.IsWord("truncate")) events.Add(token.Value.ToUpperInvariant());
            }
            // TriggerMaker's order
            foreach (var triggerEvent in new[] { "INSERT", "DELETE", "UPDATE", "TRUNCATE" }.Where(events.Contains))
            {
                trigger.Events.Add(new DatabaseObjectName { Name = triggerEvent });
            }
            Accept("on");
            (trigger.SchemaName, trigger.RelationName) = QualifiedName();
            while (Peek() != null)
            {
                if (Accept("referencing"))
                {
                    while (Peek() != null && (Peek().IsWord("old") || Peek().IsWord("new")))
                    {
                        bool isNew = Next().IsWord("new");
                        Accept("table");
                        Accept("as");
                        if (isNew) trigger.ReferencingNewTable = Name(); else trigger.ReferencingOldTable = Name();
                    }
                }
                else if (Accept("for"))
                {
                    Accept("each");
                    trigger.ForEach = Accept("row") ? TriggerForEach.ROW : TriggerForEach.STATEMENT;
                }
                else if (Accept("when"))
                {
                    int close = MatchingParen(m_Pos);
                    trigger.ActionCondition = m_Statement.Text(m_Pos + 1, close - 1);
                    m_Pos = close + 1;
                }
                else if (Accept("execute"))
                {
                    Next();
                    (trigger.FunctionSchema, trigger.FunctionName) = QualifiedName();
                    break;
                }
                else m_Pos++;
            }
            m_Schema.Triggers.Add(trigger);
        }

        // The makers read comments of these kinds only (not of sequences, triggers, constraints or extensions).
        private void CommentOn()
        {
            object target = null;
            IColumn column = null;
            if (Accept("schema")) target = FindSchema(Name());
            else if (Accept("table") || Accept("view") || Accept("materialized", "view")) target = FindRelation(QualifiedName());
            else if (Accept("type") || Accept("domain"))
            {
                var key = QualifiedName();
                target = (object)m_Schema.Enums.FirstOrDefault(e => (e.SchemaName, e.Name) == key)
                    ?? (object)m_Schema.Domains.FirstOrDefault(d => (d.SchemaName, d.Name) == key)
                    ?? m_Schema.CompositeTypes.FirstOrDefault(c => (c.SchemaName, c.Name) == key);
            }
            else if (Accept("function") || Accept("procedure")) target = FindFunction();
            else if (Accept("index"))
            {
                var key = QualifiedName();
                target = m_Schema.Indexes.FirstOrDefault(i => (i.SchemaName, i.Name) == key);
            }
            else if (Accept("column"))
            {
                var parts = new List<string> { Name() };
                while (Accept(".")) parts.Add(Name());
                var relation = FindRelation(parts.Count > 2 ? (parts[^3], parts[^2]) : ("public", parts[0])) as Relation;
                column = relation?.Columns?.FirstOrDefault(c => c.Name == parts[^1]);
            }
            while (Peek() != null && !Peek().IsWord("is")) m_Pos++;
            if (!Accept("is") || Peek() == null) return;
            string text = Peek().Kind == SqlTokenKind.String ? Peek().Value : null;
            if (column != null) column.Comment = text ?? string.Empty;
            else if (target is INameable nameable) nameable.Comment = text ?? (target is DbEnum or MaterializedView ? null : string.Empty);
        }

        // ---- after the last statement ---------------------------------------------------------------------

        private void Finish()
        {
            foreach (var table in m_Schema.Tables.OfType<Table>())
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    var column = table.Columns[i];
                    column.Position = i + 1;
                    column.IsPrimaryKey = table.PrimaryKeyConstraint?.Columns.Any(c => c.Name == column.Name) ?? false;
                    // ColumnMaker.SetDataType: an integer NOT NULL with a nextval default reads as serial
                    if (column.DataType is "integer" or "bigint" or "smallint" && !column.AllowsNull && column.Default.StartsWith("nextval"))
                    {
                        column.DataType = column.DataType == "integer" ? "serial" : column.DataType == "bigint" ? "bigserial" : "smallserial";
                        column.Default = string.Empty;
                        column.IsSerial = true;
                    }
                    if (m_SerialTypes.TryGetValue(column.DataType, out var serialType) && column.IsSerial)
                    {
                        column.DataType = serialType == "integer" ? "serial" : serialType == "bigint" ? "bigserial" : "smallserial";
                    }
                }
                foreach (var foreignKey in table.ForeignKeyConstraints.OfType<ForeignKeyConstraint>().Where(f => f.ReferencedColumns == null))
                {
                    var referenced = m_Schema.Tables.FirstOrDefault(t => t.Name == foreignKey.ReferencedTable && t.SchemaName == foreignKey.ReferencedTableSchema);
                    foreignKey.ReferencedColumns = referenced?.PrimaryKeyConstraint?.Columns.Select(c => (IColumnName)new ColumnName { Name = c.Name }).ToList()
                        ?? new List<IColumnName>();
                }
                foreach (var sequence in m_Schema.Sequences.OfType<Sequence>().Where(s => s.Owner == null && s.SchemaName == table.SchemaName
                    && s.Name.StartsWith(table.Name + "_")))
                {
                    sequence.Owner = table.Owner;
                }
            }
            foreach (var view in m_Schema.Views)
            {
                view.ReferencedObjects = ReferencedObjects(view.RawQuery, view.SchemaName, view.Name);
            }
            foreach (var view in m_Schema.MaterializedViews)
            {
                view.ReferencedObjects = ReferencedObjects(view.RawQuery, view.SchemaName, view.Name);
            }
            // the catalog's pg_sequence query leaves out sequences named like a serial's (relname !~ '_seq\d*$')
            m_Schema.Sequences.RemoveAll(s => System.Text.RegularExpressions.Regex.IsMatch(s.Name, @"_seq\d*$"));
        }

        // The relations and functions of this file that a view's query names (ViewMaker reads them from pg_depend).
        private IList<ViewReferencedObject> ReferencedObjects(string query, string viewSchema, string viewName)
        {
            var referenced = new List<ViewReferencedObject>();
            var tokens = SqlTokenizer.Split(query).SelectMany(s => s.Tokens).ToList();
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].IsName || (i > 0 && tokens[i - 1].IsSymbol("."))) continue;
                bool qualified = i + 2 < tokens.Count && tokens[i + 1].IsSymbol(".") && tokens[i + 2].IsName;
                string schemaName = qualified ? tokens[i].Value : "public";
                string name = qualified ? tokens[i + 2].Value : tokens[i].Value;
                bool call = (qualified ? i + 3 : i + 1) < tokens.Count && tokens[qualified ? i + 3 : i + 1].IsSymbol("(");
                ReferencedObjectType? type = null;
                if (call && m_Schema.Functions.Any(f => f.BaseName == name && f.SchemaName == schemaName)) type = ReferencedObjectType.Function;
                else if (m_Schema.Tables.Any(t => t.Name == name && t.SchemaName == schemaName)) type = ReferencedObjectType.Table;
                else if (m_Schema.Views.Any(v => v.Name == name && v.SchemaName == schemaName)) type = ReferencedObjectType.View;
                else if (m_Schema.MaterializedViews.Any(v => v.Name == name && v.SchemaName == schemaName)) type = ReferencedObjectType.MView;
                if (type == null || (schemaName == viewSchema && name == viewName)
                    || referenced.Any(r => r.ReferencedObject.Name == name && r.ReferencedObject.SchemaName == schemaName && r.ReferencedObjectType == type))
                {
                    continue;
                }
                referenced.Add(new ViewReferencedObject
                {
                    ReferencedObjectType = type.Value, ReferencedObject = new DatabaseObjectName { SchemaName = schemaName, Name = name }
                });
            }
            return referenced;
        }

        // ---- lookups -------------------------------------------------------------------------------------

        private ISchema FindSchema(string name) => m_Schema.Schemas.FirstOrDefault(s => s.Name == name);

        private object FindRelation((string, string) key) =>
            (object)m_Schema.Tables.FirstOrDefault(t => (t.SchemaName, t.Name) == key)
            ?? (object)m_Schema.Views.FirstOrDefault(v => (v.SchemaName, v.Name) == key)
            ?? (object)m_Schema.MaterializedViews.FirstOrDefault(v => (v.SchemaName, v.Name) == key)
            ?? m_Schema.Sequences.FirstOrDefault(s => (s.SchemaName, s.Name) == key);

        private IFunction FindFunction()
        {
            var (schemaName, baseName) = QualifiedName();
            if (Peek() == null || !Peek().IsSymbol("(")) return m_Schema.Functions.FirstOrDefault(f => f.SchemaName == schemaName && f.BaseName == baseName);
            int close = MatchingParen(m_Pos);
            string name = FunctionName(baseName, ReadArguments(m_Pos + 1, close - 1, schemaName));
            m_Pos = close + 1;
            return m_Schema.Functions.FirstOrDefault(f => f.SchemaName == schemaName && f.Name == name);
        }

        // ---- types ----------------------------------------------------------------------------------------

        private class TypeName
        {
            public string DataType, Schema;
            public List<int> Modifiers = new List<int>();
            public int Dimensions;
        }

        // Reads a type up to `to` or a stop word / comma at depth 0: DataType is the name ColumnMaker gives
        // (DataType.GetDataTypeCommonName of the pg_type name, "[]" for arrays), Schema that of pg_type.
        private TypeName ReadType(int to, string defaultSchema, params string[] stopWords)
        {
            var type = new TypeName();
            var words = new List<SqlToken>();
            while (m_Pos <= to)
            {
                var token = Peek();
                if (token.IsSymbol(",") || token.IsSymbol(")") || (token.Kind == SqlTokenKind.Word && stopWords.Contains(token.Value))) break;
                if (token.IsSymbol("("))
                {
                    int close = MatchingParen(m_Pos);
                    for (int i = m_Pos + 1; i < close; i++)
                    {
                        if (m_Tokens[i].Kind == SqlTokenKind.Number && int.TryParse(m_Tokens[i].Value, out int modifier)) type.Modifiers.Add(modifier);
                    }
                    m_Pos = close + 1;
                    continue;
                }
                if (token.IsSymbol("[")) type.Dimensions++;
                else if (token.IsWord("array")) type.Dimensions = Math.Max(type.Dimensions, 1);
                else if (token.IsName || token.IsSymbol(".")) words.Add(token);
                m_Pos++;
            }
            int dot = words.FindIndex(w => w.IsSymbol("."));
            string name;
            if (dot > 0)
            {
                type.Schema = words[dot - 1].Value;
                name = words[dot + 1].Value;
            }
            else
            {
                name = string.Join(" ", words.Select(w => w.Value));
                name = name.Replace(" without time zone", string.Empty).Replace("timestamp with time zone", "timestamptz")
                    .Replace("time with time zone", "timetz").Replace("double precision", "float8").Replace("character varying", "varchar")
                    .Replace("bit varying", "varbit").Replace("integer", "int4");
                name = DataType.GetDataTypeCommonName(name);
                bool builtIn = DataType.IsBuiltInDatatype(name) || m_SerialTypes.ContainsKey(name) || words.Count == 0
                    || name is "trigger" or "void" or "record" or "regclass" or "oid" or "name" or "event_trigger" or "anyelement" or "anyarray" or "cstring" or "internal";
                type.Schema = builtIn ? "pg_catalog" : defaultSchema == null ? "public" : UserTypeSchema(name, defaultSchema);
            }
            type.DataType = name + (type.Dimensions > 0 ? "[]" : string.Empty);
            return type;
        }

        private string UserTypeSchema(string name, string defaultSchema)
        {
            bool Known(string schemaName) => m_Schema.Enums.Any(e => e.Name == name && e.SchemaName == schemaName)
                || m_Schema.Domains.Any(d => d.Name == name && d.SchemaName == schemaName)
                || m_Schema.CompositeTypes.Any(c => c.Name == name && c.SchemaName == schemaName);
            return Known("public") || !Known(defaultSchema) ? "public" : defaultSchema;
        }

        private static string CollationName((string, string) name)
        {
            string collation = name.Item2.Any(char.IsUpper) ? "\"" + name.Item2 + "\"" : name.Item2;
            return name.Item2 == "default" ? string.Empty : name.Item1 + "." + collation;
        }

        // ---- token helpers ---------------------------------------------------------------------------------

        private SqlToken Peek(int ahead = 0) => m_Pos + ahead < m_Tokens.Count ? m_Tokens[m_Pos + ahead] : null;

        private SqlToken Next() => m_Pos < m_Tokens.Count ? m_Tokens[m_Pos++] : new SqlToken { Value = string.Empty };

        // Takes the words (or symbols) in sequence if all are there.
        private bool Accept(params string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                var token = Peek(i);
                if (token == null || !(token.IsWord(words[i]) || token.IsSymbol(words[i]))) return false;
            }
            m_Pos += words.Length;
            return true;
        }

        private string Name()
        {
            var token = Next();
            return token.Value;
        }

        // [schema.]name; an unqualified name is in public (pg_dump always qualifies).
        private (string, string) QualifiedName()
        {
            string first = Name();
            if (!Accept(".")) return ("public", first);
            string second = Name();
            if (!Accept(".")) return (first, second);
            return (second, Name());
        }

        private int MatchingParen(int open)
        {
            int depth = 0;
            for (int i = open; i < m_Tokens.Count; i++)
            {
                if (m_Tokens[i].IsSymbol("(") || m_Tokens[i].IsSymbol("[")) depth++;
                else if (m_Tokens[i].IsSymbol(")") || m_Tokens[i].IsSymbol("]")) depth--;
                if (depth == 0) return i;
            }
            return m_Tokens.Count - 1;
        }

        // The comma-separated items of tokens from..to (inclusive), at depth 0.
        private List<(int, int)> SplitList(int from, int to)
        {
            var items = new List<(int, int)>();
            int depth = 0, start = from;
            for (int i = from; i <= to; i++)
            {
                if (m_Tokens[i].IsSymbol("(") || m_Tokens[i].IsSymbol("[")) depth++;
                else if (m_Tokens[i].IsSymbol(")") || m_Tokens[i].IsSymbol("]")) depth--;
                else if (depth == 0 && m_Tokens[i].IsSymbol(","))
                {
                    if (i > start) items.Add((start, i - 1));
                    start = i + 1;
                }
            }
            if (to >= start) items.Add((start, to));
            return items;
        }

        // Source text from here to `to` or a stop word / comma at depth 0.
        private string ExpressionText(int to, params string[] stopWords)
        {
            int start = m_Pos, depth = 0;
            while (m_Pos <= to)
            {
                var token = Peek();
                if (depth == 0 && (token.IsSymbol(",") || token.IsSymbol(")") || (token.Kind == SqlTokenKind.Word && stopWords.Contains(token.Value)))) break;
                if (token.IsSymbol("(")) depth++;
                if (token.IsSymbol(")")) depth--;
                m_Pos++;
            }
            return m_Statement.Text(start, m_Pos - 1).Trim();
        }

        private static bool IsWrapped(string s)
        {
            if (s.Length < 2 || s[0] != '(' || s[^1] != ')') return false;
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                if (depth == 0 && i < s.Length - 1) return false;
            }
            return true;
        }

        // pg_dump writes pg_get_constraintdef(oid), the catalog query reads pg_get_constraintdef(oid, true): drop the
        // parentheses the pretty form leaves out (around cast operands, the terms of AND / OR).
        private static string PrettyExpression(string expression)
        {
            expression = System.Text.RegularExpressions.Regex.Replace(expression, @"\(([\w.]+|'(?:[^']|'')*')\)::", "$1::");
            var disjuncts = SplitTopLevel(expression, " OR ");
            if (disjuncts.Count > 1)
            {
                return string.Join(" OR ", disjuncts.Select(d => PrettyExpression(StripOuterParens(d.Trim()))));
            }
            var conjuncts = SplitTopLevel(expression, " AND ");
            if (conjuncts.Count > 1)
            {
                return string.Join(" AND ", conjuncts.Select(c =>
                {
                    string term = PrettyExpression(StripOuterParens(c.Trim()));
                    return SplitTopLevel(term, " OR ").Count > 1 ? "(" + term + ")" : term;
                }));
            }
            return expression;
        }

        private static List<string> SplitTopLevel(string text, string separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'') quoted = !quoted;
                else if (quoted) continue;
                else if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (depth == 0 && string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + separator.Length;
                    i = start - 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        // ColumnMaker.StripOuterParens
        private static string StripOuterParens(string s) => IsWrapped(s) ? s.Substring(1, s.Length - 2) : s;
    }
}
