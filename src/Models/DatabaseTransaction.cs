/*
 * Opens a SQLite connection and begins a transaction as soon as it is constructed. Callers run
 * commands under GetSqLiteTransaction and call Commit on success. Disposing rolls back anything
 * not committed and closes the connection.
 */
using System.Data.SQLite;

namespace CyraRel.Models
{
    /// <summary>
    /// Class used to determine if a database transaction was successfull or not and commits or rollback those changes.
    /// </summary>
    public class DatabaseTransaction : System.IDisposable
    {
        private DatabaseConfig databaseConfig;
        private SQLiteConnection sqLiteConnection;
        private SQLiteTransaction sqLiteTransaction;
        /// <summary>
        /// Stays false until Commit runs, and Dispose reads it to decide whether to roll back.
        /// </summary>
        private bool success = false;

        public DatabaseTransaction(DatabaseConfig databaseConfig)
        {
            this.databaseConfig = databaseConfig;

            sqLiteConnection = new SQLiteConnection(databaseConfig.ConnectionString);
            sqLiteConnection.Open();

            sqLiteTransaction = sqLiteConnection.BeginTransaction();
        }

        public SQLiteTransaction GetSqLiteTransaction()
        {
            return sqLiteTransaction;
        }

        public DatabaseConfig GetDatabaseConfig()
        {
            return databaseConfig;
        }

        public void Commit()
        {
            // The snapshot is written before the commit, while the transaction is still open.
            UtilsDesktop.WriteDatabaseSnapshotOnDebug(databaseConfig, this);

            success = true;
            sqLiteTransaction.Commit();
        }

        public void Dispose()
        {
            if (sqLiteConnection == null || sqLiteTransaction == null)
                return;

            // Reached without Commit, for example when an exception leaves a using block, so the
            // pending changes are undone.
            if (!success)
                sqLiteTransaction.Rollback();

            sqLiteConnection.Close();
        }
    }
}
