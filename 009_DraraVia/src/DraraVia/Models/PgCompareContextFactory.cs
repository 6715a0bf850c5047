/*
 * Gives Entity Framework Core design-time tooling a context backed by an in-memory SQLite
 * database, so that no real server is needed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace DraraVia.Models;

public class PgCompareContextFactory : IDesignTimeDbContextFactory<PgCompareContext>
{
	public PgCompareContext CreateDbContext(string[] args)
	{
		var optionsBuilder = new DbContextOptionsBuilder<PgCompareContext>();
		optionsBuilder.UseSqlite("Data Source=:memory:");
		return new PgCompareContext(optionsBuilder.Options);
	}
}
