/*
 * Declares creating a new PgCompareContext for database access.
 */
using DraraVia.Models;

namespace DraraVia.Controllers;

public interface IDbContextCreator
{
    public PgCompareContext Create();
}
