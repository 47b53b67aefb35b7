/*
 * Looks up users on the caller's transaction. It can return all users, users from a list of IDs,
 * or one user by number, short password, ID, login, or login and password together. Single-user
 * lookups take the first matching row through ExecuteFirstOrDefault. String arguments are placed
 * inside quoted SQL literals with each single quote doubled.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using static CyraRel.UtilsDesktop;
using RalsaZo.Utils;
using CyraRel.Models;
using RalsaZo.Models.Sync;

namespace CyraRel.DataAccess
{
    class User : BaseDataAccess
    {
        private DatabaseTransaction transaction;

        public User(DatabaseTransaction transaction)
        {
            this.transaction = transaction;
        }

        public List<RalsaZo.Models.Sync.User> ListUsers()
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users}";
            var users = ExecuteList<RalsaZo.Models.Sync.User>(transaction, sql);
            return users;
        }

        /// <summary>
        /// The IDs are joined with commas into the IN list, so [1, 2] becomes IN (1,2).
        /// </summary>
        public List<RalsaZo.Models.Sync.User> ListUsers(List<long> listIds)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users} WHERE ID IN ({ string.Join(",", listIds) })";
            var users = ExecuteList<RalsaZo.Models.Sync.User>(transaction, sql);
            return users;
        }

        public RalsaZo.Models.Sync.User GetUserByNumber(long number)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users} WHERE Number = {number}";

            var user = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.User>(this.transaction, sql);

            return user;
        }

        /// <summary>
        /// Each single quote in the value is doubled so it stays inside the literal; for example,
        /// O'Neil is written as 'O''Neil'.
        /// </summary>
        public RalsaZo.Models.Sync.User GetUserByShortPassword(string shortPassword)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users} WHERE ShortPassword = '{shortPassword?.Replace("'", "''")}'";

            var user = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.User>(this.transaction, sql);

            return user;
        }

        public RalsaZo.Models.Sync.User GetUser(long id)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users} WHERE ID = {id}";

            var user = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.User>(this.transaction, sql);

            return user;
        }

        /// <summary>
        /// The argument is compared to the Login column as given, with no transformation here, so
        /// it must already be in the stored form.
        /// </summary>
        public RalsaZo.Models.Sync.User GetUserByLoginEncrypted(string loginEncrypted)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users} WHERE Login = '{loginEncrypted?.Replace("'", "''")}'";

            var user = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.User>(this.transaction, sql);

            return user;
        }

        /// <summary>
        /// Login and password must both match in the same row, and each argument has its single
        /// quotes doubled in the same way.
        /// </summary>
        public RalsaZo.Models.Sync.User GetUserByLoginAndPasswordEncrypted(string loginEncrypted, string passwordEncrypted)
        {
            var sql = $@"SELECT * FROM {TablesEnum.Users} WHERE Login = '{loginEncrypted?.Replace("'", "''")}' AND Password = '{passwordEncrypted?.Replace("'", "''")}'";

            var user = this.ExecuteFirstOrDefault<RalsaZo.Models.Sync.User>(this.transaction, sql);

            return user;
        }
    }
}
