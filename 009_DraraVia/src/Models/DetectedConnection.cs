namespace DraraVia.Models
{
    /// <summary>
    /// Represents a PostgreSQL connection auto-detected on the local machine.
    /// Passwords are included only when they were readable (e.g. from .pgpass).
    /// </summary>
    public class DetectedConnection
    {
        /// <summary>
        /// PgEnvironmentDetector.Detect reassigns this to the zero-based position after
        /// de-duplication, so it depends on what that scan found.
        /// </summary>
        public int Id { get; set; }

        /// <summary>Machine-readable source key: pg_service | env_vars | registry | pgpass | socket.</summary>
        public string Source { get; set; } = "";

        /// <summary>Human-readable provenance shown in the UI.</summary>
        public string SourceLabel { get; set; } = "";

        /// <summary>Pre-filled connection name, e.g. "myservice", "PostgreSQL 16 (Local)".</summary>
        public string SuggestedName { get; set; } = "";

        public string Host     { get; set; } = "";
        /// <summary>
        /// Kept as text and copied in unvalidated by every detector, so it may hold any string.
        /// </summary>
        public string Port     { get; set; } = "5432";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Database { get; set; } = "";
    }
}
