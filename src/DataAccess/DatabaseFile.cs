/*
 * Manages the SQLite file named by a DatabaseConfig. Prepare optionally deletes the file, creates
 * it when missing, then brings its schema in line through Database.CheckDatabaseStructure inside
 * one transaction. New files are password-protected with the configured SQLite password right
 * after creation.
 */
using RalsaZo.Models.Sync;
using RalsaZo.Utils;
using CyraRel.Models;
using CyraRel.Utils;
using System;
using System.Data.SQLite;
using System.IO;

namespace CyraRel.DataAccess
{
    class DatabaseFile
    {
        #region "Constructor"

        public DatabaseFile(CyraRel.Models.DatabaseConfig config)
        {
            databaseConfig = config;
        }

        #endregion

        #region "Fields"

        private DatabaseConfig databaseConfig;
        /// <summary>
        /// Read when the instance is constructed; supplies the password set on newly created files.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        #endregion

        #region "Methods"

        /// <summary>
        /// The file must exist before the transaction opens. Commit is reached only after the
        /// structure check finishes without throwing.
        /// </summary>
        public void Prepare(bool recreate = false)
        {
            if (recreate)
                DeleteDatabaseFile();

            if (!CheckIfDatabaseFileExists())
                CreateDatabaseFile();

            using (var transaction = new DatabaseTransaction(databaseConfig))
            {
                var database = new Database(transaction);
                database.CheckDatabaseStructure();

                transaction.Commit();
            }
        }

        public bool CheckIfDatabaseFileExists()
        {
            string path = databaseConfig.FilePath;
            return File.Exists(path);
        }

        public void DeleteDatabaseFile()
        {
            string path = databaseConfig.FilePath;
            if (File.Exists(path))
            {
                GC.Collect();
                File.Delete(path);
            }
        }

        /// <summary>
        /// Creates missing parent directories and an empty database file. It then opens the file
        /// with the configured connection string and sets the password, so later connections need
        /// that password.
        /// </summary>
        public void CreateDatabaseFile()
        {
            string path = databaseConfig.FilePath;
            FileInfo fileInfo = new FileInfo(path);
            if (!fileInfo.Directory.Exists)
                fileInfo.Directory.Create();

            SQLiteConnection.CreateFile(path);
            using (var connection = new SQLiteConnection(databaseConfig.ConnectionString))
            {
                connection.Open();
                connection.ChangePassword(this.appGlobalConfiguration.SQLITE_PASSWORD);
                connection.Close();
            }
        }
        #endregion
    }
}
