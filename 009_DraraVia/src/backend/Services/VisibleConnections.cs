using System.Collections.Generic;
using System.Linq;
using DraraVia.Models;

namespace DraraVia.Services
{
    /// <summary>
    /// Connections that should appear in dropdowns elsewhere in the app: every connection
    /// except those referenced only by sample projects.
    /// </summary>
    public static class VisibleConnections
    {
        public static List<ConnectionDetails> List(PgCompareContext db)
        {
            var projects = db.Projects
                .Select(p => new { p.IsSample, p.XConnectionId, p.YConnectionId })
                .ToList();
            // A connection used by any real project stays visible even when samples also use it.
            var referencedByReal = projects
                .Where(p => !p.IsSample)
                .SelectMany(p => new[] { p.XConnectionId, p.YConnectionId })
                .ToHashSet();
            // Except also drops duplicates, so a connection shared by two samples appears once.
            var sampleOnly = projects
                .Where(p => p.IsSample)
                .SelectMany(p => new[] { p.XConnectionId, p.YConnectionId })
                .Except(referencedByReal)
                .ToList();
            // Connections referenced by no project at all are kept.
            return db.ConnectionDetails
                .Where(c => !sampleOnly.Contains(c.Id))
                .ToList();
        }
    }
}
