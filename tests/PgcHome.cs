/*
 * Points HOME, PGCOMPARE_DATA_FOLDER and the working directory at a fresh temporary directory for
 * the life of a derived fixture, then restores them and deletes it on Dispose. The old values are
 * captured by field initializers, which run before the constructor changes them. These settings
 * are process-wide, so two fixtures alive at once would overwrite each other.
 */
namespace Tests;

// pgc reads ~/.pgc, its data folder (licence) and the working directory: each test gets its own.
public abstract class PgcHome : IDisposable
{
    protected readonly string m_Dir;
    private readonly string m_OldDir = Directory.GetCurrentDirectory();
    private readonly string m_OldHome = Environment.GetEnvironmentVariable("HOME");
    private readonly string m_OldData = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER");

    protected PgcHome(string prefix)
    {
        m_Dir = Directory.CreateTempSubdirectory(prefix).FullName;
        Environment.SetEnvironmentVariable("HOME", m_Dir);
        Environment.SetEnvironmentVariable("PGCOMPARE_DATA_FOLDER", Path.Combine(m_Dir, "data"));
        Directory.SetCurrentDirectory(m_Dir);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(m_OldDir);
        Environment.SetEnvironmentVariable("HOME", m_OldHome);
        Environment.SetEnvironmentVariable("PGCOMPARE_DATA_FOLDER", m_OldData);
        Directory.Delete(m_Dir, true);
    }
}
