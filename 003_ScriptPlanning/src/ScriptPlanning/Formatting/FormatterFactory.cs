/*
 * Builds one Formatter for each kind of SQL statement the planner emits. Each member constructs a
 * new Formatter from a StatementType, an optional list of node rules keyed by NonTerminalType, and
 * an optional list of value rules that carry a Value string with NewLine and Indent flags. Node
 * rules are DecoratorFormattingRule objects, created either directly with a NodeType initializer
 * or through the FormattingRules.NewLine and FormattingRules.NewLineIndent helpers. Some wrap an
 * inner decorator so that one node type gets two rules. The only state the class holds is the
 * ProgressNoticeRules list, which four notice formatters share, so callers can fetch formatters in
 * any order.
 */
using System;
using Scripting.Formatting;
using System.Collections.Generic;
using System.Linq;
using Scripting;
using ScriptPlanning;
using Utils;

namespace Scripting.Formatting
{
    /// <summary>
    /// Every member returns a newly constructed Formatter, and except for the notice formatters the
    /// rule lists are also built inside the getter. A caller that alters the lists handed to one
    /// formatter therefore does not change what a later call to the same member receives.
    /// </summary>
    public static class FormatterFactory
    {
        /// <summary>
        /// Formatter for StatementType.ConfigurationParameters. It has no node rules and one value
        /// rule, SET, with NewLine set and Indent left at its default. It passes an empty node-rule
        /// list rather than null, the same convention most value-only formatters here follow.
        /// </summary>
        public static Formatter ConfigurationParametersFormatter
        {
            get
            {
                return new Formatter(StatementType.ConfigurationParameters,
                    new List<IFormattingRule>(),
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "SET", NewLine = true }
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateTable. Its node rules cover the parenthesised column
        /// block, the table clauses, column comments, privileges, partitions, ownership and
        /// constraints. Its one value rule is a comma with both flags left at their defaults.
        /// DropCreateTableFormatter repeats most of this list, so a change to CREATE TABLE layout
        /// usually has to be made in both places.
        /// </summary>
        public static Formatter TableFormatter
        {
            // EXISTENCE_CHECK nodes get the Ignore rule. Both definition parentheses get a bare
            // NewLine decorator. TABLE_COLUMN gets a NewLine decorator wrapping an Indent
            // decorator, built by hand, whereas TABLE_CONSTRAINT gets the same pair of rule names
            // through the FormattingRules.NewLineIndent helper. Both ways of attaching a rule
            // appear side by side in this list.
            get
            {
                // The tablespace, partition-by, parent-table, storage, column-comment, privilege
                // and partition nodes get plain NewLine from the helper. OBJECT_OWNER,
                // TABLE_CLUSTER_ON and COMMENT get a NewLine decorator wrapping a second NewLine
                // decorator. Concat is attached to TABLE_NAME and COLUMN_DATATYPE, and Trim to
                // CREATE_KEYWORD. IgnoreIfValue is built three times, with NULL for COLUMN_NULL,
                // WITHOUT TIME ZONE for COLUMN_DATATYPE_TIMEZONE and WITHOUT OIDS for TABLE_OIDS.
                return new Formatter(StatementType.CreateTable,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Ignore){NodeType = NonTerminalType.EXISTENCE_CHECK},
                        new DecoratorFormattingRule(FormattingRules.NewLine){NodeType = NonTerminalType.TABLE_DEFINITION_OPEN_PARENTHESIS},
                        new DecoratorFormattingRule(FormattingRules.NewLine){NodeType = NonTerminalType.TABLE_DEFINITION_CLOSE_PARENTHESIS},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.Indent)){NodeType = NonTerminalType.TABLE_COLUMN},
                        FormattingRules.NewLine(NonTerminalType.TABLE_TABLESPACE),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PARTITION_BY),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PARENT_TABLES),
                        FormattingRules.NewLine(NonTerminalType.TABLE_STORAGE_PARAMETERS),
                        FormattingRules.NewLine(NonTerminalType.COLUMN_COMMENTS),
                        FormattingRules.NewLine(NonTerminalType.COLUMN_COMMENT),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PRIVILEGES),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PRIVILEGE),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PARTITIONS),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PARTITION),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.TABLE_CLUSTER_ON },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
                        FormattingRules.NewLineIndent(NonTerminalType.TABLE_CONSTRAINT),
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.COLUMN_DATATYPE },
                        new DecoratorFormattingRule(FormattingRules.Trim) { NodeType = NonTerminalType.CREATE_KEYWORD },
                        new DecoratorFormattingRule(FormattingRules.IgnoreIfValue("NULL")) { NodeType = NonTerminalType.COLUMN_NULL },
                        new DecoratorFormattingRule(FormattingRules.IgnoreIfValue("WITHOUT TIME ZONE")) { NodeType = NonTerminalType.COLUMN_DATATYPE_TIMEZONE },
                        new DecoratorFormattingRule(FormattingRules.IgnoreIfValue("WITHOUT OIDS")) { NodeType = NonTerminalType.TABLE_OIDS }
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "," }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateSchema built with the two-argument constructor, so no
        /// value-rule list is passed. SCHEMA_NAME gets Concat and SCHEMA_AUTHORIZATION gets
        /// NewLineIndent. COMMENT gets the doubled NewLine decorator, and PRIVILEGE and PRIVILEGES
        /// each get a plain NewLine rule from the helper.
        /// </summary>
        public static Formatter CreateSchemaFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateSchema,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.SCHEMA_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.SCHEMA_AUTHORIZATION),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
                        FormattingRules.NewLine(NonTerminalType.PRIVILEGE),
                        FormattingRules.NewLine(NonTerminalType.PRIVILEGES),
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateCompositeType, shaped like a smaller TableFormatter.
        /// The type name gets Concat, both definition parentheses get NewLine, each composite
        /// column gets NewLineIndent, and the comma value rule is included with default flags. The
        /// doubled NewLine rule for ownership is keyed on TYPE_OWNER rather than the OBJECT_OWNER
        /// node TableFormatter uses, so an edit to one does not carry over to the other.
        /// </summary>
        public static Formatter CreateCompositeTypeFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateCompositeType,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.COMPOSITE_TYPE_NAME},
                        FormattingRules.NewLine(NonTerminalType.COMPOSITE_TYPE_DEFINITION_OPEN_PARENTHESIS),
                        FormattingRules.NewLine(NonTerminalType.COMPOSITE_TYPE_DEFINITION_CLOSE_PARENTHESIS),
                        FormattingRules.NewLineIndent(NonTerminalType.COMPOSITE_TYPE_COLUMN),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.TYPE_OWNER},
                        FormattingRules.NewLine(NonTerminalType.PRIVILEGE),
                        FormattingRules.NewLine(NonTerminalType.PRIVILEGES),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnIdentity. It has an empty node-rule list and a
        /// single comma value rule that sets both NewLine and Indent. Every other comma rule in
        /// this class leaves both flags unset, so this is the one formatter where the comma entry
        /// carries layout flags.
        /// </summary>
        public static Formatter AlterColumnIdentityFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterColumnIdentity,
                    new List<IFormattingRule>
                    {
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=",", NewLine=true, Indent=true },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnSerialType. It has no node rules and one value
        /// rule for ALTER that sets NewLine but leaves Indent at its default.
        /// </summary>
        public static Formatter AlterColumnSerialFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterColumnSerialType,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value="ALTER", NewLine=true },
                    });
            }
        }


        /// <summary>
        /// Formatter for StatementType.CreateTextSearchParser that uses only value rules. START,
        /// GETTOKEN, END, LEXTYPES and HEADLINE each set NewLine and Indent. These texts are string
        /// literals, while the other text search formatters below take their keyword texts from
        /// KeyWords display names.
        /// </summary>
        public static Formatter CreateTextSearchParserFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateTextSearchParser,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value="START",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="GETTOKEN",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="END",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="LEXTYPES",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="HEADLINE",NewLine=true, Indent=true },
                    });
            }
        }


        /// <summary>
        /// Formatter for StatementType.CreateRange with no node rules. Five value rules, SUBTYPE,
        /// SUBTYPE_OPCLASS, COLLATION, CANONICAL and SUBTYPE_DIFF, each set NewLine and Indent.
        /// SUBTYPE and SUBTYPE_OPCLASS are separate entries with distinct texts, so supporting
        /// another option word means adding another entry of the same shape.
        /// </summary>
        public static Formatter CreateRangeFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateRange,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value="SUBTYPE",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="SUBTYPE_OPCLASS",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="COLLATION",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="CANONICAL",NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="SUBTYPE_DIFF",NewLine=true, Indent=true },
                    });
            }
        }
        /// <summary>
        /// Formatter for StatementType.CreatePublication built with node rules only.
        /// PUBLICATION_PARAMETERS and PUBLICATION_TABLES both go through the NewLineIndent helper,
        /// and the value-rule argument is omitted.
        /// </summary>
        public static Formatter CreatePublicationFormatter
        {
            get
            {
                return new Formatter(StatementType.CreatePublication,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.PUBLICATION_PARAMETERS),
                        FormattingRules.NewLineIndent(NonTerminalType.PUBLICATION_TABLES),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateSubscription. SUBSCRIPTION_PARAMETERS and
        /// SUBSCRIPTION_PUBLICATION get NewLineIndent node rules. The connection keyword is handled
        /// by a value rule whose text is read from KeyWords.CONNECTION.DisplayName each time the
        /// getter runs, so a change to that display name changes the text this rule carries.
        /// </summary>
        public static Formatter CreateSubscriptionFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateSubscription,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.SUBSCRIPTION_PARAMETERS),
                        FormattingRules.NewLineIndent(NonTerminalType.SUBSCRIPTION_PUBLICATION),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.CONNECTION.DisplayName, NewLine=true, Indent=true },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateStatistics. STATISTICS_COLUMNS, STATISTICS_KIND and
        /// STATISTICS_TABLE get NewLineIndent, and no value rules are passed.
        /// </summary>
        public static Formatter CreateStatisticsFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateStatistics,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.STATISTICS_COLUMNS),
                        FormattingRules.NewLineIndent(NonTerminalType.STATISTICS_KIND),
                        FormattingRules.NewLineIndent(NonTerminalType.STATISTICS_TABLE),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreatePolicy. POLICY_CHECK, POLICY_COMMAND, POLICY_ROLES and
        /// POLICY_USING each get NewLineIndent, and no value-rule list is passed.
        /// </summary>
        public static Formatter CreatePolicyFormatter
        {
            get
            {
                return new Formatter(StatementType.CreatePolicy,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.POLICY_CHECK),
                        FormattingRules.NewLineIndent(NonTerminalType.POLICY_COMMAND),
                        FormattingRules.NewLineIndent(NonTerminalType.POLICY_ROLES),
                        FormattingRules.NewLineIndent(NonTerminalType.POLICY_USING),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateEnum. ENUM_LABELS gets NewLineIndent. OBJECT_OWNER and
        /// COMMENT each get a NewLine decorator wrapping a second NewLine decorator.
        /// </summary>
        public static Formatter CreateEnumFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateEnum,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.ENUM_LABELS),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropCreateEnum. It keeps the ENUM_LABELS rule of
        /// CreateEnumFormatter but drops the owner and comment rules. In their place it puts a
        /// doubled NewLine decorator on the CREATE_ENUM node, the same pattern the other
        /// drop-and-create formatters apply to CREATE_INDEX, CREATE_VIEW, CREATE_TABLE and
        /// CREATE_FUNCTION.
        /// </summary>
        public static Formatter DropCreateEnumFormatter
        {
            get
            {
                return new Formatter(StatementType.DropCreateEnum,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.ENUM_LABELS),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.CREATE_ENUM },
                    }
                    );
            }
        }


        /// <summary>
        /// Formatter for StatementType.CreateCollation. COLLATION_LOCALE and COLLATION_PROVIDER get
        /// NewLineIndent, and no value rules are given.
        /// </summary>
        public static Formatter CreateCollationFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateCollation,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.COLLATION_LOCALE),
                        FormattingRules.NewLineIndent(NonTerminalType.COLLATION_PROVIDER),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateSequence. Each SEQUENCE_ node listed, from cache
        /// through cycle, gets NewLineIndent, and so do PRIVILEGE and PRIVILEGES.
        /// CreateSchemaFormatter and CreateServerFormatter give those same privilege node types
        /// plain NewLine instead. OBJECT_OWNER takes the doubled NewLine decorator.
        /// </summary>
        public static Formatter CreateSequenceFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateSequence,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_CACHE),
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_DATATYPE),
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_INCREMENT),
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_MAX),
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_MIN),
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_START),
                        FormattingRules.NewLineIndent(NonTerminalType.SEQUENCE_CYCLE),
                        FormattingRules.NewLineIndent(NonTerminalType.PRIVILEGE),
                        FormattingRules.NewLineIndent(NonTerminalType.PRIVILEGES),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
                    }
                    );
            }
        }
        /// <summary>
        /// Formatter for StatementType.CreateOperator with nine NewLineIndent node rules, one for
        /// each operator option node from OPERATOR_COMMUTATOR to OPERATOR_RIGHTARG, and no value
        /// rules.
        /// </summary>
        public static Formatter CreateOperatorFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateOperator,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_COMMUTATOR),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_FUNCTION),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_HASHES),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_JOIN),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_LEFTARG),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_MERGES),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_NEGATOR),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_RESTRICT),
                        FormattingRules.NewLineIndent(NonTerminalType.OPERATOR_RIGHTARG),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateForeignTable. FOREIGN_TABLE_DEFINITION,
        /// FOREIGN_TABLE_SERVER, PRIVILEGES and PRIVILEGE all get NewLineIndent.
        /// </summary>
        public static Formatter CreateForeignTableFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateForeignTable,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.FOREIGN_TABLE_DEFINITION),
                        FormattingRules.NewLineIndent(NonTerminalType.FOREIGN_TABLE_SERVER),
                        FormattingRules.NewLineIndent(NonTerminalType.PRIVILEGES),
                        FormattingRules.NewLineIndent(NonTerminalType.PRIVILEGE),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateUserMapping. USER_MAPPING_OPTIONS gets NewLineIndent.
        /// The server keyword, read from KeyWords.SERVER.DisplayName, is a value rule that sets
        /// NewLine and Indent.
        /// </summary>
        public static Formatter CreateUserMappingFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateUserMapping,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.USER_MAPPING_OPTIONS),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.SERVER.DisplayName,NewLine=true, Indent=true },
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateTextSearchDictionary. It has an empty node-rule list
        /// and one value rule, KeyWords.TEMPLATE.DisplayName, that sets NewLine and Indent.
        /// </summary>
        public static Formatter CreateTextSearchDictionaryFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateTextSearchDictionary,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.TEMPLATE.DisplayName,NewLine=true, Indent=true },
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateTextSearchConfiguration. It has no node rules and one
        /// value rule, KeyWords.PARSER.DisplayName, with NewLine and Indent set.
        /// </summary>
        public static Formatter CreateTextSearchConfigurationFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateTextSearchConfiguration,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.PARSER.DisplayName, NewLine=true, Indent=true },
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateTextSearchTemplate. It has no node rules and two value
        /// rules, KeyWords.INIT.DisplayName and KeyWords.LEXIZE.DisplayName, each with NewLine and
        /// Indent set.
        /// </summary>
        public static Formatter CreateTextSearchTemplateFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateTextSearchTemplate,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.INIT.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value=KeyWords.LEXIZE.DisplayName, NewLine=true, Indent=true },
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropFkConstraint. The DROP text comes from
        /// KeyWords.DROP.DisplayName with NewLine and Indent set, next to a comma value rule with
        /// no flags. DropCheckConstraintFormatter and DropUniqueConstraintFormatter are built
        /// identically apart from their statement type, so a layout change for dropped constraints
        /// belongs in all three.
        /// </summary>
        public static Formatter DropForeignKeyConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.DropFkConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropCheckConstraint, with the same empty node-rule list and
        /// the same DROP and comma value rules as DropForeignKeyConstraintFormatter.
        /// </summary>
        public static Formatter DropCheckConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.DropCheckConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }
        /// <summary>
        /// Formatter for StatementType.DropUniqueConstraint, built the same way as the other two
        /// drop-constraint formatters.
        /// </summary>
        public static Formatter DropUniqueConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.DropUniqueConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterCheckConstraint. It uses the drop-constraint value
        /// rules plus an ADD entry from KeyWords.ADD.DisplayName, also with NewLine and Indent set.
        /// AlterPrimaryKeyConstraintFormatter, AlterFkFormatter and AlterUniqueConstraintFormatter
        /// use the same three value rules and no node rules.
        /// </summary>
        public static Formatter AlterCheckConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterCheckConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value=KeyWords.ADD.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterPrimaryKeyConstraint, identical in rules to
        /// AlterCheckConstraintFormatter: DROP and ADD with NewLine and Indent, and a flagless
        /// comma.
        /// </summary>
        public static Formatter AlterPrimaryKeyConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterPrimaryKeyConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value=KeyWords.ADD.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterForeignKeyConstraint. It has the same DROP, ADD and
        /// comma value rules as the other alter-constraint formatters and an empty node-rule list.
        /// </summary>
        public static Formatter AlterFkFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterForeignKeyConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value=KeyWords.ADD.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateDomain. DOMAIN_NAME gets Concat. TABLE_CONSTRAINT, the
        /// same node type TableFormatter formats, gets NewLineIndent here as well, and so does
        /// DOMAIN_COLLATION. DOMAIN_PRIVILEGES and DOMAIN_PRIVILEGE get plain NewLine, and
        /// OBJECT_OWNER gets the doubled NewLine decorator.
        /// </summary>
        public static Formatter CreateDomainFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateDomain,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.DOMAIN_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.TABLE_CONSTRAINT),
                        FormattingRules.NewLineIndent(NonTerminalType.DOMAIN_COLLATION),
                        FormattingRules.NewLine(NonTerminalType.DOMAIN_PRIVILEGES),
                        FormattingRules.NewLine(NonTerminalType.DOMAIN_PRIVILEGE),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateForeignDataWrapper. FDW_HANDLER and FDW_VALIDATOR get
        /// NewLineIndent, while FDW_PRIVILEGES and FDW_PRIVILEGE get plain NewLine.
        /// </summary>
        public static Formatter CreateForeignDataWrapperFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateForeignDataWrapper,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.FDW_HANDLER),
                        FormattingRules.NewLineIndent(NonTerminalType.FDW_VALIDATOR),
                        FormattingRules.NewLine(NonTerminalType.FDW_PRIVILEGES),
                        FormattingRules.NewLine(NonTerminalType.FDW_PRIVILEGE),
                    }
                    );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateServer. FOREIGN_SERVER_OPTIONS, FOREIGN_SERVER_TYPE
        /// and FOREIGN_SERVER_VERSION get NewLineIndent, and the shared PRIVILEGE and PRIVILEGES
        /// node types get plain NewLine.
        /// </summary>
        public static Formatter CreateServerFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateServer,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.FOREIGN_SERVER_OPTIONS),
                        FormattingRules.NewLineIndent(NonTerminalType.FOREIGN_SERVER_TYPE),
                        FormattingRules.NewLineIndent(NonTerminalType.FOREIGN_SERVER_VERSION),
                        FormattingRules.NewLine(NonTerminalType.PRIVILEGE),
                        FormattingRules.NewLine(NonTerminalType.PRIVILEGES),
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateTablespace. Its only node rules are NewLineIndent for
        /// PRIVILEGE and PRIVILEGES, and it passes no value rules.
        /// </summary>
        public static Formatter CreateTablespaceFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateTablespace,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.PRIVILEGE),
                        FormattingRules.NewLineIndent(NonTerminalType.PRIVILEGES),
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateOperatorFamily. It passes explicit nulls for both rule
        /// lists, where other formatters pass empty lists or use the shorter constructor. Keep the
        /// null form if this is edited, unless Formatter is known to treat null and empty the same.
        /// </summary>
        public static Formatter CreateOperatorFamilyFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateOperatorFamily,null,null);
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateCast. CAST_CONTEXT and CAST_METHOD get NewLineIndent,
        /// and the value-rule argument is omitted.
        /// </summary>
        public static Formatter CreateCastFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateCast,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.CAST_CONTEXT),
                        FormattingRules.NewLineIndent(NonTerminalType.CAST_METHOD),
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateConversion. It has no node rules and one literal value
        /// rule, FOR, with NewLine and Indent set.
        /// </summary>
        public static Formatter CreateConversionFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateConversion,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value="FOR", NewLine=true, Indent=true },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateEventTrigger. It has no node rules and two value rules
        /// whose texts come from KeyWords.ON and KeyWords.EXECUTE display names, each with NewLine
        /// and Indent set.
        /// </summary>
        public static Formatter CreateEventTriggerFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateEventTrigger,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.ON.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value=KeyWords.EXECUTE.DisplayName, NewLine=true, Indent=true },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateAccessMethod, which mixes both rule kinds.
        /// ACCESS_METHOD_HANDLER gets a NewLineIndent node rule, and the literal TYPE is a value
        /// rule with NewLine and Indent set.
        /// </summary>
        public static Formatter CreateAccessMethodFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateAccessMethod,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.ACCESS_METHOD_HANDLER),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value="TYPE", NewLine=true, Indent=true },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateExtension. Its only rule is Concat on EXTENSION_NAME,
        /// and no value rules are passed.
        /// </summary>
        public static Formatter CreateExtensionFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateExtension,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.EXTENSION_NAME},
                    });
            }
        }
        /// <summary>
        /// Formatter for StatementType.CreateRole. Ten role option nodes, from ROLE_LOGIN to
        /// ROLE_VALID_UNTIL, each get NewLineIndent. ROLE_MEMBERS gets the doubled NewLine
        /// decorator, the only role node treated that way.
        /// </summary>
        public static Formatter CreateRoleFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateRole,
                    new List<IFormattingRule>
                    {
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_LOGIN),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_CREATE_DATABASE),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_CREATE_ROLE),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_INHERIT),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_BYPASS_RLS),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_CONNECTION_LIMIT),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_PASSWORD),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_REPLICATION),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_SUPER_USER),
                        FormattingRules.NewLineIndent(NonTerminalType.ROLE_VALID_UNTIL),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.ROLE_MEMBERS },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateIndex. INDEX_NAME gets Concat, and INDEX_ON_TABLE,
        /// INDEX_COLUMNS, INDEX_TABLESPACE, INDEX_PREDICATE and INDEX_INCLUDE get NewLineIndent.
        /// DropCreateIndexFormatter copies these six rules, so index layout changes belong in both.
        /// </summary>
        public static Formatter CreateIndexFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateIndex,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.INDEX_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_ON_TABLE),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_COLUMNS),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_TABLESPACE),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_PREDICATE),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_INCLUDE),
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropCreateIndex. The doubled NewLine decorator on
        /// CREATE_INDEX comes first, followed by the same six rules as CreateIndexFormatter.
        /// </summary>
        public static Formatter DropCreateIndexFormatter
        {
            get
            {
                return new Formatter(StatementType.DropCreateIndex,
                    new List<IFormattingRule>
                   {
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.CREATE_INDEX},
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.INDEX_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_ON_TABLE),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_COLUMNS),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_TABLESPACE),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_PREDICATE),
                        FormattingRules.NewLineIndent(NonTerminalType.INDEX_INCLUDE),
                   });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateView. VIEW_NAME gets Concat and VIEW_QUERY gets
        /// NewLineIndent. COMMENT and OBJECT_OWNER get the doubled NewLine decorator, and
        /// VIEW_PRIVILEGE and VIEW_PRIVILEGES get plain NewLine.
        /// </summary>
        public static Formatter CreateViewFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateView,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.VIEW_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.VIEW_QUERY),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
                        FormattingRules.NewLine(NonTerminalType.VIEW_PRIVILEGE),
                        FormattingRules.NewLine(NonTerminalType.VIEW_PRIVILEGES),
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateOrReplaceView. It keeps the name, query and comment
        /// rules of CreateViewFormatter but has no owner or privilege rules.
        /// </summary>
        public static Formatter CreateOrReplaceViewFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateOrReplaceView,
                     new List<IFormattingRule>
                     {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.VIEW_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.VIEW_QUERY),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
            }
                     );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropCreateView. It has the same three rules as
        /// CreateOrReplaceViewFormatter plus a doubled NewLine decorator on the CREATE_VIEW node.
        /// </summary>
        public static Formatter DropCreateViewFormatter
        {
            get
            {
                return new Formatter(StatementType.DropCreateView,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.VIEW_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.VIEW_QUERY),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.CREATE_VIEW },
                    });
            }
        }


        /// <summary>
        /// Formatter for StatementType.DropCreateTable, close to TableFormatter with three
        /// differences. Ownership is keyed on TABLE_OWNER instead of OBJECT_OWNER. There are no
        /// rules for TABLE_PRIVILEGES, TABLE_PRIVILEGE, TABLE_PARTITIONS or TABLE_PARTITION. A
        /// doubled NewLine decorator on CREATE_TABLE is appended at the end. The comma value rule
        /// is the same.
        /// </summary>
        public static Formatter DropCreateTableFormatter
        {
            get
            {
                // As in TableFormatter, EXISTENCE_CHECK is ignored, TABLE_COLUMN gets a hand-built
                // NewLine wrapping Indent, and the NULL, WITHOUT TIME ZONE and WITHOUT OIDS values
                // are dropped through IgnoreIfValue on their respective node types.
                return new Formatter(StatementType.DropCreateTable,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Ignore){NodeType = NonTerminalType.EXISTENCE_CHECK},
                        new DecoratorFormattingRule(FormattingRules.NewLine){NodeType = NonTerminalType.TABLE_DEFINITION_OPEN_PARENTHESIS},
                        new DecoratorFormattingRule(FormattingRules.NewLine){NodeType = NonTerminalType.TABLE_DEFINITION_CLOSE_PARENTHESIS},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.Indent)){NodeType = NonTerminalType.TABLE_COLUMN},
                        FormattingRules.NewLine(NonTerminalType.TABLE_TABLESPACE),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PARTITION_BY),
                        FormattingRules.NewLine(NonTerminalType.TABLE_PARENT_TABLES),
                        FormattingRules.NewLine(NonTerminalType.TABLE_STORAGE_PARAMETERS),
                        FormattingRules.NewLine(NonTerminalType.COLUMN_COMMENTS),
                        FormattingRules.NewLine(NonTerminalType.COLUMN_COMMENT),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.TABLE_OWNER },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.TABLE_CLUSTER_ON },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COMMENT },
                        FormattingRules.NewLineIndent(NonTerminalType.TABLE_CONSTRAINT),
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.COLUMN_DATATYPE },
                        new DecoratorFormattingRule(FormattingRules.Trim) { NodeType = NonTerminalType.CREATE_KEYWORD },
                        new DecoratorFormattingRule(FormattingRules.IgnoreIfValue("NULL")) { NodeType = NonTerminalType.COLUMN_NULL },
                        new DecoratorFormattingRule(FormattingRules.IgnoreIfValue("WITHOUT TIME ZONE")) { NodeType = NonTerminalType.COLUMN_DATATYPE_TIMEZONE },
                        new DecoratorFormattingRule(FormattingRules.IgnoreIfValue("WITHOUT OIDS")) { NodeType = NonTerminalType.TABLE_OIDS },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.CREATE_TABLE },
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "," },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropCreateFunction. The doubled NewLine on CREATE_FUNCTION
        /// comes first, then Concat on FUNCTION_NAME, doubled NewLine on COMMENT and
        /// FUNCTION_OWNER, and plain NewLine on the language, volatility, configuration parameter,
        /// cost, rows and parallel nodes. Unlike CreateFunctionFormatter it has no
        /// FUNCTION_PRIVILEGE or FUNCTION_PRIVILEGES rules.
        /// </summary>
        public static Formatter DropCreateFunctionFormatter
        {
            get
            {
                // The value rules are a flagless comma plus STRICT, LEAKPROOF, SECURITY DEFINER
                // and WINDOW, each with NewLine only and Indent left at its default. SECURITY
                // DEFINER is a single two-word entry. CreateFunctionFormatter and
                // AlterFunctionFormatter carry the same four-plus-comma list.
                return new Formatter(StatementType.DropCreateFunction,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.CREATE_FUNCTION},
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.FUNCTION_NAME},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.COMMENT},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.FUNCTION_OWNER},
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_LANGUAGE),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_VOLATILITY),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_CONFIGURATION_PARAMETER),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_COST),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_ROWS),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_PARALLEL),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "," },
                        new ValueFormattingRule { Value = "STRICT", NewLine=true },
                        new ValueFormattingRule { Value = "LEAKPROOF", NewLine=true },
                        new ValueFormattingRule { Value = "SECURITY DEFINER", NewLine=true },
                        new ValueFormattingRule { Value = "WINDOW", NewLine=true },
                    }
                );
            }
        }
        /// <summary>
        /// Formatter for StatementType.CreateMaterializedView. MATERIALIZED_VIEW_NAME gets Concat.
        /// VIEW_QUERY, the same node type the plain view formatters use, gets NewLineIndent, and
        /// OBJECT_OWNER gets the doubled NewLine decorator.
        /// </summary>
        public static Formatter CreateMaterializedViewFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateMaterializedView,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.MATERIALIZED_VIEW_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.VIEW_QUERY),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateTrigger. Concat is keyed on TRIGGER_TABLE rather than
        /// a name node. The when, for-each, execute, action-condition and referencing-table nodes
        /// get NewLineIndent. TRIGGER_ENABLED gets the doubled NewLine decorator.
        /// </summary>
        public static Formatter CreateTriggerFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateTrigger,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TRIGGER_TABLE},
                        FormattingRules.NewLineIndent(NonTerminalType.TRIGGER_WHEN),
                        FormattingRules.NewLineIndent(NonTerminalType.TRIGGER_FOR_EACH),
                        FormattingRules.NewLineIndent(NonTerminalType.TRIGGER_EXECUTE),
                        FormattingRules.NewLineIndent(NonTerminalType.TRIGGER_ACTION_CONDITION),
                        FormattingRules.NewLineIndent(NonTerminalType.TRIGGER_REFERENCING_TABLE),
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.TRIGGER_ENABLED },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateFunction. FUNCTION_NAME gets Concat, and COMMENT and
        /// FUNCTION_OWNER get the doubled NewLine decorator. Eight function clause nodes, including
        /// FUNCTION_PRIVILEGE and FUNCTION_PRIVILEGES, get plain NewLine.
        /// </summary>
        public static Formatter CreateFunctionFormatter
        {
            get
            {
                // The privilege rules are the difference from AlterFunctionFormatter and
                // DropCreateFunctionFormatter. Everything else in the node list and the whole
                // value list match those two formatters, so shared changes have to be made three
                // times.
                return new Formatter(StatementType.CreateFunction,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.FUNCTION_NAME},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.COMMENT},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.FUNCTION_OWNER},
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_LANGUAGE),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_VOLATILITY),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_PRIVILEGE),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_PRIVILEGES),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_CONFIGURATION_PARAMETER),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_COST),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_ROWS),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_PARALLEL),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "," },
                        new ValueFormattingRule { Value = "STRICT", NewLine=true },
                        new ValueFormattingRule { Value = "LEAKPROOF", NewLine=true },
                        new ValueFormattingRule { Value = "SECURITY DEFINER", NewLine=true },
                        new ValueFormattingRule { Value = "WINDOW", NewLine=true },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropTable. Its only rule is Concat on TABLE_NAME, and no
        /// value-rule list is passed.
        /// </summary>
        public static Formatter DropTableFormatter
        {
            get
            {
                return new Formatter(StatementType.DropTable,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropFunction, built with the same single Concat rule as
        /// DropTableFormatter and no value rules.
        /// </summary>
        public static Formatter DropFunctionFormatter
        {
            get
            {
                return new Formatter(StatementType.DropFunction,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                    }
                );
            }
        }

        /// <summary>
        /// Holds a single Trim rule for COMMENT nodes. It is created once when the class
        /// initializes, and the same list object is handed to ProgressNoticeFormatter,
        /// SchemaCompleteFormatter, MigrationCompleteFormatter and ReorderTableColumnsFormatter.
        /// readonly only stops the field from being reassigned, not the list from being edited, so
        /// any rule added or removed here changes all four formatters together.
        /// </summary>
        private static readonly List<IFormattingRule> ProgressNoticeRules = new List<IFormattingRule>()
        {
            new DecoratorFormattingRule(FormattingRules.Trim){NodeType = NonTerminalType.COMMENT}
        };

        /// <summary>
        /// Formatter for StatementType.ProgressNotice that uses the shared ProgressNoticeRules list
        /// instead of building its own, and passes no value rules.
        /// </summary>
        public static Formatter ProgressNoticeFormatter
        {
            get
            {
                return new Formatter(StatementType.ProgressNotice, FormatterFactory.ProgressNoticeRules);
            }
        }

        /// <summary>
        /// Formatter for StatementType.SchemaComplete, sharing ProgressNoticeRules with the
        /// progress notice formatter.
        /// </summary>
        public static Formatter SchemaCompleteFormatter
        {
            get
            {
                return new Formatter(StatementType.SchemaComplete, FormatterFactory.ProgressNoticeRules);
            }
        }

        /// <summary>
        /// Formatter for StatementType.MigrationComplete, also built on the shared
        /// ProgressNoticeRules list.
        /// </summary>
        public static Formatter MigrationCompleteFormatter
        {
            get
            {
                return new Formatter(StatementType.MigrationComplete, FormatterFactory.ProgressNoticeRules);
            }
        }

        /// <summary>
        /// Formatter for StatementType.ReorderTableColumns. It uses the notice rule list rather
        /// than any table rules, so its only node rule is Trim on COMMENT.
        /// </summary>
        public static Formatter ReorderTableColumnsFormatter
        {
            get
            {
                return new Formatter(StatementType.ReorderTableColumns, FormatterFactory.ProgressNoticeRules);
            }
        }

        /// <summary>
        /// Formatter for StatementType.AnyStatement. Its only node rule is the doubled NewLine
        /// decorator on OBJECT_OWNER, and no value rules are passed.
        /// </summary>
        public static Formatter DefaultFormatter
        {
            get
            {
                return new Formatter(StatementType.AnyStatement, new List<IFormattingRule> { 
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.OBJECT_OWNER },
            });
            }
        }

        /// <summary>
        /// Formatter for StatementType.RefreshMaterializedView built with the single-argument
        /// constructor, so it is given no rule lists at all.
        /// </summary>
        public static Formatter RefreshMaterializedViewFormatter
        {
            get
            {
                return new Formatter(StatementType.RefreshMaterializedView);
            }
        }

        /// <summary>
        /// Formatter for StatementType.CreateOrReplaceFunction. Its node and value rules equal
        /// CreateFunctionFormatter's without the two function privilege rules. They also equal
        /// DropCreateFunctionFormatter's without the leading CREATE_FUNCTION rule.
        /// </summary>
        public static Formatter AlterFunctionFormatter
        {
            get
            {
                return new Formatter(StatementType.CreateOrReplaceFunction,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.FUNCTION_NAME},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.COMMENT},
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)){NodeType = NonTerminalType.FUNCTION_OWNER},
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_LANGUAGE),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_VOLATILITY),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_CONFIGURATION_PARAMETER),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_COST),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_ROWS),
                        FormattingRules.NewLine(NonTerminalType.FUNCTION_PARALLEL),
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "," },
                        new ValueFormattingRule { Value = "STRICT", NewLine=true },
                        new ValueFormattingRule { Value = "LEAKPROOF", NewLine=true },
                        new ValueFormattingRule { Value = "SECURITY DEFINER", NewLine=true },
                        new ValueFormattingRule { Value = "WINDOW", NewLine=true },
                    }
                );
            }
        }


        /// <summary>
        /// Formatter for StatementType.AlterTableOids. TABLE_NAME gets Concat, and a literal SET
        /// value rule sets NewLine and Indent. AlterTableTablespaceFormatter is built with exactly
        /// the same two rules.
        /// </summary>
        public static Formatter AlterTableOidsFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterTableOids,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME}
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "SET", NewLine=true, Indent=true }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableOwner. TABLE_NAME gets Concat, and the literal TO
        /// is a value rule with NewLine and Indent set.
        /// </summary>
        public static Formatter AlterTableOwner
        {
            get
            {
                return new Formatter(StatementType.AlterTableOwner,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME}
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "TO", NewLine=true, Indent=true }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableClusteredOnIndex. TABLE_CLUSTER_ON gets
        /// NewLineIndent here, while TableFormatter gives the same node type the doubled NewLine
        /// decorator. The rule applied depends on which formatter handles the statement.
        /// </summary>
        public static Formatter AlterTableCluster
        {
            get
            {
                return new Formatter(StatementType.AlterTableClusteredOnIndex,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.TABLE_CLUSTER_ON)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnDatatype. It follows the two-rule pattern shared
        /// by the column alter formatters: Concat on TABLE_NAME, then NewLineIndent on the one node
        /// that carries the change, here ALTER_COLUMN_DATATYPE.
        /// </summary>
        public static Formatter AlterTableColumnsDatatype
        {
            get
            {
                return new Formatter(StatementType.AlterColumnDatatype,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_COLUMN_DATATYPE)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnDefault, with Concat on TABLE_NAME and
        /// NewLineIndent on ALTER_COLUMN_DEFAULT.
        /// </summary>
        public static Formatter AlterTableColumnsDefault
        {
            get
            {
                return new Formatter(StatementType.AlterColumnDefault,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_COLUMN_DEFAULT)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnStatistics, with Concat on TABLE_NAME and
        /// NewLineIndent on ALTER_COLUMN_STATISTICS.
        /// </summary>
        public static Formatter AlterTableColumnsStatistics
        {
            get
            {
                return new Formatter(StatementType.AlterColumnStatistics,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_COLUMN_STATISTICS)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableInherit, with Concat on TABLE_NAME and
        /// NewLineIndent on ALTER_TABLE_INHERIT.
        /// </summary>
        public static Formatter AlterTableInherit
        {
            get
            {
                return new Formatter(StatementType.AlterTableInherit,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_TABLE_INHERIT)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableNoInherit, built with the same two node rules as
        /// AlterTableInherit. Only the statement type differs.
        /// </summary>
        public static Formatter AlterTableNoInherit
        {
            get
            {
                return new Formatter(StatementType.AlterTableNoInherit,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_TABLE_INHERIT)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnStorage, with Concat on TABLE_NAME and
        /// NewLineIndent on ALTER_COLUMN_STORAGE.
        /// </summary>
        public static Formatter AlterTableColumnsStorage
        {
            get
            {
                return new Formatter(StatementType.AlterColumnStorage,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_COLUMN_STORAGE)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableRowLevelSecurityEnabled. TABLE_NAME gets Concat,
        /// and the literals ENABLE and DISABLE are value rules, each with NewLine and Indent set.
        /// </summary>
        public static Formatter AlterTableRLSEnabled
        {
            get
            {
                return new Formatter(StatementType.AlterTableRowLevelSecurityEnabled,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "ENABLE", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "DISABLE", NewLine=true, Indent=true }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableRowLevelSecurityForced. TABLE_NAME gets Concat. NO
        /// FORCE, as one two-word entry, and FORCE are separate value rules, each with NewLine and
        /// Indent set.
        /// </summary>
        public static Formatter AlterTableRLSForced
        {
            get
            {
                return new Formatter(StatementType.AlterTableRowLevelSecurityForced,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "NO FORCE", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "FORCE", NewLine=true, Indent=true }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterColumnNullability, with Concat on TABLE_NAME and
        /// NewLineIndent on ALTER_COLUMN_NULL.
        /// </summary>
        public static Formatter AlterTableColumnsNullability
        {
            get
            {
                return new Formatter(StatementType.AlterColumnNullability,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME},
                        FormattingRules.NewLineIndent(NonTerminalType.ALTER_COLUMN_NULL)
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.ObjectComment. Concat is keyed on TABLE_NAME, and the
        /// literal IS is a value rule with NewLine and Indent set.
        /// </summary>
        public static Formatter CommentOnObjectFormatter
        {
            get
            {
                return new Formatter(StatementType.ObjectComment,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME}
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "IS", NewLine=true, Indent=true }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterTableTablespace, with the same Concat on TABLE_NAME and
        /// SET value rule as AlterTableOidsFormatter.
        /// </summary>
        public static Formatter AlterTableTablespaceFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterTableTablespace,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat){NodeType = NonTerminalType.TABLE_NAME}
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "SET", NewLine=true, Indent=true }
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AddColumn. TABLE_NAME gets Concat, and COLUMN_COMMENTS gets
        /// the doubled NewLine decorator, where TableFormatter gives that node plain NewLine. The
        /// value rules are a literal ADD with NewLine and Indent set, and a flagless comma.
        /// </summary>
        public static Formatter AddColumnFormatter
        {
            get
            {
                return new Formatter(StatementType.AddColumn,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME },
                        new DecoratorFormattingRule(FormattingRules.NewLine, new DecoratorFormattingRule(FormattingRules.NewLine)) { NodeType = NonTerminalType.COLUMN_COMMENTS }
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "ADD", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "," },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AddUniqueConstraint. It has Concat on TABLE_NAME and the
        /// same ADD and comma value rules as AddColumnFormatter, but no COLUMN_COMMENTS rule.
        /// </summary>
        public static Formatter AddUniqueConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.AddUniqueConstraint,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME }
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "ADD", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "," },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AddCheckConstraint, with rules identical to
        /// AddUniqueConstraintFormatter.
        /// </summary>
        public static Formatter AddCheckConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.AddCheckConstraint,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME }
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "ADD", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "," },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterUniqueConstraint. It has no node rules and the DROP,
        /// ADD and comma value rules that the other alter-constraint formatters use, with keyword
        /// texts taken from KeyWords display names.
        /// </summary>
        public static Formatter AlterUniqueConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterUniqueConstraint,
                    new List<IFormattingRule>
                    {

                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value=KeyWords.DROP.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value=KeyWords.ADD.DisplayName, NewLine=true, Indent=true },
                        new ValueFormattingRule { Value="," },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.AddForeignKeyConstraint, with rules identical to the unique
        /// and check add-constraint formatters.
        /// </summary>
        public static Formatter AddFkConstraintFormatter
        {
            get
            {
                return new Formatter(StatementType.AddForeignKeyConstraint,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME }
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "ADD", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "," },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.DropColumn. TABLE_NAME gets Concat. DROP is written as a
        /// string literal, while the drop-constraint formatters read it from
        /// KeyWords.DROP.DisplayName. It sets NewLine and Indent and sits beside a flagless comma.
        /// </summary>
        public static Formatter DropColumnFormatter
        {
            get
            {
                return new Formatter(StatementType.DropColumn,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Concat) { NodeType = NonTerminalType.TABLE_NAME }
                    },
                    new List<ValueFormattingRule>
                    {
                        new ValueFormattingRule { Value = "DROP", NewLine=true, Indent=true },
                        new ValueFormattingRule { Value = "," },
                    }
                );
            }
        }

        /// <summary>
        /// Formatter for StatementType.AlterDatabaseTablespace built with the single-argument
        /// constructor, so no node or value rules are supplied.
        /// </summary>
        public static Formatter AlterDatabaseTablespaceFormatter
        {
            get
            {
                return new Formatter(StatementType.AlterDatabaseTablespace);
            }
        }
        /// <summary>
        /// Formatter for StatementType.BeginTransaction whose only rule is Trim on the
        /// BEGIN_TRANSACTION node.
        /// </summary>
        public static Formatter BeginTransactionFormatter
        {
            get
            {
                return new Formatter(StatementType.BeginTransaction,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Trim) { NodeType = NonTerminalType.BEGIN_TRANSACTION },
                    });
            }
        }

        /// <summary>
        /// Formatter for StatementType.CommitTransaction whose only rule is Trim on the
        /// COMMIT_TRANSACTION node.
        /// </summary>
        public static Formatter CommitTransactionFormatter
        {
            get
            {
                return new Formatter(StatementType.CommitTransaction,
                    new List<IFormattingRule>
                    {
                        new DecoratorFormattingRule(FormattingRules.Trim) { NodeType = NonTerminalType.COMMIT_TRANSACTION },
                    });
            }
        }

        /// <summary>
        /// A method rather than a property, so callers invoke it with parentheses. Like the
        /// properties, it returns a new Formatter on each call. The formatter is for
        /// StatementType.CreateDatabase, with nine NewLineIndent node rules covering the database
        /// options, owner, encoding, tablespace, ctype, collation, connection limit,
        /// allow-connections and is-template nodes, and no value rules.
        /// </summary>
        public static Formatter GetDatabaseFormatter()
        {
            return new Formatter(StatementType.CreateDatabase,
                new List<IFormattingRule>
                {
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_OPTIONS),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_OWNER),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_ENCODING),
                    FormattingRules.NewLineIndent(NonTerminalType.Database_TABLESPACE),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_CTYPE),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_COLLATION),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_CONNECTION_LIMIT),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_ALLOW_CONNECTIONS),
                    FormattingRules.NewLineIndent(NonTerminalType.DATABASE_IS_TEMPLATE),
                });
        }
    }
}
