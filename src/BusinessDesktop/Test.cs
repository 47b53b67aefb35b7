/*
 * Runs a raw SQL statement against the local database in its own transaction and returns the
 * affected row count. An exception skips Commit, so nothing from a failed statement is kept.
 */
using CyraRel.DataAccess;
using CyraRel.Models;

namespace CyraRel.BusinessDesktop
{
    public class Test
    {
        private DatabaseConfig databaseConfig;

        public Test(DatabaseConfig databaseConfig)
        {
            this.databaseConfig = databaseConfig;
        }

        public int ExecuteNonQuery(string sql)
        {
            int rowsAffected = 0;

            using (var transaction = new DatabaseTransaction(databaseConfig))
            {
                var database = new DataAccess.Database(transaction);

                rowsAffected = database.ExecuteNonQuery(transaction, sql);

                transaction.Commit();
            }

            return rowsAffected;
        }
    }
}
