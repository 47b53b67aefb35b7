namespace CyraRel.BusinessDesktop
{
    using RalsaZo.Models.Sync;
    using CyraRel.DataAccess;
    using CyraRel.Models;

    /// <summary>
    /// Represents a class Database for All Database Methods
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Represents instance of database configuration
        /// </summary>
        private DatabaseConfig databaseConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class
        /// </summary>
        /// <param name="databaseConfig">Database configuration values</param>
        public Database(DatabaseConfig databaseConfig)
        {
            // The configuration is kept and each call opens its own transaction, so no connection
            // is held between calls.
            this.databaseConfig = databaseConfig;
        }

        ///<summary>
        ///Create new database
        ///</summary>
        public void CreateNewDatabase()
        {
            DatabaseFile databaseFile = new DatabaseFile(this.databaseConfig);
            // Passing true builds a new database file rather than only checking the existing one.
            databaseFile.Prepare(recreate: true);
        }

        ///<summary>
        ///Generates the database snapshot file
        ///</summary>
        ///<returns>Snapshot file path</returns>
        public string GenerateDatabaseSnapShot()
        {
            string snapShotFilePath = null;
                // The snapshot is produced inside a transaction so it reads one consistent state
                // of the database.
                using (DatabaseTransaction databaseTransaction = new DatabaseTransaction(this.databaseConfig))
                {
                    DataAccess.Database database = new DataAccess.Database(databaseTransaction);
                    snapShotFilePath = database.GenerateDatabaseSnapShot();

                    // Commit runs only after the snapshot path is obtained; if generation throws,
                    // disposal ends the transaction without committing.
                    databaseTransaction.Commit();
                }

            // Stays null only if the data layer returns null, since an exception leaves the method
            // before this line.
            return snapShotFilePath;
        }

        /// <summary>
        ///     Checks the database structure
        /// </summary>
        public void CheckDatabaseStructure()
        {
            DatabaseFile databaseFile = new DatabaseFile(this.databaseConfig);
            // Passing false checks the existing structure instead of creating a new database.
            databaseFile.Prepare(recreate: false);
        }

        /// <summary> Gets the structure of the given table.</summary>
        /// <param name="tableName">The table name.</param>
        /// <returns>A TableStructure object</returns>
        public TableStructure GetTableStructure(string tableName)
        {
            // Table structure
            TableStructure tableStructure = null;

            // Execute the business in a transaction
            using (DatabaseTransaction databaseTransaction = new DatabaseTransaction(this.databaseConfig))
            {
                DataAccess.Database databaseDataAccess = new DataAccess.Database(databaseTransaction);
                // The table name is passed through unchanged; no check for null or empty is made
                // here.
                tableStructure = databaseDataAccess.GetTableStructure(tableName);
               
                databaseTransaction.Commit();
            }

            // Return the result
            return tableStructure;
        }
    }
}
