/*
 * Applies a sync payload to the local database. ExecuteSync validates the request, decides whether
 * the database file is recreated, prepares the file and deserializes the SyncData JSON. Then, in
 * one transaction, it prunes local bar tab data on incremental syncs and passes the payload to
 * Database.SaveSyncData, returning its count as AffectedRecords.
 */
using RalsaZo.Models.Configuration;
using RalsaZo.Models.Sync;
using RalsaZo.Utils;
using CyraRel.DataAccess;
using CyraRel.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraRel.BusinessDesktop
{
    public class Sync
    {
        private DatabaseConfig databaseConfig;

        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public Sync(DatabaseConfig databaseConfig)
        {
            this.databaseConfig = databaseConfig;
        }

        /// <summary>
        /// When recreateOverrideValue is given, it replaces the default rule that the file is
        /// recreated only if it does not exist, so true forces a rebuild of an existing file.
        /// </summary>
        public SyncDesktopResponse ExecuteSync(SyncDesktopRequest request, bool? recreateOverrideValue = null)
        {
            SyncDesktopResponse response = new SyncDesktopResponse { success = true, message = "OK" };

            if (request.installId == 0)
            {
                return new SyncDesktopResponse { success = false, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, message = "Parâmetro \"InstallID\" não foi preenchido no Request" };
            }
            else if (String.IsNullOrEmpty(request.fullInstallationDomain))
            {
                return new SyncDesktopResponse { success = false, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, message = "Parâmetro \"fullInstallationDomain\" não foi preenchido no Request" };
            }
            else if (request.SyncData == null)
            {
                return new SyncDesktopResponse { success = false, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, message = "Parâmetro \"SyncData\" não foi preenchido no Request" };
            }

            var databaseFile = new DatabaseFile(this.databaseConfig);

            var databaseFileExists = databaseFile.CheckIfDatabaseFileExists();

            // An incremental sync needs an existing file, and unlike LogIn this response sets no
            // HttpStatusCode.
            if (!databaseFileExists && !request.IsSyncFull)
            {
                return new SyncDesktopResponse { success = false, SyncRequired = true, message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED };
            }

            var recreate = !databaseFileExists;
            if (recreateOverrideValue.HasValue)
            {
                recreate = (bool)recreateOverrideValue;
            }

            // Prepare runs before the JSON is parsed, so a malformed payload still leaves the file
            // prepared before the exception is thrown.
            databaseFile.Prepare(recreate);


            SyncData syncDataInfo = null;
            try
            {
                syncDataInfo = JsonHelper.Deserialize<SyncData>(request.SyncData);
            }
            catch (Exception ex)
            {
                string message = string.Format("Erro no método Sync do Desktop ao converter o json do SyncData recebido do PDV -- {0}", ex.Message);
                Utils.Log.WriteError(message, ex, System.Reflection.MethodBase.GetCurrentMethod(), request.SyncData);
                // Parse failures are logged with the raw payload and rethrown wrapped, rather than
                // returned as a failed response.
                throw new InvalidOperationException(message, ex);
            }



            // A recreated database has no local tabs to protect, so the pruning runs only when the
            // file is reused.
            var completeSync = recreate;

            using (var transaction = new DatabaseTransaction(this.databaseConfig))
            {
                if (!completeSync)
                {
                    List<int> barTabsWithConsumptionList = new DataAccess.BarTab(transaction).GetBarTabWithConsumption().Select(x => x.Number).ToList();

                    new DataAccess.BarTab(transaction).DeleteBarTabWithoutConsumption();
                    new DataAccess.BarTab(transaction).DeleteInactiveConsumptionItems();
                    new DataAccess.BarTab(transaction).DeleteInactiveConsumptions();

                    // Tab numbers captured before the deletions remove those incoming tabs, so
                    // local tabs with consumption are not overwritten: local 5 and 7 against
                    // incoming 5, 6, 7, 8 leave 6 and 8.
                    if (barTabsWithConsumptionList.Count() > 0)
                    {
                        var newBarTabs = syncDataInfo.BarTabs.Where(x => !barTabsWithConsumptionList.Contains(x.Number)).ToList();
                        syncDataInfo.BarTabs = newBarTabs;
                    }

                }

                var database = new DataAccess.Database(transaction);

                response.AffectedRecords = database.SaveSyncData(syncDataInfo, request.IsSyncFull, completeSync);

                transaction.Commit();
            }

            return response;
        }

    }
}
