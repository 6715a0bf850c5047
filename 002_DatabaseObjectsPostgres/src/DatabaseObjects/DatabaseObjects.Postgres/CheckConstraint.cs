/*
 * Holds a check constraint. The row constructor copies a PgConstraint's flags and reduces its
 * definition to the bare expression through StripDefinition. The parameterless constructor leaves
 * every property at its default.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class CheckConstraint : ICheckConstraint
    {
        public CheckConstraint() { }

        public CheckConstraint(PgConstraint pgConstraint)
        {
            Name = pgConstraint.ConName;
            Oid = pgConstraint.Oid.Value;
            // ConNoInherit is inverted, so a NO INHERIT constraint gets CanBeInherited false.
            CanBeInherited = !pgConstraint.ConNoInherit;
            Deferrable = pgConstraint.ConDeferrable;
            InitiallyDeferred = pgConstraint.ConDeferred;
            Validated = pgConstraint.ConValidated;
            Expression = StripDefinition(pgConstraint.ConSrc);
        }

        public string Name { get; set; }
        public string SchemaName { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public bool Deferrable { get; set; }
        public bool InitiallyDeferred { get; set; }
        public bool Validated { get; set; }
        public string Expression { get; set; }
        public bool CanBeInherited { get; set; }

        // pg_get_constraintdef gives "CHECK (expr) [NO INHERIT] [NOT VALID]": keep the expression only,
        // as the writers add CHECK themselves.
        public static string StripDefinition(string definition)
        {
            // Null input becomes an empty string, so the result is never null.
            var expression = (definition ?? string.Empty).Trim();
            if (expression.StartsWith("CHECK ", StringComparison.OrdinalIgnoreCase))
            {
                expression = expression.Substring(6).Trim();
            }
            // Each suffix is stripped at most once, in this order. "CHECK ((x > 0)) NO INHERIT NOT
            // VALID" first becomes "((x > 0)) NO INHERIT" and then "((x > 0))", so the outer
            // parentheses stay. With the two suffixes in the opposite order, NOT VALID would
            // remain.
            foreach (var suffix in new[] { " NOT VALID", " NO INHERIT" })
            {
                if (expression.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    expression = expression.Substring(0, expression.Length - suffix.Length).TrimEnd();
                }
            }
            return expression;
        }
    }
}
