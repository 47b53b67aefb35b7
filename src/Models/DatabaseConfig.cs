/*
 * Resolves the SQLite database file for an installation domain under the Database folder beside
 * the executing assembly, and builds its connection string. CreateFromBaseRequest checks a
 * request's installation fields before building one.
 */
using System;

namespace CyraRel.Models
{
    /// <summary>
    /// Configuration object that will be used to start the database connection.
    /// </summary>
    public class DatabaseConfig
    {
        public string ConnectionString { get; private set; }
        public string FilePath { get; private set; }
        public string FullDomain { get; private set; }
        /// <summary>
        /// Initialized before the constructor body runs, so the default file name and the password
        /// are already available there.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public DatabaseConfig(string fullInstallationDomain, string fileName)
        {
            // A null or empty name falls back to the configured SQLite file name.
            if (String.IsNullOrEmpty(fileName))
                fileName = appGlobalConfiguration.SQLITE_FILE_NAME;

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var filePath = RalsaZo.Library.IO.GetFullPathFromRelative(assembly, $"Database\\{fullInstallationDomain}\\{fileName}", false);

            // The trailing separator is trimmed and then added back, so the prefix test matches
            // only paths inside the folder and not a sibling folder such as Database2.
            var databaseFolder = System.IO.Path.GetFullPath(RalsaZo.Library.IO.GetFullPathFromRelative(assembly, "Database", false))
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;

            // Rejects domains that resolve outside the folder. For example, a domain of ..\other
            // yields Database\..\other\file, which resolves beside Database and throws.
            if (!System.IO.Path.GetFullPath(filePath).StartsWith(databaseFolder, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(String.Format("Parâmetro \"fullInstallationDomain\" inválido"));

            FilePath = filePath;
            ConnectionString = $"Data Source={FilePath};Version=3;Password={appGlobalConfiguration.SQLITE_PASSWORD};";
            FullDomain = fullInstallationDomain;
        }

        public static DatabaseConfig CreateFromBaseRequest(BaseRequest request)
        {
            // All three fields are required, though only fullInstallationDomain reaches the path.
            if (request.installId == 0)
                throw new InvalidOperationException(String.Format("Parâmetro \"installID\" não fornecido no Request"));

            if (String.IsNullOrEmpty(request.installationDomain))
                throw new InvalidOperationException(String.Format("Parâmetro \"installationDomain\" não fornecido no Request"));

            if (String.IsNullOrEmpty(request.fullInstallationDomain))
                throw new InvalidOperationException(String.Format("Parâmetro \"fullInstallationDomain\" não fornecido no Request"));

            var result = new DatabaseConfig(request.fullInstallationDomain, null);
            return result;
        }
    }
}
