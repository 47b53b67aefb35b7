/*
 * Serves the desktop side of bar tab handling: it reads catalog and tab state, opens or extends a
 * tab's consumption, moves items between tabs, and takes a consumption through bill request,
 * payment, and close or cancel. Each request handler checks first, directly or through
 * TransferConsumptionItems, that the local database file exists, and answers with SyncRequired if
 * it does not. It then does its reads and writes inside one DatabaseTransaction and calls Commit
 * at the end. A tab is in use while its ConsumptionID is set. A consumption with an OperationID is
 * in payment, and one with a BillPrintDate is printed. Several writing handlers refuse to touch a
 * consumption in either state.
 */
using RalsaZo.Library;
using RalsaZo.Models.Sync;
using RalsaZo.Utils;
using CyraRel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CyraRel.BusinessDesktop
{
    /// <summary>
    /// Holds no per-request state beyond its two fields. Each handler builds fresh data-access
    /// objects over the transaction it opened. The private helpers at the end deal with child items
    /// that hang off a consumption item through ChildrenConsumptionItems and
    /// ParentConsumptionItemID.
    /// </summary>
    public class BarTab
    {
        /// <summary>
        /// Given to the constructor and used by every handler twice: once by DatabaseFile for the
        /// existence check and once by DatabaseTransaction. All calls on one instance therefore
        /// work against the same database.
        /// </summary>
        DatabaseConfig databaseConfig;
        /// <summary>
        /// Read once, when the instance is created, through the field initializer. The handlers use
        /// only its ERROR_SYNC_FULL_REQUIRED text, as the message of the sync-required response.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Stores the config without touching the database. Because the file check runs on every
        /// call, an instance built before the first sync starts answering normally once the
        /// database file appears.
        /// </summary>
        public BarTab(DatabaseConfig databaseConfig)
        {
            this.databaseConfig = databaseConfig;
        }

        /// <summary>
        /// Returns the catalog a client needs to show tabs and take orders: companies, item
        /// categories and notes, items, button groups, buttons, their printer mappings, grids and
        /// all bar tabs. Everything is read inside one transaction.
        /// </summary>
        public GetBarTabDataResponse GetBarTabData(GetBarTabDataRequest request)
        {
            GetBarTabDataResponse getBarTabDataResponse;
            // A missing database file means no data has been synced yet. The response flags
            // SyncRequired with BadRequest instead of returning empty lists, and every other
            // handler in this class answers the same way.
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())
            {
                getBarTabDataResponse = new GetBarTabDataResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            }
            else
            {
                GetBarTabDataResponse r = new GetBarTabDataResponse() { success = true, message = "OK" };
                using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
                {
                    // Each list comes from its own data-access object built on the shared
                    // transaction. No read depends on another, because each result goes straight
                    // into its own response field.
                    r.Companies = new DataAccess.Company(transaction).ListCompanies();
                    r.ItemCategories = new DataAccess.ItemCategory(transaction).ListItemCategories();
                    r.ItemCategoryNotes = new DataAccess.ItemCategoryNote(transaction).ListItemCategoryNotes();
                    r.Items = new DataAccess.Item(transaction).ListItems();
                    r.ButtonGroups = new DataAccess.ButtonGroup(transaction).ListButtonGroups();
                    r.Buttons = new DataAccess.Button(transaction).ListButtons();
                    r.ButtonItems = new DataAccess.ButtonItem(transaction).ListButtonItems();
                    r.ButtonGroupPrinters = new DataAccess.ButtonGroupPrinter(transaction).ListButtonGroupPrinters();
                    r.ButtonItemComboPrinters = new DataAccess.ButtonItemComboPrinter(transaction).ListButtonItemComboPrinters();
                    r.ButtonComboItemPrinters = new DataAccess.ButtonComboItemPrinter(transaction).ListButtonComboItemPrinters();

                    // BarTabChangeReasonList is read only when GetTableStructure finds that table.
                    // On a database without it, the field is set to null rather than to an empty
                    // list, so a caller can tell an absent table from an empty one.
                    if (new DataAccess.Database(transaction).GetTableStructure("BarTabChangeReasonList") != null)
                        r.BarTabChangeReason = new DataAccess.BarTabChangeReason(transaction).ListBarTabChangeReason();
                    else
                        r.BarTabChangeReason = null;

                    // Same presence check, for the per-tab printer mapping that SendConsumption
                    // also reads through ListBarTabPrintersOfBarTab.
                    if (new DataAccess.Database(transaction).GetTableStructure("BarTabPrinters") != null)
                        r.BarTabPrinters = new DataAccess.BarTabPrinter(transaction).ListBarTabPrinters();
                    else
                        r.BarTabPrinters = null;

                    r.Grids = new DataAccess.Grid(transaction).ListGrids();
                    r.BarTabs = new CyraRel.DataAccess.BarTab(transaction).ListBarTabs();
                    // Blanks ConsumptionOperationID only on the bar tab objects being returned. No
                    // update is issued, so the stored value stays as it is and only this response
                    // hides it.
                    r.BarTabs.ForEach(a => a.ConsumptionOperationID = null);
                    transaction.Commit();
                }
                getBarTabDataResponse = r;
            }
            return getBarTabDataResponse;
        }

        /// <summary>
        /// Resolves an attendant by user number and a bar tab by number. When the tab holds a
        /// consumption, it copies that consumption's operation, bill dates, block and alias into
        /// the response, so the client can see the tab's current state before ordering.
        /// </summary>
        public CheckBarTabNumberAndAttendantUserNumberResponse CheckBarTabNumberAndAttendantUserNumber(CheckBarTabNumberAndAttendantUserNumberRequest request)
        {
            var r = new CheckBarTabNumberAndAttendantUserNumberResponse() { success = true, message = "OK" };

            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())
                return new CheckBarTabNumberAndAttendantUserNumberResponse() { success = false, HttpStatusCode = HttpStatusCode.BadRequest, SyncRequired = true, message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED };

            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                // The attendant is checked before the tab. A request with both an unknown
                // attendant and an unknown tab therefore reports only ErrorAttendantUserInvalid.
                User user = new DataAccess.User(transaction).GetUserByNumber(request.AttendantUserNumber);
                if (user == null)
                    return new CheckBarTabNumberAndAttendantUserNumberResponse() { success = false, HttpStatusCode = HttpStatusCode.BadRequest, ErrorAttendantUserInvalid = true, message = string.Format("Garçom/Atendente {0} não encontrado.", request.AttendantUserNumber) };

                // User IDs are strings in the model. long.Parse turns this one into the numeric
                // AttendantUserID and throws FormatException if it is not a whole number.
                r.AttendantUserID = long.Parse(user.ID);
                r.AttendantUserNumber = user.Number;
                r.AttendantUserName = user.Name;

                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                if (barTab == null)
                    return new CheckBarTabNumberAndAttendantUserNumberResponse() { success = false, HttpStatusCode = HttpStatusCode.BadRequest, ErrorBarTabInvalid = true, message = string.Format("Mesa/Comanda {0} não encontrada", request.BarTabNumber) };

                // A free tab has a null ConsumptionID, which GetValueOrDefault turns into 0. A
                // value of 0 skips the consumption lookup, and the response reports ConsumptionID
                // 0 with a null ConsumptionOperationID.
                long consumptionID = barTab.ConsumptionID.GetValueOrDefault();
                r.BarTabID = long.Parse(barTab.ID);
                r.BarTabNumber = barTab.Number;
                r.ConsumptionID = consumptionID;
                r.ConsumptionOperationID = null;
                if (consumptionID != 0)
                {
                    Consumption consumption = new DataAccess.Consumption(transaction).GetConsumptionByID(consumptionID);
                    // If the tab points at a consumption that cannot be loaded, the response stays
                    // successful. It keeps the tab's ConsumptionID and a null OperationID, and
                    // leaves the bill dates, block and alias unset.
                    if (consumption != null)
                    {
                        r.ConsumptionID = consumption.ID;
                        r.ConsumptionOperationID = consumption.OperationID;
                        r.BillRequestDate = consumption.BillRequestDate;
                        r.BillPrintDate = consumption.BillPrintDate;
                        r.Block = consumption.Block;
                        r.ClientAlias = consumption.ClientAlias;
                    }
                }

                transaction.Commit();
                return r;
            }
        }

        /// <summary>
        /// Identifies an attendant from the short password alone. It returns the same three
        /// identity fields as CheckBarTabNumberAndAttendantUserNumber, with no bar tab involved.
        /// </summary>
        public CheckAttendantShortPasswordResponse CheckAttendantShortPassword(CheckAttendantShortPasswordRequest request)
        {
            var r = new CheckAttendantShortPasswordResponse() { success = true, message = "OK" };

            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new CheckAttendantShortPasswordResponse() { success = false, HttpStatusCode = HttpStatusCode.BadRequest, SyncRequired = true, message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED };
            
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                User user = new DataAccess.User(transaction).GetUserByShortPassword(request.ShortPassword);
                // No match is reported with ErrorAttendantUserInvalid. The message points the
                // operator to a sync when a user was created or changed recently.
                if (user == null)
                    return new CheckAttendantShortPasswordResponse() { success = false, HttpStatusCode = HttpStatusCode.BadRequest, ErrorAttendantUserInvalid = true, message = "Nenhum Garçom/Atendente encontrado com a senha informada. Se o usuário foi criado recentemente ou a senha foi alterada é necessário sincronizar o PDV que tem o CyraRel instalado" };

                r.AttendantUserID = long.Parse(user.ID);
                r.AttendantUserNumber = user.Number;
                r.AttendantUserName = user.Name;

                transaction.Commit();
                return r;
            }
        }

        /// <summary>
        /// Loads one consumption by ID and fills in display names: the start user, and for each
        /// item the user, attendant, mover and canceller, plus the item barcode and name. It uses
        /// two batched lookups (ListItems and ListUsers) instead of one query per item.
        /// </summary>
        public GetConsumptionResponse GetConsumption(GetConsumptionRequest request)
        {
            GetConsumptionResponse getConsumptionResponse;
            GetConsumptionResponse r = new GetConsumptionResponse()
            {
                success = true,
                message = "OK"
            };

            // A ConsumptionID of zero or less is rejected before any transaction is opened. A
            // positive ID that matches nothing is rejected inside the transaction, with the same
            // ErrorInvalidConsumption flag and message.
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())
                getConsumptionResponse = new GetConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            else if (request.ConsumptionID <= 0)
                getConsumptionResponse = new GetConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidConsumption = true,
                    message = string.Format("Consumo não encontrado (ID={0})", request.ConsumptionID)
                };

            else
            {

                using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
                {
                    Consumption consumption = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(request.ConsumptionID);
                    if (consumption == null)
                    {
                        return new GetConsumptionResponse()
                        {
                            success = false,
                            HttpStatusCode = HttpStatusCode.BadRequest,
                            ErrorInvalidConsumption = true,
                            message = string.Format("Consumo não encontrado (ID={0})", request.ConsumptionID)
                        };
                    }
                    // ItemID is stored as a string on each consumption item. It is parsed to long
                    // here, so a non-numeric ItemID throws FormatException before any lookup.
                    // Distinct keeps one entry per product even when that product was ordered
                    // several times.
                    List<long> itemIds = consumption.Items.Select(a => long.Parse(a.ItemID)).Distinct().ToList();

                    List<RalsaZo.Models.Sync.Item> items = new CyraRel.DataAccess.Item(transaction).ListItems(itemIds);

                    // Builds one list of every user the consumption refers to: item users,
                    // attendants, movers, cancellers and the start user. Example: items with
                    // UserID 5, 5, 7, attendant 7 and start user 9 give 5, 5, 7, 7, 9, which the
                    // final Distinct reduces to 5, 7, 9 for a single ListUsers call.
                    List<long> userIds = (from a in consumption.Items
                                          select a.UserID).ToList();
                    userIds.AddRange((from a in consumption.Items
                                      select a.AttendantUserID).Distinct().ToList());

                    userIds.AddRange(consumption.Items.Where(a => a.MovedUserID.HasValue).Select(a => a.MovedUserID.Value).Distinct().ToList());
                    userIds.AddRange(consumption.Items.Where(a => a.CanceledUserID.HasValue).Select(a => a.CanceledUserID.Value).Distinct().ToList());

                    userIds.Add(consumption.StartUserID);
                    userIds = userIds.Distinct().ToList();

                    List<RalsaZo.Models.Sync.User> users = new CyraRel.DataAccess.User(transaction).ListUsers(userIds);
                    // Model user IDs are strings, so each match compares against the ToString of
                    // the numeric ID. An unknown start user leaves StartUserName null through the
                    // null-conditional access.
                    consumption.StartUserName = (from a in users
                                                 where a.ID == consumption.StartUserID.ToString()
                                                 select a).FirstOrDefault()?.Name;

                    foreach (ConsumptionItem consumptionItem in consumption.Items)
                    {
                        // Names are matched in memory against the batched users list. UserName
                        // keeps its loaded value when no user matches. The attendant falls back to
                        // a text holding the raw ID, so it always gets a value, and mover and
                        // canceller get the same fallback whenever their ID is set.
                        RalsaZo.Models.Sync.User userOfConsumptionItem = (from a in users
                                                           where a.ID == consumptionItem.UserID.ToString()
                                                           select a).FirstOrDefault();
                        if (userOfConsumptionItem != null)
                            consumptionItem.UserName = userOfConsumptionItem.Name;
                        RalsaZo.Models.Sync.User userOfAttendantConsumptionItem = (from a in users
                                                           where a.ID == consumptionItem.AttendantUserID.ToString()
                                                           select a).FirstOrDefault();
                        if (userOfAttendantConsumptionItem != null)
                            consumptionItem.AttendantUserName = userOfAttendantConsumptionItem.Name;
                                else
                            consumptionItem.AttendantUserName = string.Format("Usuário: {0}", consumptionItem.AttendantUserID);
                        if (consumptionItem.MovedUserID.HasValue)
                        {
                            User userMovedBy = (from a in users
                                       where a.ID == consumptionItem.MovedUserID.Value.ToString()
                                       select a).FirstOrDefault();
                            if (userMovedBy != null)
                                consumptionItem.MovedUserName = userMovedBy.Name;
                            else
                                consumptionItem.MovedUserName = string.Format("Usuário: {0}", consumptionItem.MovedUserID.Value);
                        }
                        if (consumptionItem.CanceledUserID.HasValue)
                        {
                            User userCanceledBy = (from a in users
                                          where a.ID == consumptionItem.CanceledUserID.Value.ToString()
                                          select a).FirstOrDefault();
                            if (userCanceledBy != null)
                                consumptionItem.CanceledUserName = userCanceledBy.Name;
                            else
                                consumptionItem.CanceledUserName = string.Format("Usuário: {0}", consumptionItem.CanceledUserID.Value);
                        }
                        // Barcode and name are taken from the current item catalog when the
                        // product is found. Otherwise the values already on the consumption item
                        // are kept.
                        RalsaZo.Models.Sync.Item item = (from a in items
                                                           where a.ID == consumptionItem.ItemID.ToString()
                                                           select a).FirstOrDefault();
                        if (item != null)
                        {
                            consumptionItem.ItemBarcode = item.Barcode;
                            consumptionItem.ItemName = item.Name;
                        }
                    }
                    // The names filled in above exist only on the returned objects. Nothing in
                    // this method writes them back, so the commit has no enrichment to store.
                    r.Consumption = consumption;
                    transaction.Commit();
                    getConsumptionResponse = r;
                }
            }
            return getConsumptionResponse;

        }

        /// <summary>
        /// Returns every bar tab with its open consumption attached, plus occupancy counts. Each
        /// in-use tab makes its own GetConsumptionByID call, so the number of queries grows with
        /// the number of occupied tabs.
        /// </summary>
        public ListBarTabResponse ListBarTab(ListBarTabRequest request)
        {
            ListBarTabResponse listBarTabResponse;
            ListBarTabResponse r = new ListBarTabResponse()
            {
                success = true,
                message = "OK"
            };
            
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                listBarTabResponse = new ListBarTabResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            else
            {
                using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
                {
                    List<RalsaZo.Models.Sync.BarTab> barTabs = new CyraRel.DataAccess.BarTab(transaction).ListBarTabs();
                    foreach (RalsaZo.Models.Sync.BarTab barTab in barTabs)
                    {
                        if (barTab.ConsumptionID.HasValue)
                            barTab.Consumption = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.GetValueOrDefault());
                    }
                    // Occupancy depends on ConsumptionID alone. Example: 10 tabs, 3 of which hold
                    // an ID, give TotalQuantity 10, AvailableQuantity 7 and InUseQuantity 3. The
                    // last two always add up to the total.
                    r.TotalQuantity = barTabs.Count;
                    r.AvailableQuantity = barTabs.Where(a => a.ConsumptionID == null).Count();
                    r.InUseQuantity = barTabs.Where(a => a.ConsumptionID != null).Count();
                    r.BarTabs = barTabs;
                    transaction.Commit();
                    listBarTabResponse = r;
                }
            }
            return listBarTabResponse;
        }

        /// <summary>
        /// Returns one bar tab by number and, when it is in use, its consumption with the start
        /// user's name resolved. Tab number 0 passes the range check; only negative numbers are
        /// rejected before the lookup.
        /// </summary>
        public GetBarTabResponse GetBarTab(GetBarTabRequest request)
        {
            GetBarTabResponse r;
            GetBarTabResponse getBarTabResponse;
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())
            {
                getBarTabResponse = new GetBarTabResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            }
            else if (request.BarTabNumber < 0L)
            {
                getBarTabResponse = new GetBarTabResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTab = true,
                    message = string.Format("Comanda/Mesa {0} não cadastrada", request.BarTabNumber)
                };
            }
            else
            {
                r = new GetBarTabResponse()
                {
                    success = true,
                    message = "OK"
                };

                using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
                {
                    RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                    if (barTab == null)
                    {
                        getBarTabResponse = new GetBarTabResponse()
                        {
                            success = false,
                            HttpStatusCode = HttpStatusCode.BadRequest,
                            ErrorInvalidBarTab = true,
                            message = string.Format("Comanda/Mesa {0} não cadastrada", request.BarTabNumber)
                        };
                        return getBarTabResponse;
                    }
                    r.BarTab = barTab;
                    // Here a tab whose ConsumptionID points to nothing is reported as an error.
                    // CheckBarTabNumberAndAttendantUserNumber treats the same case as success.
                    if (barTab.ConsumptionID.HasValue)
                    {
                        Consumption consumption = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.Value);
                        if (consumption == null)
                        {
                            getBarTabResponse = new GetBarTabResponse()
                            {
                                success = false,
                                HttpStatusCode = HttpStatusCode.BadRequest,
                                message = string.Format("Consumo ID {0} na Mesa/Comanda {1} não encontrado", barTab.ConsumptionID, request.BarTabNumber)
                            };
                            return getBarTabResponse;
                        }
                        // A start user ID of 0 or less skips name resolution. Otherwise
                        // StartUserName is filled and StartUserID is replaced with that user's
                        // OperatorID. If no user matches, StartUserName becomes null and
                        // StartUserID becomes 1 through the ?? fallback, so the returned
                        // StartUserID is not the stored user ID.
                        if (consumption.StartUserID > 0L)
                        {
                            var userIDs = new List<long>();
                            userIDs.Add(consumption.StartUserID);
                            List<RalsaZo.Models.Sync.User> users = new CyraRel.DataAccess.User(transaction).ListUsers(userIDs);
                            User user = users.FirstOrDefault(a => a.ID == consumption.StartUserID.ToString());
                            consumption.StartUserName = user?.Name;
                            consumption.StartUserID = user?.OperatorID ?? 1;
                        }
                        r.Consumption = consumption;
                    }
                    transaction.Commit();
                    getBarTabResponse = r;
                }
            }
            return getBarTabResponse;
        }

        /// <summary>
        /// Order entry for a bar tab. It validates the tab and both users, then either opens a new
        /// consumption on a free tab or updates the open one. It saves new and changed items with
        /// their children, stores new events and commits. Only after that does it group the saved
        /// items by printer and send one print job per printer.
        /// </summary>
        public SendConsumptionResponse SendConsumption(SendConsumptionRequest request)
        {
            SendConsumptionResponse r = new SendConsumptionResponse()
            {
                success = true,
                message = "OK"
            };

            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new SendConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            // Range checks run before any transaction. The tab number must be at least 0, while
            // both user IDs must be at least 1. Each value is checked again against the database
            // below, so a well-formed but unknown ID fails with the same flag and message.
            if (request.BarTabNumber < 0L)            
                return new SendConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTab = true,
                    message = string.Format("Mesa/Comanda Número={0} não encontrada", request.BarTabNumber)
                };

            if (request.UserID < 1L)
                return new SendConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidUser = true,
                    message = string.Format("Usuário ID={0} não encontrada", request.UserID)
                };

            if (request.AttendantUserID < 1L)            
                return new SendConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidAttendant = true,
                    message = string.Format("Atendente ID={0} não encontrada", request.AttendantUserID)
                };

            // Collects every item saved in this call, in request order. It is the only input to
            // the printing step after Commit.
            List<ConsumptionItem> consumptionItemsToPrint = new List<ConsumptionItem>();
            List<ItemCategoryNote> itemCategoryNotes = new List<ItemCategoryNote>();
            // One timestamp for the whole call. A new consumption's StartDate, each new item's
            // Date and every print job's OrderDate all get this same value.
            DateTime now = DateTime.Now;
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                if (barTab == null)
                {
                    return new SendConsumptionResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTab = true, 
                        message = string.Format("Mesa/Comanda Número={0} não encontrada", request.BarTabNumber) 
                    };
                }
                
                User user = new DataAccess.User(transaction).GetUser(request.UserID);
                if (user == null)
                {
                    return new SendConsumptionResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidUser = true, 
                        message = string.Format("Usuário ID={0} não encontrada", request.UserID) 
                    };
                }
                User attendantUser = new DataAccess.User(transaction).GetUser(request.AttendantUserID);
                if (attendantUser == null)
                {
                    return new SendConsumptionResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidAttendant = true, 
                        message = string.Format("Atendente ID={0} não encontrada", request.AttendantUserID) 
                    };
                }

                // Category notes are loaded up front, and every print job receives the full list
                // alongside its own items.
                itemCategoryNotes = new DataAccess.ItemCategoryNote(transaction).ListItemCategoryNotes();
                List<int> printerNumbers = null;
                if (request.PrintConsumptionItems)
                    printerNumbers = new DataAccess.BarTabPrinter(transaction).ListBarTabPrintersOfBarTab(request.BarTabNumber).Select(x => x.PrinterNumber).ToList();
                RalsaZo.Models.Sync.Consumption c = null;                
                // A tab with no ConsumptionID is free. A new consumption is built from the request
                // and inserted, then c.ID is written into the tab, so the tab counts as in use
                // from then on.
                if (!barTab.ConsumptionID.HasValue)
                {
                    c = new RalsaZo.Models.Sync.Consumption();

                    c.ID = 0L;                    
                    c.StartDate = now;
                    c.StartUserID = request.AttendantUserID;
                    c.IsCanceled = false;
                    // A zero or negative ClientQuantity becomes 1 for a new consumption, while the
                    // open-consumption branch keeps the stored count instead. Example: 0 gives 1
                    // here, and 4 stays 4.
                    c.ClientQuantity = request.ClientQuantity > 0L ? request.ClientQuantity : 1L;
                    c.Items = request.Items;
                    c.IsCourtesy = request.IsCourtesy;
                    c.DeliveryTypeID = request.DeliveryTypeID;
                    c.Block = request.Block;
                    c.Events = request.Events;
                    c.ClientCpf = request.ClientCpf;
                    c.ClientCnpj = request.ClientCnpj;
                    c.ClientName = request.ClientName;
                    c.ClientAlias = request.ClientAlias;
                    c.ClientEmail = request.ClientEmail;

                    // A full Client object wins over the loose client fields. CPF, CNPJ, name and
                    // email are copied from it, while ClientAlias keeps the request value.
                    if (request.Client != null)
                    {
                        c.Client = request.Client;
                        c.ClientCpf = c.Client.CPF;
                        c.ClientCnpj = c.Client.CNPJ;
                        c.ClientName = c.Client.Name;
                        c.ClientEmail = c.Client.Email;
                    }

                    if (request.CourtesyLimit.HasValue)
                        c.CourtesyLimit = request.CourtesyLimit.Value;
                    if (request.BillRequestDate != null)
                        c.BillRequestDate = request.BillRequestDate.Value;
                    c.CourtesyUserID = request.CourtesyUserID;
                    c.ConsumptionLimit = request.ConsumptionLimit;
                    // The consumption stores the tab number as text, converted from the numeric
                    // request field.
                    c.BarTabNumber = request.BarTabNumber.ToString();

                    // The tab update below reads c.ID after this insert. c.ID starts at 0, as set
                    // above.
                    new DataAccess.Consumption(transaction).InsertConsumption(c);

                    barTab.ConsumptionID = c.ID;
                    new CyraRel.DataAccess.BarTab(transaction).UpdateBarTab(barTab);
                }
                else
                {
                    // An open consumption is reused. It must load, and it must be neither in
                    // payment (OperationID set) nor printed (BillPrintDate set). Either state
                    // blocks new items with its own message.
                    c = new DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.Value);    
                    if (c == null)
                    {
                        return new SendConsumptionResponse() 
                        { 
                            success = false, 
                            HttpStatusCode = HttpStatusCode.BadRequest, 
                            message = string.Format("Consumo (ConsumptionID={0}) da Mesa/Comanda {1} não encontrado", barTab.ConsumptionID.Value, request.BarTabNumber) 
                        };
                    }
                    if (c.OperationID != null)
                    {
                        return new SendConsumptionResponse() 
                        { 
                            success = false, 
                            HttpStatusCode = HttpStatusCode.BadRequest, 
                            message = string.Format("A conta da Mesa/Comanda {0} está em pagamento, não é possível adicionar mais itens", request.BarTabNumber) 
                        };
                    }
                    if (c.BillPrintDate != null)
                    {
                        return new SendConsumptionResponse() 
                        { 
                            success = false, 
                            HttpStatusCode = HttpStatusCode.BadRequest, 
                            message = string.Format("A conta da Mesa/Comanda {0} já foi impressa, não é possível adicionar mais itens", request.BarTabNumber) 
                        };
                    }

                    // Client fields are overwritten from the request even when the request leaves
                    // them null, so a caller that omits them clears the stored values. A Client
                    // object then overrides CPF, CNPJ, name and email, as in the new-consumption
                    // branch. ClientQuantity keeps the stored count when the request gives 0 or
                    // less.
                    if (request.Client != null)
                        c.Client = request.Client;
                    c.ClientCpf = request.ClientCpf;
                    c.ClientCnpj = request.ClientCnpj;
                    c.ClientName = request.ClientName;
                    c.ClientAlias = request.ClientAlias;
                    c.ClientEmail = request.ClientEmail;                
                    c.ClientQuantity = request.ClientQuantity > 0L ? request.ClientQuantity : c.ClientQuantity;

                    if (request.Client != null)
                    {
                        c.Client = request.Client;
                        c.ClientCpf = c.Client.CPF;
                        c.ClientCnpj = c.Client.CNPJ;
                        c.ClientName = c.Client.Name;
                        c.ClientEmail = c.Client.Email;
                    }

                    // Block is copied only when the Consumptions table has a Block column, and
                    // Events only when a ConsumptionEvents table exists. On a database lacking
                    // either, that assignment is skipped and the call goes on.
                    bool hasBlockField = new DataAccess.Database(transaction).GetTableStructure("Consumptions").ColumnDefitions.Any(x => x.Name == "Block");
                    if (hasBlockField)
                    {
                        c.Block = request.Block;
                    }


                    RalsaZo.Models.Sync.TableStructure eventsTable = new CyraRel.DataAccess.Database(transaction).GetTableStructure("ConsumptionEvents");
                    if (eventsTable != null) {
                        c.Events = request.Events;
                    }

                    // On every update, BillRequestDate follows the request: a value sets it and
                    // null clears it. A later order sent without the date therefore leaves the
                    // consumption without a bill request.
                    if (request.BillRequestDate != null)
                    {
                        printerNumbers = new DataAccess.ConsumptionPrinter(transaction).ListConsumptionPrintersOfBarTab(request.BarTabNumber).Select(x => x.PrinterNumber).ToList();
                        c.BillRequestDate = request.BillRequestDate.Value;
                    }
                    else
                        c.BillRequestDate = null;

                    // CourtesyLimit changes only when supplied. CancelBill true runs after the
                    // date was applied, so it clears BillRequestDate even when the request also
                    // carries one.
                    if (request.CourtesyLimit.HasValue)
                        c.CourtesyLimit = request.CourtesyLimit.Value;

                    if (request.CancelBill.HasValue && request.CancelBill.Value)
                        c.BillRequestDate = null;

                    // IsConsumptionUpdate selects one of two modes. False replaces the item list
                    // with the request items, which the loop below then saves. True leaves the
                    // items alone, updates ConsumptionLimit and IsCourtesy instead, and also skips
                    // the item loop.
                    if (request.IsConsumptionUpdate == false)
                        c.Items = request.Items;
                    else
                    {
                        c.ConsumptionLimit = request.ConsumptionLimit; 
                        c.IsCourtesy = request.IsCourtesy;
                    }

                    new DataAccess.Consumption(transaction).UpdateConsumption(c);
                }

                // Items are saved only when a list is supplied and the call is not in update mode.
                // A null list skips straight to events, and with nothing collected the call
                // returns without printing.
                if (request.Items != null && request.IsConsumptionUpdate == false)
                {
                    using (List<ConsumptionItem>.Enumerator enumerator = request.Items.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ConsumptionItem consumptionItem = enumerator.Current;
                            // An item with amount zero or below throws and aborts the whole call
                            // before Commit is reached. Items earlier in the list have already
                            // been sent to the database inside this transaction.
                            if (consumptionItem.ItemAmount <= 0.0)
                                throw new InvalidOperationException(string.Format("O Item ID={0} foi incluido no consumo, mas está com quantidade Zero", consumptionItem.ItemID));

                            consumptionItem.ItemID = consumptionItem.ItemID;
                            consumptionItem.ItemName = consumptionItem.ItemName;
                            consumptionItem.ItemBarcode = consumptionItem.ItemBarcode;
                            consumptionItem.ItemUnitValue = consumptionItem.ItemUnitValue;
                            // The line total is recomputed here from amount and unit price instead
                            // of being taken from the client. Example: 3 × 4.333 = 12.999, which
                            // rounds to two places as 13.00.
                            consumptionItem.ItemTotalValue = Math.Round(consumptionItem.ItemAmount * consumptionItem.ItemUnitValue, 2);
                            // ID 0 marks a new item. It gets this consumption's ID, the sending
                            // user and the attendant with their names, IsNew and the call's
                            // timestamp, and is then inserted. An item that already has an ID is
                            // updated as sent.
                            if (consumptionItem.ID == 0L)
                            {
                                consumptionItem.ConsumptionID = c.ID;
                                consumptionItem.UserID = long.Parse(user.ID);
                                consumptionItem.UserName = user.Name;
                                consumptionItem.AttendantUserID = long.Parse(attendantUser.ID);
                                consumptionItem.AttendantUserName = attendantUser.Name;
                                consumptionItem.IsNew = true;
                                consumptionItem.Date = now;
                                new DataAccess.ConsumptionItem(transaction).InsertConsumptionItem(consumptionItem);
                            }
                            else
                            {
                                new DataAccess.ConsumptionItem(transaction).UpdateConsumptionItem(consumptionItem);
                                ConsumptionItem matchingConsumptionItem = c.Items.FindAll(a => a.ItemID == consumptionItem.ItemID).FirstOrDefault();
                                matchingConsumptionItem.IsCanceled = consumptionItem.IsCanceled;
                            }
                            // Children are saved after their parent, so the parent already carries
                            // an ID when InsertChildrenConsumptionItems checks for one. Both new
                            // and existing parent items are queued for printing.
                            if (consumptionItem.ChildrenConsumptionItems != null && consumptionItem.ChildrenConsumptionItems.Count > 0)
                                InsertChildrenConsumptionItems(transaction, consumptionItem, consumptionItem.ChildrenConsumptionItems);
                            consumptionItemsToPrint.Add(consumptionItem);
                        }
                    }
                }

                // Events are written only when the ConsumptionEvents table exists. Each one is
                // tied to this consumption, and only events with no ID or ID 0 are inserted, so
                // events already stored and sent again are not added twice.
                RalsaZo.Models.Sync.TableStructure consumptionEventsTable = new DataAccess.Database(transaction).GetTableStructure("ConsumptionEvents");
                if (consumptionEventsTable != null)
                {
                    if (request.Events != null)
                    {
                        foreach (ConsumptionEvent consumptionEvent in request.Events)
                        {
                            consumptionEvent.ConsumptionID = c.ID;
                            if (!consumptionEvent.ID.HasValue || consumptionEvent.ID.Value == 0L)
                                new DataAccess.ConsumptionEvent(transaction).InsertConsumptionEvent(consumptionEvent);
                        }
                    }
                }

                r.success = true;
                r.Consumption = c;
                // Commit happens before printing. The order is stored even if a print job throws
                // afterwards, and that exception still reaches the caller.
                transaction.Commit();

                // Nothing is printed when the request neither asks for item printing nor carries a
                // bill request date. Nothing is printed either when no item was saved in this
                // call, for example in update mode.
                if (request.PrintConsumptionItems == false && request.BillRequestDate == null)
                {
                    return r;
                }

                if (consumptionItemsToPrint.Count < 1)
                {
                    return r;
                }

                // Groups items by the comma-separated printer numbers on each item. Example:
                // PrinterNumbers "1, 2,1" splits into "1", " 2", "1", then trim and dedup leave 1
                // and 2, so the item lands once in each list. Items with no printer numbers are
                // not printed. A non-numeric entry makes int.Parse throw after Commit.
                Dictionary<int, List<ConsumptionItem>> consumptionItemsByPrinterNumber = new Dictionary<int, List<ConsumptionItem>>();
                foreach (ConsumptionItem consumptionItemToPrint in consumptionItemsToPrint)
                {
                    if (!string.IsNullOrEmpty(consumptionItemToPrint.PrinterNumbers))
                    {
                        string[] consumptionItemPrinterNumbers = consumptionItemToPrint.PrinterNumbers.Split(',');
                        consumptionItemPrinterNumbers = consumptionItemPrinterNumbers.Select(x => x.Trim()).Distinct().ToArray();
                        foreach (string printerNumber in consumptionItemPrinterNumbers)
                        {
                            if (!consumptionItemsByPrinterNumber.ContainsKey(int.Parse(printerNumber)))
                                consumptionItemsByPrinterNumber.Add(int.Parse(printerNumber), new List<ConsumptionItem>());
                            consumptionItemsByPrinterNumber[int.Parse(printerNumber)].Add(consumptionItemToPrint);
                        }
                    }
                }
                // One print job per printer. CurrentPrinterCount on the request is advanced for
                // each job and copied into it: starting at 0 with printers 1 and 2, the jobs carry
                // 1 and 2 and the request ends at 2. TotalPrinterCount passes through unchanged.
                // Dictionary enumeration order decides which printer comes first.
                foreach (KeyValuePair<int, List<ConsumptionItem>> printerItems in consumptionItemsByPrinterNumber)
                {

                    ConsumptionPrintItem consumptionPrintItem = new ConsumptionPrintItem();
                    int printerCount = request.CurrentPrinterCount + 1;
                    request.CurrentPrinterCount = printerCount;
                    consumptionPrintItem.CurrentPrinterCount = printerCount;
                    consumptionPrintItem.Consumption = c;
                    consumptionPrintItem.PrinterNumber = printerItems.Key;
                    consumptionPrintItem.BarTabNumber = request.BarTabNumber;
                    consumptionPrintItem.OrderDate = now;
                    consumptionPrintItem.ListItems = printerItems.Value;
                    consumptionPrintItem.ListItemCategoryNotes = itemCategoryNotes;
                    consumptionPrintItem.TotalPrinterCount = request.TotalPrinterCount;
                    new PrinterBusiness().PrintConsumptionItems(consumptionPrintItem);
                }

                return r;
            }
        }

        /// <summary>
        /// Moves a whole consumption by calling TransferConsumptionItems with an empty
        /// ConsumptionItemIDs array, which that method reads as every item. Only the status,
        /// message and error flags are copied into the result; the ConsumptionFrom and
        /// ConsumptionTo it returns are not.
        /// </summary>
        public TransferConsumptionResponse TransferConsumption(TransferConsumptionRequest request)
        {
            TransferConsumptionItemsRequest itemsRequest = new TransferConsumptionItemsRequest();
            itemsRequest.UserID = request.UserID;
            itemsRequest.BarTabNumberFrom = request.BarTabNumberFrom;
            itemsRequest.BarTabNumberTo = request.BarTabNumberTo;
            itemsRequest.ConsumptionItemIDs = new long[0];
            itemsRequest.Name = request.Name;
            itemsRequest.ReasonID = request.ReasonID;
            itemsRequest.Date = request.Date;
            TransferConsumptionItemsResponse r = this.TransferConsumptionItems(itemsRequest);
            return new TransferConsumptionResponse()
            {
                success = r.success,
                message = r.message,
                SyncRequired = r.SyncRequired,
                HttpStatusCode = r.HttpStatusCode,
                ErrorInvalidApprovalUser = r.ErrorInvalidApprovalUser,
                ErrorInvalidBarTabFrom = r.ErrorInvalidBarTabFrom,
                ErrorInvalidBarTabTo = r.ErrorInvalidBarTabTo
            };
        }

        /// <summary>
        /// Moves items from one tab's open consumption to another tab, creating a consumption on
        /// the target when it is free. Each moved item is copied as a new row on the target, and
        /// the source row is marked as moved and canceled. When no active item remains on the
        /// source, its consumption is ended as canceled and the source tab is freed.
        /// </summary>
        public TransferConsumptionItemsResponse TransferConsumptionItems(TransferConsumptionItemsRequest request)
        {
            TransferConsumptionItemsResponse r = new TransferConsumptionItemsResponse() { success = true, message = "OK" };

            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new TransferConsumptionItemsResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true, 
                    message = this.appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
           
            // A null list becomes an empty one, which the rest of the method reads as "move every
            // item".
            if (request.ConsumptionItemIDs == null)            
                request.ConsumptionItemIDs = new long[0];
            
            // Unlike the other handlers, tab numbers here must be at least 1, so tab 0 can be
            // neither source nor target.
            if (request.BarTabNumberFrom < 1L)            
                return new TransferConsumptionItemsResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTabFrom = true,
                    message = string.Format("Mesa/Comanda de origem ({0}) inválido", request.BarTabNumberFrom)
                };

            if (request.BarTabNumberTo < 1L)           
                return new TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidBarTabTo = true,
                        message = string.Format("Mesa/Comanda de destino ({0}) inválido", request.BarTabNumberTo)
                    };
            
            if (request.UserID < 1L)
                return new TransferConsumptionItemsResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidApprovalUser = true,
                    message = string.Format("Usuário de aprovação ({0}) inválido", request.UserID)
                };

            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                // A move from a tab to itself is rejected with both tab error flags set.
                if (request.BarTabNumberFrom == request.BarTabNumberTo)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidBarTabFrom = true,
                        ErrorInvalidBarTabTo = true,
                        message = string.Format("Mesa/Comanda de origem e destino ({0}) não podem ser iguais", request.BarTabNumberFrom)
                    };
                }

                RalsaZo.Models.Sync.BarTab barTabFrom = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumberFrom);
                if (barTabFrom == null)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTabFrom = true,
                        message = string.Format("Mesa/Comanda de origem ({0}) não cadastrada", request.BarTabNumberFrom)
                    };
                }

                if (!barTabFrom.ConsumptionID.HasValue)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidBarTabFrom = true, 
                        message = string.Format("Mesa/Comanda de origem ({0}) não tem consumo aberto", request.BarTabNumberFrom)
                    };
                }
                RalsaZo.Models.Sync.Consumption cFrom = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTabFrom.ConsumptionID.Value);
                if (cFrom == null)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTabFrom = true,
                        message = string.Format("Consumo ({0}) da Mesa/Comanda de origem ({1}) não encontrado", barTabFrom.ConsumptionID.Value, request.BarTabNumberFrom)
                    };
                }
                // A source consumption that is in payment, has no items, or is already printed
                // cannot give away items. Each case returns its own message before the target tab
                // is looked up.
                if (cFrom.OperationID != null)
                {
                    return new TransferConsumptionItemsResponse() 
                    { 
                        success = false,  
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTabFrom = true, 
                        message = string.Format("Mesa/Comanda de origem ({0}) está em pagamento", request.BarTabNumberFrom) 
                    };
                }
                if (cFrom.Items.Count == 0)
                {
                    return new TransferConsumptionItemsResponse() 
                    { 
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTabFrom = true, 
                        message = string.Format("Mesa/Comanda de origem ({0}) não tem nenhum item", request.BarTabNumberFrom) 
                    };
                }
                if (cFrom.OperationID != null)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = string.Format("A conta da Mesa/Comanda de origem ({0}) está em pagamento, não é possível transferir itens", request.BarTabNumberFrom)
                    };
                }
                if (cFrom.BillPrintDate.HasValue)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = string.Format("A conta da Mesa/Comanda de origem ({0}) já foi impressa, não é possível transferir itens", request.BarTabNumberFrom)
                    };
                }

                RalsaZo.Models.Sync.BarTab barTabTo = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumberTo);
                if (barTabTo == null)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTabTo = true,
                        message = string.Format("Mesa/Comanda de destino ({0}) não cadastrada", request.BarTabNumberTo)
                    };
                }
                Consumption cTo = null;
                // The target may be free or in use. When in use, its consumption must load and
                // must be neither in payment nor printed. When free, cTo stays null until the
                // approval user has been checked.
                if (barTabTo.ConsumptionID.HasValue)
                {
                    cTo = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTabTo.ConsumptionID.Value);
                    if (cTo == null)
                    {
                        return new TransferConsumptionItemsResponse()
                        {
                            success = false,
                            HttpStatusCode = HttpStatusCode.BadRequest,
                            ErrorInvalidBarTabTo = true, 
                            message = string.Format("Mesa/Comanda de destino ({0}) não tem consumo aberto", request.BarTabNumberTo)
                        };
                    }
                    if (cTo.OperationID != null)
                    {
                        return new TransferConsumptionItemsResponse() 
                        { 
                            success = false,
                            HttpStatusCode = HttpStatusCode.BadRequest, 
                            message = string.Format("A conta da Mesa/Comanda de destino ({0}) está em pagamento, não é possível transferir itens", request.BarTabNumberTo) 
                        };
                    }
                    if (cTo.BillPrintDate.HasValue)
                    {
                        return new TransferConsumptionItemsResponse() 
                        { 
                            success = false,
                            HttpStatusCode = HttpStatusCode.BadRequest,
                            message = string.Format("A conta da Mesa/Comanda de destino ({0}) já foi impressa, não é possível transferir itens", request.BarTabNumberTo) 
                        };
                    }
                }

                // The approval user is resolved after both tabs. Its ID becomes the StartUserID of
                // a new target consumption and the mover and canceller on source items.
                User approvalUser = new DataAccess.User(transaction).GetUser(request.UserID);
                if (approvalUser == null)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidApprovalUser = true, 
                        message = string.Format("Usuário de aprovação ({0}) inválido", request.UserID)
                    };
                }

                // A new target consumption takes the client count and courtesy user from the
                // source. Courtesy flag and both limits are copied only for a full move, with no
                // item IDs given. A partial move leaves them as a new Consumption object has them.
                if (cTo == null)
                {
                    cTo = new RalsaZo.Models.Sync.Consumption();
                    cTo.ID = 0L;
                    cTo.StartDate = DateTime.Now;
                    cTo.StartUserID = long.Parse(approvalUser.ID);
                    cTo.ClientQuantity = cFrom.ClientQuantity;
                    cTo.CourtesyUserID = cFrom.CourtesyUserID;
                    if (request.ConsumptionItemIDs.Length == 0)
                    {
                        cTo.IsCourtesy = cFrom.IsCourtesy;
                        cTo.CourtesyLimit = cFrom.CourtesyLimit;
                        cTo.ConsumptionLimit = cFrom.ConsumptionLimit;
                    }
                    new DataAccess.Consumption(transaction).InsertConsumption(cTo);
                    barTabTo.ConsumptionID = cTo.ID;
                    new CyraRel.DataAccess.BarTab(transaction).UpdateBarTab(barTabTo);
                }
                if (cTo.OperationID != null)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidBarTabTo = true, 
                        message = string.Format("Mesa/Comanda de destino ({0}) está em pagamento", request.BarTabNumberTo)
                    };
                }
                // Works on a flat list: the top-level items followed by their descendants, built
                // by GetConsumptionItemsWithChildren. Child item IDs can therefore also be named
                // in ConsumptionItemIDs.
                List<RalsaZo.Models.Sync.ConsumptionItem> cItemsFromWithChildren = GetConsumptionItemsWithChildren(cFrom);
                int itemsMovedCount = 0;
                foreach (ConsumptionItem consumptionItemFrom in cItemsFromWithChildren)
                {
                    // With a non-empty ID list, only items whose ID is in it are moved and
                    // counted. An empty list moves every entry of the flat list.
                    if (request.ConsumptionItemIDs.Length != 0 && !request.ConsumptionItemIDs.Contains(consumptionItemFrom.ID))
                        continue;

                    ++itemsMovedCount;
                    long consumptionItemFromID = consumptionItemFrom.ID;
                    // A JSON round trip makes a separate copy of the source item, so changes to
                    // the copy leave consumptionItemFrom untouched; the source row is updated
                    // separately below. The copy is then reset as a new row: ID 0, no mover or
                    // canceller, pointed at the target consumption, keeping the source's
                    // IsCanceled value.
                    ConsumptionItem consumptionItemTo = JsonHelper.Deserialize<ConsumptionItem>(JsonHelper.Serialize(consumptionItemFrom, false, false, false));
                    consumptionItemTo.ID = 0L;
                    consumptionItemTo.IsCanceled = consumptionItemFrom.IsCanceled;
                    consumptionItemTo.CanceledUserID = null;
                    consumptionItemTo.CanceledUserName = null;
                    consumptionItemTo.ConsumptionID = cTo.ID;
                    consumptionItemTo.MovedToConsumptionID = null;
                    consumptionItemTo.MovedUserID = null;
                    consumptionItemTo.MovedUserName = null;
                    if (consumptionItemTo.ItemEvents == null)
                        consumptionItemTo.ItemEvents = new List<ItemEvent>();

                    // Each move appends an ItemEvent recording both tab numbers, the reason, user,
                    // name and time. Tab numbers, user and reason are narrowed to int with
                    // Convert.ToInt32, which throws OverflowException for values outside the int
                    // range.
                    ItemEvent itemMovingEvent = new ItemEvent();
                    itemMovingEvent.BarTabNumberFrom = Convert.ToInt32(request.BarTabNumberFrom);
                    itemMovingEvent.BarTabNumberTo = Convert.ToInt32(request.BarTabNumberTo);
                    itemMovingEvent.Name = request.Name;
                    itemMovingEvent.Date = DateTime.Now;
                    itemMovingEvent.UserID = Convert.ToInt32(request.UserID);
                    itemMovingEvent.ReasonID = Convert.ToInt32(request.ReasonID);
                    consumptionItemTo.ItemEvents.Add(itemMovingEvent);

                    new DataAccess.ConsumptionItem(transaction).InsertConsumptionItem(consumptionItemTo);

                    // Children of the source item are found by ParentConsumptionItemID in the flat
                    // list. They are moved to the target consumption and re-parented to the copy's
                    // ID as it stands after InsertConsumptionItem.
                    List<ConsumptionItem> childrenConsumptionItems = cItemsFromWithChildren.Where(childConsumptionItem =>
                    {
                        long? parentConsumptionItemID = childConsumptionItem.ParentConsumptionItemID;
                        return parentConsumptionItemID.GetValueOrDefault() == consumptionItemFromID && parentConsumptionItemID.HasValue;
                    }).ToList();

                    foreach (ConsumptionItem childConsumptionItem in childrenConsumptionItems)
                    {
                        childConsumptionItem.ConsumptionID = cTo.ID;
                        childConsumptionItem.ParentConsumptionItemID = consumptionItemTo.ID;
                        new DataAccess.ConsumptionItem(transaction).UpdateConsumptionItem(childConsumptionItem);
                    }

                    // The source row stays in the source consumption as history. It is marked as
                    // moved to cTo and canceled, with the approval user recorded as both mover and
                    // canceller.
                    consumptionItemFrom.MovedToConsumptionID = cTo.ID;
                    consumptionItemFrom.MovedUserID = long.Parse(approvalUser.ID);
                    consumptionItemFrom.IsCanceled = true;
                    consumptionItemFrom.CanceledUserID = long.Parse(approvalUser.ID);
                    consumptionItemFrom.CanceledUserName = null;
                    new DataAccess.ConsumptionItem(transaction).UpdateConsumptionItem(consumptionItemFrom);
                }
                // Every requested ID must have been found. Example: 3 IDs asked and 2 found gives
                // itemsMovedCount 2 and this error. The response returns before Commit, after the
                // loop has already issued inserts and updates in this transaction.
                if (request.ConsumptionItemIDs.Length != 0 && request.ConsumptionItemIDs.Length != itemsMovedCount)
                {
                    return new TransferConsumptionItemsResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTabTo = true,
                        message = string.Format("Foi solicitado mover {0} itens ({1}), no entando foram encontrados somente {2} itens dessa lista no Consumo de Origem", request.ConsumptionItemIDs.Length, string.Join<long>(",", request.ConsumptionItemIDs), itemsMovedCount)
                    };
                }
                // Re-reads the source consumption through the same transaction, so the active-item
                // count reflects the updates just written. BarTabNumber is set on the returned
                // object for the response.
                cFrom = new DataAccess.Consumption(transaction).GetConsumptionByID(barTabFrom.ConsumptionID.Value);
                cFrom.BarTabNumber = request.BarTabNumberFrom.ToString();
                // When every remaining source item is canceled, the source consumption is ended as
                // canceled by the approval user and its tab is freed. Example: 4 items, 1 already
                // canceled; moving the other 3 leaves 0 active items and closes the source.
                if (cFrom.Items.Count(a => !a.IsCanceled) == 0)
                {
                    cFrom.EndDate = DateTime.Now;
                    cFrom.EndUserID = long.Parse(approvalUser.ID);
                    cFrom.IsCanceled = true;
                    new DataAccess.Consumption(transaction).UpdateConsumption(cFrom);
                    barTabFrom.ConsumptionID = null;
                    new CyraRel.DataAccess.BarTab(transaction).UpdateBarTab(barTabFrom);
                }

                transaction.Commit();
                r.success = true;
                r.ConsumptionFrom = cFrom;
                r.ConsumptionTo = cTo;
                return r;
            }
        }

        /// <summary>
        /// Cancels a tab's open consumption and frees the tab. Only an approval user ID of exactly
        /// 0 is rejected up front; any other value, including a negative one, goes on to the user
        /// lookup.
        /// </summary>
        public CancelConsumptionResponse CancelConsumption(CancelConsumptionRequest request)
        {
            CancelConsumptionResponse r = new CancelConsumptionResponse()
            {
                success = true,
                message = "OK"
            };
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new CancelConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = this.appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            if (request.BarTabNumber < 0L)            
                return new CancelConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTab = true,
                    message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                };
            
            if (request.ApprovalUserID == 0L)            
                return new CancelConsumptionResponse() 
                { 
                    success = false, 
                    HttpStatusCode = HttpStatusCode.BadRequest, 
                    ErrorInvalidApprovalUser = true, 
                    message = string.Format("Usuário de aprovação ({0}) inválido", request.ApprovalUserID) 
                };
            
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                if (barTab == null)
                {
                    return new CancelConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidBarTab = true,
                        message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                    };
                }

                User user = new DataAccess.User(transaction).GetUser(request.ApprovalUserID);
                if (user == null)
                {
                    return new CancelConsumptionResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidApprovalUser = true, 
                        message = string.Format("Usuário de aprovação ({0}) inválido", request.ApprovalUserID) 
                    };
                }

                // A ConsumptionID of 0 counts the same as null: the tab has no consumption to
                // cancel.
                if (!barTab.ConsumptionID.HasValue || barTab.ConsumptionID.Value == 0L)
                {
                    return new CancelConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidConsumption = true,
                        message = string.Format("Mesa/Comanda ({0}) não possui consumo", request.BarTabNumber)
                    };
                }
                Consumption c = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.Value);
                if (c == null)
                {
                    return new CancelConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidConsumption = true,
                        message = string.Format("Consumo {0} não encontrado", barTab.ConsumptionID.Value)
                    };
                }
                if (c.OperationID != null)
                {
                    return new CancelConsumptionResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        message = string.Format("A conta da Mesa/Comanda {0} está em pagamento, não é possível cancelar", request.BarTabNumber)
                    };
                }
                // An in-payment or printed bill blocks cancellation. Otherwise the consumption is
                // marked canceled with end date and user, and the tab's ConsumptionID is cleared,
                // so ListBarTab counts the tab as available again.
                if (c.BillPrintDate.HasValue)
                {
                    return new CancelConsumptionResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        message = string.Format("A conta da Mesa/Comanda {0} já foi imprimiu, não é possível cancelar", request.BarTabNumber)
                    };
                }

                DateTime now = DateTime.Now;
                c.IsCanceled = true;
                c.EndDate = now;
                c.EndUserID = long.Parse(user.ID);
                c.BarTabNumber = barTab.Number.ToString();
                new DataAccess.Consumption(transaction).UpdateConsumption(c);
                barTab.ConsumptionID = null;
                new CyraRel.DataAccess.BarTab(transaction).UpdateBarTab(barTab);

                transaction.Commit();
                r.success = true;
                r.BarTab = barTab;
                r.Consumption = c;
                return r;
            }
        }

        /// <summary>
        /// Toggles the bill request on a tab's open consumption, saves the client identity sent
        /// with the request, and prints the bill on every printer set up for the tab. Two calls in
        /// a row clear the request on the second call, yet the bill is printed both times.
        /// </summary>
        public RequestConsumptionBillResponse RequestConsumptionBill(RequestConsumptionBillRequest request)
        {
            RequestConsumptionBillResponse r = new RequestConsumptionBillResponse()
            {
                success = true,
                message = "OK"
            };
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new RequestConsumptionBillResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true, 
                    message = this.appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            if (request.BarTabNumber < 0L)
            {
                return new RequestConsumptionBillResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTab = true,
                    message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                };
            }
            
            if (request.UserID == 0L)
                return new RequestConsumptionBillResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidUser = true,
                    message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                };
            
            // CPF is cut down to its digits before validation, so formatted input is accepted and
            // stored as digits only. An empty or null CPF skips validation and is later stored as
            // given.
            if (!string.IsNullOrEmpty(request.ClientCpf))
            {
                request.ClientCpf = Text.GetNumericCharacters(request.ClientCpf);
                if (!Validation.IsCpf(request.ClientCpf))
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidCpf = true,
                        message = string.Format("CPF ({0}) inválido", request.ClientCpf)
                    };
                }
            }
            
            // CNPJ goes through Validation.NormalizeCnpj before IsCnpj. The normalized value is
            // the one stored, and the one shown in the error message.
            if (!string.IsNullOrEmpty(request.ClientCnpj))
            {
                request.ClientCnpj = Validation.NormalizeCnpj(request.ClientCnpj);
                if (!Validation.IsCnpj(request.ClientCnpj))
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidCnpj = true, 
                        message = string.Format("CNPJ ({0}) inválido", request.ClientCnpj)
                    };
                }
            }
            
            // Email is trimmed before validation and stored trimmed. An empty or null email skips
            // validation.
            if (!string.IsNullOrEmpty(request.ClientEmail))
            {
                request.ClientEmail = request.ClientEmail.Trim();
                if (!Validation.IsValidEmail(request.ClientEmail))
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidEmail = true, 
                        message = string.Format("E-mail ({0}) inválido", request.ClientEmail)
                    };
                }
            }
            
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                if (barTab == null)
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTab = true, 
                        message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                    };
                }

                User user = new DataAccess.User(transaction).GetUser(request.UserID);
                if (user == null)
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidUser = true, 
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                    };
                }

                if (!barTab.ConsumptionID.HasValue || barTab.ConsumptionID.Value == 0L)
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidConsumption = true, 
                        message = string.Format("Mesa/Comanda ({0}) não possui consumo", request.BarTabNumber)
                    };
                }

                RalsaZo.Models.Sync.Consumption c = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.Value);
                if (c == null)
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidConsumption = true, 
                        message = string.Format("Consumo {0} não encontrado", barTab.ConsumptionID.Value)
                    };
                }
                if (c.OperationID != null)
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        message = string.Format("A conta da Mesa/Comanda {0} está em pagamento, não é possível solicitar o fechamento novamente", request.BarTabNumber)
                    };
                }
                if (c.BillPrintDate.HasValue)
                {
                    return new RequestConsumptionBillResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        message = string.Format("A conta da Mesa/Comanda {0} já foi imprimiu, não é possível solicitar o fechamento novamente", request.BarTabNumber)
                    };
                }

                DateTime now = DateTime.Now;
                // Toggle: with no request date, the date is set to now; with an existing one, it
                // is cleared.
                if (!c.BillRequestDate.HasValue)
                    c.BillRequestDate = now;
                else
                    c.BillRequestDate = null;

                // Printers come from the ConsumptionPrinter mapping for this tab. When none are
                // set up, printer 1 is used, so at least one bill is always printed.
                List<int> printerNumbers = new DataAccess.ConsumptionPrinter(transaction).ListConsumptionPrintersOfBarTab(request.BarTabNumber).Select(x => x.PrinterNumber).ToList();
                if (printerNumbers == null)
                    printerNumbers = new List<int>();
                if (printerNumbers.Count() == 0)
                {
                    printerNumbers.Add(1);
                }

                c.BillPrintDate = null;
                // Client fields replace the stored ones, null values included. ClientQuantity
                // keeps the stored count when the request gives 0 or less.
                c.ClientQuantity = request.ClientQuantity > 0 ? request.ClientQuantity : c.ClientQuantity;
                c.ClientName = request.ClientName;
                c.ClientCpf = request.ClientCpf;
                c.ClientCnpj = request.ClientCnpj;
                c.ClientEmail = request.ClientEmail;
                c.ClientAlias = request.ClientAlias;
                new DataAccess.Consumption(transaction).UpdateConsumption(c);

                // One print object is reused for every printer, with only PrinterNumber changed;
                // it carries c.Items as loaded and the requesting user's name as attendant.
                // Printing runs before Commit, so an exception from a printer leaves Commit
                // unreached.
                BarTabConsumptionPrint barTabPrint = new BarTabConsumptionPrint();
                barTabPrint.Companies = new DataAccess.Company(transaction).ListCompanies();
                barTabPrint.Consumption = c;
                barTabPrint.BarTabNumber = request.BarTabNumber;
                barTabPrint.OrderDate = now;
                barTabPrint.ListItems = c.Items;
                barTabPrint.attendant = user.Name;
                foreach (int printerNumber in printerNumbers)
                {
                    barTabPrint.PrinterNumber = printerNumber;
                    new PrinterBusiness().PrintBarTab(barTabPrint);
                }

                transaction.Commit();
                r.success = true;
                return r;
            }
        }

        /// <summary>
        /// Clears BillRequestDate on a tab's open consumption. It applies the same tab, user,
        /// consumption, payment and print guards as RequestConsumptionBill, but validates no client
        /// data and prints nothing.
        /// </summary>
        public ReopenConsumptionBillResponse ReopenConsumptionBill(ReopenConsumptionBillRequest request)
        {
            ReopenConsumptionBillResponse r = new ReopenConsumptionBillResponse()
            {
                success = true,
                message = "OK"
            };
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new ReopenConsumptionBillResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true, 
                    message = this.appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            if (request.BarTabNumber < 0L)
            {
                return new ReopenConsumptionBillResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTab = true,
                    message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                };
            }
            
            if (request.UserID == 0L)            
                return new ReopenConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidUser = true, 
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID) 
                    };
            
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                if (barTab == null)
                {
                    return new ReopenConsumptionBillResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidBarTab = true,
                        message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                    };
                }

                User user = new DataAccess.User(transaction).GetUser(request.UserID);
                if (user == null)
                {
                    return new ReopenConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidUser = true,
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                    };
                }

                if (!barTab.ConsumptionID.HasValue || barTab.ConsumptionID.Value == 0L)
                {
                    return new ReopenConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidConsumption = true,
                        message = string.Format("Mesa/Comanda ({0}) não possui consumo", request.BarTabNumber)
                    };
                }

                RalsaZo.Models.Sync.Consumption c = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.Value);
                if (c == null)
                {
                    return new ReopenConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidConsumption = true, 
                        message = string.Format("Consumo {0} não encontrado", barTab.ConsumptionID.Value)
                    };
                }
                if (c.OperationID != null)
                {
                    return new ReopenConsumptionBillResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        message = string.Format("A conta da Mesa/Comanda {0} está em pagamento, não é possível solicitar o fechamento novamente", request.BarTabNumber) 
                    };
                }
                if (c.BillPrintDate.HasValue)
                {
                    return new ReopenConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = string.Format("A conta da Mesa/Comanda {0} já foi imprimiu, não é possível solicitar o fechamento novamente", request.BarTabNumber)
                    };
                }

                c.BillRequestDate = null;
                new DataAccess.Consumption(transaction).UpdateConsumption(c);

                transaction.Commit();
                r.success = true;
                return r;
            }
        }

        /// <summary>
        /// Marks a tab's open consumption as in payment by storing the caller's OperationID. A
        /// consumption that already holds an OperationID is refused, so a second sale cannot take
        /// it over. BillPrintDate is not checked here.
        /// </summary>
        public SetConsumptionStatusInPaymentResponse SetConsumptionStatusInPayment(SetConsumptionStatusInPaymentRequest request)
        {
            SetConsumptionStatusInPaymentResponse r = new SetConsumptionStatusInPaymentResponse()
            {
                success = true,
                message = "OK"
            };
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new SetConsumptionStatusInPaymentResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true, 
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            if (request.BarTabNumber < 0L)            
                return new SetConsumptionStatusInPaymentResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidBarTab = true,
                    message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                };
            
            if (request.UserID == 0L)            
                return new SetConsumptionStatusInPaymentResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidUser = true,
                    message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                };
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByNumber(request.BarTabNumber);
                if (barTab == null)
                {
                    return new SetConsumptionStatusInPaymentResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidBarTab = true, 
                        message = string.Format("Mesa/Comanda ({0}) inválida", request.BarTabNumber)
                    };
                }
                User user = new DataAccess.User(transaction).GetUser(request.UserID);
                if (user == null)
                {
                    return new SetConsumptionStatusInPaymentResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidUser = true, 
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                    };
                }

                if (!barTab.ConsumptionID.HasValue || barTab.ConsumptionID.Value == 0L)
                {
                    return new SetConsumptionStatusInPaymentResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidConsumption = true, 
                        message = string.Format("Mesa/Comanda ({0}) não possui consumo", request.BarTabNumber) 
                    };
                }
                RalsaZo.Models.Sync.Consumption c = new CyraRel.DataAccess.Consumption(transaction).GetConsumptionByID(barTab.ConsumptionID.Value);
                if (c == null)
                {
                    return new SetConsumptionStatusInPaymentResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidConsumption = true,
                        message = string.Format("Consumo {0} não encontrado", barTab.ConsumptionID.Value)
                    };
                }
                if (c.OperationID != null)
                {
                    return new SetConsumptionStatusInPaymentResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        message = string.Format("A conta da Mesa/Comanda {0} está em pagamento, não é possível solicitar o fechamento novamente", request.BarTabNumber) 
                    };
                }

                c.OperationID = request.OperationID;
                new DataAccess.Consumption(transaction).UpdateConsumption(c);

                transaction.Commit();
                r.success = true;
                return r;
            }
        }

        /// <summary>
        /// Takes consumptions out of payment. Every consumption found for the OperationID loses its
        /// OperationID and bill request date. Then every bar tab with a non-empty
        /// ConsumptionOperationID has it cleared, not only the tabs of this operation.
        /// </summary>
        public ClearConsumptionStatusInPaymentResponse ClearConsumptionStatusInPayment(ClearConsumptionStatusInPaymentRequest request)
        {
            ClearConsumptionStatusInPaymentResponse r = new ClearConsumptionStatusInPaymentResponse()
            {
                success = true,
                message = "OK"
            };
            
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new ClearConsumptionStatusInPaymentResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            // Either OperationID or ConsumptionID is enough to pass this check, but the lookup
            // below uses only OperationID.
            if (string.IsNullOrEmpty(request.OperationID) && string.IsNullOrEmpty(request.ConsumptionID))
            {
                return new ClearConsumptionStatusInPaymentResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidOperation = true,
                    message = string.Format("Venda inválida (OperationID={0})", request.OperationID)
                };
            }
            
            if (request.ApprovalUserID == 0L)            
                return new ClearConsumptionStatusInPaymentResponse() 
                { 
                    success = false, 
                    HttpStatusCode = HttpStatusCode.BadRequest, 
                    ErrorInvalidUser = true, 
                    message = string.Format("Usuário de solicitação ({0}) inválido", request.ApprovalUserID) 
                };
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                User user = new DataAccess.User(transaction).GetUser(request.ApprovalUserID);
                if (user == null)
                {
                    return new ClearConsumptionStatusInPaymentResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidUser = true, 
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.ApprovalUserID)
                    };
                }
                List<RalsaZo.Models.Sync.Consumption> consumptions = new DataAccess.Consumption(transaction).GetConsumptionsByOperationID(request.OperationID);
                // Finding nothing for the operation is answered as success, with
                // ErrorInvalidOperation set and HttpStatusCode left unset, so a caller can treat
                // the release as already done.
                if (consumptions == null && string.IsNullOrEmpty(request.ConsumptionID))
                {
                    return new ClearConsumptionStatusInPaymentResponse()
                    {
                        success = true, 
                        ErrorInvalidOperation = true, 
                        message = string.Format("Nenhum consumo aberto para essa venda (OperationID={0}). Isso foi ignorado!", request.OperationID)
                    };
                }
                foreach (RalsaZo.Models.Sync.Consumption c in consumptions)
                {
                    c.OperationID = null;
                    c.BillRequestDate = null;
                    new DataAccess.Consumption(transaction).UpdateConsumption(c);
                }
                // One data-access object both reads and updates the tabs. Only tabs that actually
                // carry an operation ID are written back.
                DataAccess.BarTab barTabDataAccess = new DataAccess.BarTab(transaction);
                List<RalsaZo.Models.Sync.BarTab> barTabs = barTabDataAccess.ListBarTabs();
                foreach (RalsaZo.Models.Sync.BarTab barTab in barTabs)
                {
                    if(!string.IsNullOrEmpty(barTab.ConsumptionOperationID))
                    {
                        barTab.ConsumptionOperationID = null;
                        barTabDataAccess.UpdateBarTab(barTab);
                    }
                }
                transaction.Commit();
                r.success = true;
                return r;
            }
        }

        /// <summary>
        /// Sets or clears the bill request and print dates on the consumption tied to an
        /// OperationID. For each date, Fill wins over Clear, and with neither flag the date is left
        /// as it is. Example: FillRequestDate false, ClearRequestDate true and FillPrintDate true
        /// give a null request date and a print date of now.
        /// </summary>
        public ChangeConsumptionBillDatesResponse ChangeConsumptionBillDates(ChangeConsumptionBillDatesRequest request)
        {
            ChangeConsumptionBillDatesResponse r = new ChangeConsumptionBillDatesResponse()
            {
                success = true,
                message = "OK"
            };
            
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new ChangeConsumptionBillDatesResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    SyncRequired = true,
                    message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED
                };
            
            if (string.IsNullOrEmpty(request.OperationID))
            {
                return new ChangeConsumptionBillDatesResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidOperation = true,
                    message = string.Format("Venda inválida (OperationID={0})", request.OperationID)
                };
            }
            
            if (request.UserID == 0)            
                return new ChangeConsumptionBillDatesResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidUser = true,
                    message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                };
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                User user = new DataAccess.User(transaction).GetUser(request.UserID);
                if (user == null)
                {
                    return new ChangeConsumptionBillDatesResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        ErrorInvalidUser = true,
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                    };
                }
                // A missing consumption is answered as success with ErrorInvalidOperation, the
                // same way ClearConsumptionStatusInPayment answers an unknown operation.
                RalsaZo.Models.Sync.Consumption c = new DataAccess.Consumption(transaction).GetConsumptionByOperationID(request.OperationID);
                if (c == null)
                {
                    return new ChangeConsumptionBillDatesResponse()
                    {
                        success = true, 
                        ErrorInvalidOperation = true, 
                        message = string.Format("Nenhum consumo aberto para essa venda (OperationID={0}). Isso foi ignorado!", request.OperationID)
                    };
                }
                DateTime now = DateTime.Now;
                if (request.FillRequestDate)
                    c.BillRequestDate = now;
                else if (request.ClearRequestDate)
                    c.BillRequestDate = null;
                if (request.FillPrintDate)
                    c.BillPrintDate = now;
                else if (request.ClearPrintDate)
                    c.BillPrintDate = null;
                new DataAccess.Consumption(transaction).UpdateConsumption(c);

                transaction.Commit();
                r.success = true;
                return r;
            }
        }

        /// <summary>
        /// Ends every consumption of a sale. Each one gets the same EndDate and the closing user,
        /// and the tab holding it is freed, clearing both ConsumptionID and ConsumptionOperationID.
        /// IsCanceled is not set, which separates a closed consumption from one ended by
        /// CancelConsumption or by a full transfer.
        /// </summary>
        public CloseConsumptionResponse CloseConsumption(CloseConsumptionRequest request)
        {
            CloseConsumptionResponse r = new CloseConsumptionResponse()
            {
                success = true,
                message = "OK"
            };
            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists()) return new CloseConsumptionResponse() { success = false, HttpStatusCode = HttpStatusCode.BadRequest, SyncRequired = true, message = this.appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED };
            if (string.IsNullOrEmpty(request.OperationID))            
                return new CloseConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidOperation = true,
                    message = string.Format("Venda inválida (OperationID={0})", request.OperationID)
                };

            if (request.UserID == 0)            
                return new CloseConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidUser = true,
                    message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                };

            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                User user = new DataAccess.User(transaction).GetUser(request.UserID);
                if (user == null)
                {
                    return new CloseConsumptionResponse()
                    {
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidUser = true, 
                        message = string.Format("Usuário de solicitação ({0}) inválido", request.UserID)
                    };
                }
                List<RalsaZo.Models.Sync.Consumption> consumptions = new DataAccess.Consumption(transaction).GetListConsumptionByOperationID(request.OperationID);
                // No consumptions for the operation is answered as success with
                // ErrorInvalidOperation. Nothing is written, and the user check above has already
                // passed.
                if (consumptions == null)
                {
                    return new CloseConsumptionResponse()
                    {
                        success = true, 
                        ErrorInvalidOperation = true, 
                        message = string.Format("Nenhum consumo aberto para essa venda (OperationID={0}). Isso foi ignorado!", request.OperationID)
                    };
                }

                DateTime now = DateTime.Now;
                for (int i = 0; i < consumptions.Count; i++)
                {
                    consumptions[i].EndDate = now;
                    consumptions[i].EndUserID = long.Parse(user.ID);
                    new DataAccess.Consumption(transaction).UpdateConsumption(consumptions[i]);
                    // The tab is found by consumption ID. A consumption whose tab was already
                    // freed has no match: it is still ended, and only the tab update is skipped.
                    RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByConsumptionID(consumptions[i].ID);
                    if (barTab != null)
                    {
                        barTab.ConsumptionID = null;
                        barTab.ConsumptionOperationID = null;
                        new CyraRel.DataAccess.BarTab(transaction).UpdateBarTab(barTab);
                    }
                }

                transaction.Commit();
                r.success = true;
                return r;
            }
        }

        /// <summary>
        /// Same name and item enrichment as GetConsumption, but the consumption is found by
        /// OperationID instead of by ID, and BarTabNumber is set from the tab holding it. The start
        /// user is not in the user list here, so StartUserName is not filled.
        /// </summary>
        public GetConsumptionResponse GetConsumptionByOperationID(GetConsumptionByOperationIDRequest request)
        {
            GetConsumptionResponse getConsumptionResponse;
            GetConsumptionResponse r = new GetConsumptionResponse()
            {
                success = true,
                message = "OK"
            };

            if (!new DataAccess.DatabaseFile(databaseConfig).CheckIfDatabaseFileExists())            
                return new GetConsumptionResponse() 
                { 
                    success = false, 
                    HttpStatusCode = HttpStatusCode.BadRequest, 
                    SyncRequired = true, 
                    message = this.appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED 
                };
            
            if (string.IsNullOrEmpty(request.OperationID))
            {
                return new GetConsumptionResponse()
                {
                    success = false,
                    HttpStatusCode = HttpStatusCode.BadRequest,
                    ErrorInvalidConsumption = true,
                    message = string.Format("Consumo não encontrado (OperationID={0})", request.OperationID)
                };
            }
            using (DatabaseTransaction transaction = new DatabaseTransaction(databaseConfig))
            {
                Consumption consumption = new DataAccess.Consumption(transaction).GetConsumptionByOperationID(request.OperationID);
                if (consumption == null)
                {
                    return new GetConsumptionResponse() 
                    { 
                        success = false, 
                        HttpStatusCode = HttpStatusCode.BadRequest, 
                        ErrorInvalidConsumption = true, 
                        message = string.Format("Consumo não encontrado (OperationID={0})", request.OperationID)
                    };
                }
                RalsaZo.Models.Sync.BarTab barTab = new CyraRel.DataAccess.BarTab(transaction).GetBarTabByConsumptionID(consumption.ID);
                consumption.BarTabNumber = barTab.Number.ToString();
                // Item IDs are parsed and deduplicated as in GetConsumption. Users from items,
                // attendants, movers and cancellers are merged and deduplicated before a single
                // ListUsers call.
                List<long> itemIds = consumption.Items.Select(a => long.Parse(a.ItemID)).Distinct().ToList();
                List<RalsaZo.Models.Sync.Item> items = new CyraRel.DataAccess.Item(transaction).ListItems(itemIds);
                List<long> userIds = (from a in consumption.Items
                                      select a.UserID).ToList();
                userIds.AddRange((from a in consumption.Items
                                  select a.AttendantUserID).Distinct().ToList());
                userIds.AddRange(consumption.Items.Where(a => a.MovedUserID.HasValue).Select(a => a.MovedUserID.Value).Distinct().ToList());
                userIds.AddRange(consumption.Items.Where(a => a.CanceledUserID.HasValue).Select(a => a.CanceledUserID.Value).Distinct().ToList());
                userIds = userIds.Distinct().ToList();
                List<RalsaZo.Models.Sync.User> users = new CyraRel.DataAccess.User(transaction).ListUsers(userIds);

                // Matches use FirstOrDefault with a predicate and give the same results and
                // "Usuário: id" fallbacks as the query syntax in GetConsumption.
                foreach (ConsumptionItem consumptionItem in consumption.Items)
                {
                    RalsaZo.Models.Sync.User userOfConsumptionItem = users.FirstOrDefault(a => a.ID == consumptionItem.UserID.ToString());
                    if (userOfConsumptionItem != null)
                        consumptionItem.UserName = userOfConsumptionItem.Name;
                    RalsaZo.Models.Sync.User userOfAttendantConsumptionItem = users.FirstOrDefault(a => a.ID == consumptionItem.AttendantUserID.ToString());
                    if (userOfAttendantConsumptionItem != null)
                        consumptionItem.AttendantUserName = userOfAttendantConsumptionItem.Name;
                    else
                        consumptionItem.AttendantUserName = string.Format("Usuário: {0}", consumptionItem.AttendantUserID);
                    if (consumptionItem.MovedUserID.HasValue)
                    {
                        RalsaZo.Models.Sync.User userMovedBy = users.FirstOrDefault(a => a.ID == consumptionItem.MovedUserID.Value.ToString());
                        if (userMovedBy != null)
                            consumptionItem.MovedUserName = userMovedBy.Name;
                        else
                            consumptionItem.MovedUserName = string.Format("Usuário: {0}", consumptionItem.MovedUserID.Value);
                    }
                    if (consumptionItem.CanceledUserID.HasValue)
                    {
                        RalsaZo.Models.Sync.User userCanceledBy = users.FirstOrDefault(a => a.ID == consumptionItem.CanceledUserID.Value.ToString());
                        if (userCanceledBy != null)
                            consumptionItem.CanceledUserName = userCanceledBy.Name;
                        else
                            consumptionItem.CanceledUserName = string.Format("Usuário: {0}", consumptionItem.CanceledUserID.Value);
                    }
                    RalsaZo.Models.Sync.Item itemOfConsumptionItem = items.FirstOrDefault(a => a.ID == consumptionItem.ItemID.ToString());
                    if (itemOfConsumptionItem != null)
                    {
                        consumptionItem.ItemBarcode = itemOfConsumptionItem.Barcode;
                        consumptionItem.ItemName = itemOfConsumptionItem.Name;
                    }
                }
                r.Consumption = consumption;
                transaction.Commit();

                getConsumptionResponse = r;
            }

            return getConsumptionResponse;
        }

        /// <summary>
        /// Saves the direct children of an already saved item. The parent's ConsumptionID and ID
        /// must both be non-zero, or it throws before touching any child. New children (ID 0) take
        /// consumption, user and attendant from the parent; existing ones are updated as sent.
        /// Grandchildren are not visited, and the same list comes back.
        /// </summary>
        private List<ConsumptionItem> InsertChildrenConsumptionItems(DatabaseTransaction transaction, ConsumptionItem parentConsumptionItem, List<ConsumptionItem> childrenConsumptionItems)
        {
            if (parentConsumptionItem.ConsumptionID == 0L)
                throw new InvalidOperationException("Não é possível salvar itens filhos de um item que pertence a um consumo que ainda não foi salvo!");
            if (parentConsumptionItem.ID == 0L)
                throw new InvalidOperationException("Não é possível salvar itens filhos de um item que ainda não foi salvo!");
            foreach (ConsumptionItem consumptionItem in childrenConsumptionItems)
            {
                if (consumptionItem.ID == 0L)
                {
                    consumptionItem.ParentConsumptionItemID = parentConsumptionItem.ID;
                    consumptionItem.ConsumptionID = parentConsumptionItem.ConsumptionID;
                    consumptionItem.UserID = parentConsumptionItem.UserID;
                    consumptionItem.UserName = parentConsumptionItem.UserName;
                    consumptionItem.AttendantUserID = parentConsumptionItem.AttendantUserID;
                    consumptionItem.AttendantUserName = parentConsumptionItem.AttendantUserName;
                    consumptionItem.IsNew = true;
                    // DateTime.Now is read once per child here, while the parent items in
                    // SendConsumption share that call's single timestamp.
                    consumptionItem.Date = DateTime.Now;
                    new DataAccess.ConsumptionItem(transaction).InsertConsumptionItem(consumptionItem);
                }
                else
                    new DataAccess.ConsumptionItem(transaction).UpdateConsumptionItem(consumptionItem);
            }
            return childrenConsumptionItems;
        }

        /// <summary>
        /// Flattens a consumption's items: first all top-level items in order, then the descendants
        /// of each one, in the order GetAllChildrenConsumptionItems yields them.
        /// TransferConsumptionItems uses this list both to pick items and to find children by
        /// ParentConsumptionItemID.
        /// </summary>
        private List<ConsumptionItem> GetConsumptionItemsWithChildren(RalsaZo.Models.Sync.Consumption consumption)
        {
            List<ConsumptionItem> allConsumptionItems = new List<ConsumptionItem>();
            allConsumptionItems.AddRange(consumption.Items);
            foreach (ConsumptionItem consumptionItemParent in consumption.Items)
                allConsumptionItems.AddRange(this.GetAllChildrenConsumptionItems(consumptionItemParent));
            return allConsumptionItems;
        }

        /// <summary>
        /// Recursively collects every descendant of an item. For each direct child, it first adds
        /// that child's own children, each followed by their descendants, and then the child
        /// itself. Example: A with child B, and B with child C, gives C then B, so
        /// GetConsumptionItemsWithChildren returns A, C, B. An item with a null or empty child list
        /// yields an empty list.
        /// </summary>
        private List<ConsumptionItem> GetAllChildrenConsumptionItems(ConsumptionItem consumptionItem)
        {
            List<ConsumptionItem> consumptionItemsFound = new List<ConsumptionItem>();
            if (consumptionItem.ChildrenConsumptionItems == null || consumptionItem.ChildrenConsumptionItems.Count == 0)
                return consumptionItemsFound;
            foreach (ConsumptionItem consumptionItemParent in consumptionItem.ChildrenConsumptionItems)
            {
                if (consumptionItemParent.ChildrenConsumptionItems != null && consumptionItemParent.ChildrenConsumptionItems.Count > 0)
                {
                    foreach (ConsumptionItem consumptionItemChild in consumptionItemParent.ChildrenConsumptionItems)
                    {
                        consumptionItemsFound.Add(consumptionItemChild);
                        consumptionItemsFound.AddRange(this.GetAllChildrenConsumptionItems(consumptionItemChild));
                    }
                }
                consumptionItemsFound.Add(consumptionItemParent);
            }
            return consumptionItemsFound;
        }
    }
}
