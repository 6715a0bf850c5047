/*
 * Declares a factory method that supplies a PgCompareContext.
 */
using DraraVia.Models;

namespace WebApplication1;

public interface IDbContextCreator
{
    PgCompareContext Create();
}
