/*
 * Builds a SQLite-backed PgCompareContext outside dependency injection. It picks the database file
 * the same way as the context registration in Startup: the environment-variable folder first, then
 * an existing roaming file, then the local folder.
 */
using Microsoft.EntityFrameworkCore;
using DraraVia.Models;
using System;
using System.IO;

namespace WebApplication1
{
    public class DbContextCreator : IDbContextCreator
    {
        /// <summary>
        /// Each call returns a new context that no container tracks, so the caller must dispose it.
        /// </summary>
        public PgCompareContext Create()
        {
            var optionsBuilder = new DbContextOptionsBuilder<PgCompareContext>();
            //Note that ApplicationData = C:\Users\{username}\AppData\Roaming
            //      LocalApplicationData = C:\Users\{username}\AppData\Local
            var applicationDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "PrivoTro", "privotro_7.db");
            var localApplicationDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "PrivoTro", "privotro_7.db");
            var environmentVariable = System.Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER");
            // A blank or unset PGCOMPARE_DATA_FOLDER gives an empty path here, which sends the
            // choice down the folder fallbacks below. When the variable is set, its folder is used
            // as given and no directory is created.
            var environmentPath = !string.IsNullOrWhiteSpace(environmentVariable) ? Path.Combine(environmentVariable, "privotro_7.db") : string.Empty;


            var path = string.Empty;
            if (string.IsNullOrWhiteSpace(environmentPath))
            {
                if (System.IO.File.Exists(applicationDataPath))
                {
                    path = applicationDataPath;
                }
                else
                {
                    // GetFolderPath returns an empty string when the local folder is unavailable,
                    // so the roaming path becomes the fallback. In either branch the parent
                    // directory is created so SQLite can create the file.
                    if (string.IsNullOrWhiteSpace(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)))
                    {
                        if (!System.IO.File.Exists(applicationDataPath))
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(applicationDataPath));//Ensure folder exists
                        path = applicationDataPath;
                    }
                    else
                    {
                        if (!System.IO.File.Exists(localApplicationDataPath))
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(localApplicationDataPath));//Ensure folder exists
                        path = localApplicationDataPath;
                    }
                }
            }
            else
            {
                path = environmentPath;
            }

            // Shared cache lets connections in this process share one cache, and Default Timeout
            // sets a 30-second default command timeout.
            optionsBuilder.UseSqlite($"Data Source = {path};Cache=Shared;Default Timeout=30");

            return new PgCompareContext(optionsBuilder.Options);
        }
    }
}
