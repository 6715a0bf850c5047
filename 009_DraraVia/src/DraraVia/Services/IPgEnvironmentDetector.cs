using System.Collections.Generic;
using DraraVia.Models;

namespace DraraVia.Services;

/// <summary>
/// Reads machine state, so results can differ between calls and hosts.
/// </summary>
public interface IPgEnvironmentDetector
{
    // Returns the connections inferred on this machine from the stock PostgreSQL
    // install env vars, parsed from PGPASSFILE. Empty when no pgpass entries
    // for those host/ports exist.
    List<DetectedConnection> Detect();
}
