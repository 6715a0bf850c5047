/*
 * Creates a new PgCompareContext on each Create call from the options captured at construction, so
 * callers never share a context instance.
 */
using Microsoft.EntityFrameworkCore;
using DraraVia.Models;

namespace DraraVia.Controllers
{
    public class DbContextCreator : IDbContextCreator
    {
        private readonly DbContextOptions<PgCompareContext> m_Options;

        public DbContextCreator(DbContextOptions<PgCompareContext> options)
        {
            m_Options = options;
        }

        public PgCompareContext Create()
        {
            return new PgCompareContext(m_Options);
        }
    }
}
