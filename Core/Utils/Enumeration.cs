/*
 * Gives a class T a fixed set of named values, each held in a public static field of T with a
 * number and a display name. GetAll finds them by reflection, and Parse looks one up by exact
 * display name, throwing when none matches. Equality and hashing go by the number alone. The
 * static two-parameter class does the same lookup but returns null.
 */
using System.Reflection;

namespace Utils
{
    public abstract class Enumeration<T> : IEquatable<Enumeration<T>> where T : Enumeration<T>
    {
        protected Enumeration(int value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public int Value { get; }
        public string DisplayName { get; }

        /// <summary>
        /// Only fields declared on T itself whose type is exactly T are read; fields declared on a
        /// base type or typed as a subclass are skipped.
        /// </summary>
        public static IEnumerable<T> GetAll() =>
            typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(T))
                .Select(f => (T)f.GetValue(null));

        public static T Parse(string displayName) =>
            GetAll().FirstOrDefault(e => e.DisplayName == displayName)
            ?? throw new ArgumentException($"'{displayName}' is not a valid {typeof(T).Name}");

        /// <summary>
        /// Two values with the same number but different display names count as equal.
        /// </summary>
        public bool Equals(Enumeration<T> other) => other is not null && Value == other.Value;
        public override bool Equals(object obj) => obj is Enumeration<T> other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => DisplayName;

        public static bool operator ==(Enumeration<T> left, Enumeration<T> right) =>
            left is null ? right is null : left.Equals(right);

        public static bool operator !=(Enumeration<T> left, Enumeration<T> right) => !(left == right);
    }

    public static class Enumeration<T, TValue> where T : Enumeration<T>
    {
        // Null for a name that is no value of T: differences carry property names of every kind.
        public static T Parse(string displayName) => Enumeration<T>.GetAll().FirstOrDefault(e => e.DisplayName == displayName);
    }
}
