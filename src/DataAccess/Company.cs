/*
 * Lists every row of the company table on the constructor's transaction, mapped to the sync
 * Company model by matching column names to property names, with no filter or ordering.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;

using System.Collections.Generic;

namespace CyraRel.DataAccess
{
    internal class Company : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public Company(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.Company> ListCompanies()
        {
            string sql = string.Format("SELECT * FROM {0}", TablesEnum.Company);
            List<RalsaZo.Models.Sync.Company> ret = ExecuteList<RalsaZo.Models.Sync.Company>(transaction, sql);
            return ret;
        }
    }
}
