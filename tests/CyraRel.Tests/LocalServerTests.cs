/*
 * Exercises the bar-tab local server end to end over the running program's HTTP service, acting as
 * the PDV. Each test builds an installation with a random domain, so it gets its own database
 * file, then fills it through SyncDesktop with the fixed Catalogue before posting tab operations.
 * Every request body is the installation's three identifying fields merged with the operation's
 * own fields. Kitchen, cashier and label pages are checked by polling the PDF queue folders,
 * extracting each page's text with pdftotext and matching an upper-cased item or company name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;
using Sync = RalsaZo.Models.Sync;

namespace CyraRel.Tests
{
    /// <summary>
    /// The local server (bar tabs) through the running program's HTTP service. Each test plays the
    /// PDV: it makes its own installation (its own database file) and fills it with SyncDesktop.
    /// Printed pages are read back from the cups-pdf queues made by stubs/setup.d/localserver.sh
    /// (/var/spool/cyrarel-printers/<queue>).
    /// </summary>
    [Collection("Program")]
    public class LocalServerTests
    {
        /// <summary>
        /// Installation id shared by every installation these tests create. Installations are told
        /// apart by their random domain, not by this id.
        /// </summary>
        private const int InstallId = 4321;
        private readonly ProgramFixture program;

        /// <summary>
        /// The program is restarted only when printer slot 2 differs from the expected value, so
        /// consecutive tests in the collection can reuse one running program. Each slot value is
        /// "LABEL,queue": printer number 2 on an item leads to pages in the Cozinha queue folder.
        /// </summary>
        public LocalServerTests(ProgramFixture program)
        {
            this.program = program;
            // Printer slots 1..3 on the cups-pdf queues (setup.d seeds the same value)
            if (UtilsConfiguration.BarTabPrinterName[2] != "COZINHA,Cozinha")
                program.Restart(() => UtilsConfiguration.BarTabPrinterName = new Dictionary<int, string> { { 1, "CAIXA,Caixa" }, { 2, "COZINHA,Cozinha" }, { 3, "BAR,Bar" } });
        }

        // ---- sync, login, reads ----

        [Fact]
        public void SyncDesktop_FullThenPartial_CreatesEncryptedFileAndRemovesRowsNotListed()
        {
            var install = NewInstall();

            // A partial sync sent before any full sync is answered with SyncRequired instead of
            // being applied.
            var partialFirst = Sync(install, false, new Sync.SyncData());
            Assert.True((bool)partialFirst["SyncRequired"]);

            var full = Sync(install, true, Catalogue());
            Assert.True((bool)full["success"], (string)full["message"]);
            string file = DatabaseFile(install);
            Assert.True(File.Exists(file));
            // The first 15 bytes of a plain SQLite file are its format header. Requiring them to
            // differ shows the database file was written encrypted.
            byte[] header = File.ReadAllBytes(file).Take(15).ToArray();
            Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(header));
            // Three items match the three in Catalogue.
            Assert.Equal(3, Post("GetBarTabData", install)["Items"].Count());

            // Partial sync: item 101 is renamed, and ItemsIdsList names the items the PDV still
            // has (101 and 102). Item 103 is absent from that list, so it must be deleted, while
            // 102 stays as it was.
            var partial = new Sync.SyncData
            {
                Items = new List<Sync.Item> { new Sync.Item { ID = "101", ItemID = "101", Name = "Chope 500ml", SaleValue = 14 } },
                ItemsIdsList = new List<long> { 101, 102 },
                BarTabs = Catalogue().BarTabs,
            };
            Assert.True((bool)Sync(install, false, partial)["success"]);

            var items = Post("GetBarTabData", install)["Items"];
            // Expected result of the partial sync: 101 renamed to Chope 500ml, 102 still Pizza,
            // 103 gone.
            Assert.Equal(new[] { "Chope 500ml", "Pizza" }, items.Select(i => (string)i["Name"]).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void LogIn_SyncedUser_AnswersUserAndInstallSummary_WrongPasswordIsFlagged()
        {
            var install = SyncedInstall();

            // Catalogue stores Maria's login encrypted with the installation id and her password
            // hashed with her e-mail. The plain values sent here must match them.
            var ok = Post("LogIn", With(install, new { Login = "maria", Password = "senha123" }));
            Assert.True((bool)ok["success"], (string)ok["message"]);
            Assert.Equal("Maria", (string)ok["User"]["Name"]);
            Assert.Equal("maria", (string)ok["User"]["Login"]);
            // The answer carries the user without the password.
            Assert.Null((string)ok["User"]["Password"]);
            Assert.Equal(InstallId, (int)ok["InstallSummaryInfo"]["InstallID"]);
            Assert.True((bool)ok["InstallSummaryInfo"]["UseBarTab"]);

            var bad = Post("LogIn", With(install, new { Login = "maria", Password = "errada" }));
            Assert.True((bool)bad["InvalidUserOrPassword"]);
            // LastStatus is the HTTP status of the most recent Post, so it must be read before the
            // next request.
            Assert.Equal(HttpStatusCode.BadRequest, program.LastStatus);
        }

        [Fact]
        public void BarTabReads_AnswerCatalogueTabsAndConsumption()
        {
            var install = SyncedInstall();
            // Opens tab 2 with attendant 1 (Maria): 2 × 12 = 24, the TotalValue expected below.
            var sent = Send(install, 2, 1, Item("101", "Cerveja", 2, 12));
            long consumptionId = (long)sent["Consumption"]["ID"];
            // Puts the tab in payment under OP-READ, which the attendant check and the
            // by-operation lookup below must report.
            Post("SetConsumptionStatusInPayment", With(install, new { BarTabNumber = 2, UserID = 2, OperationID = "OP-READ" }));

            var data = Post("GetBarTabData", install);
            Assert.Equal("Restaurante Teste", (string)data["Companies"][0]["Name"]);
            Assert.Equal(2, data["ItemCategoryNotes"].Count());
            Assert.Single(data["Buttons"]);
            // Two notes, one button and five tabs, as sent in Catalogue.
            Assert.Equal(5, data["BarTabs"].Count());

            var list = Post("ListBarTab", install);
            // Five tabs in total, and only tab 2 has a consumption, so one is in use.
            Assert.Equal(5, (int)list["TotalQuantity"]);
            Assert.Equal(1, (int)list["InUseQuantity"]);
            Assert.Equal(24.0, (double)list["BarTabs"].Single(t => (int)t["Number"] == 2)["TotalValue"]);

            var tab = Post("GetBarTab", With(install, new { BarTabNumber = 2 }));
            Assert.Equal(consumptionId, (long)tab["BarTab"]["ConsumptionID"]);
            Assert.Equal("Maria", (string)tab["Consumption"]["StartUserName"]);

            // Short password 1234 belongs to Maria, whose Number is 10. No user has 0000.
            var attendant = Post("CheckAttendantShortPassword", With(install, new { ShortPassword = "1234" }));
            Assert.Equal(10, (long)attendant["AttendantUserNumber"]);
            Assert.True((bool)Post("CheckAttendantShortPassword", With(install, new { ShortPassword = "0000" }))["ErrorAttendantUserInvalid"]);

            // The check looks up the attendant by Number (20 is Joao). It also returns the open
            // consumption on tab 2 and its operation id.
            var check = Post("CheckBarTabNumberAndAttendantUserNumber", With(install, new { BarTabNumber = 2, AttendantUserNumber = 20 }));
            Assert.Equal("Joao", (string)check["AttendantUserName"]);
            Assert.Equal(consumptionId, (long)check["ConsumptionID"]);
            Assert.Equal("OP-READ", (string)check["ConsumptionOperationID"]);

            var consumption = Post("GetConsumption", With(install, new { ConsumptionID = consumptionId }));
            Assert.Equal("Maria", (string)consumption["Consumption"]["Items"][0]["AttendantUserName"]);

            var byOperation = Post("GetConsumptionByOperationID", With(install, new { OperationID = "OP-READ" }));
            Assert.Equal(consumptionId, (long)byOperation["Consumption"]["ID"]);
        }

        [Fact]
        public void Requests_WithoutInstallationFieldsAreRefused_AndBeforeFirstSyncAskForSync()
        {
            // The body holds only installId, without the two domain fields, and is answered with
            // 400 Bad Request.
            Post("ListBarTab", new { installId = InstallId });
            Assert.Equal(HttpStatusCode.BadRequest, program.LastStatus);

            // A fresh installation that was never synced has no database yet, so reads ask for a
            // sync.
            var notSynced = Post("GetBarTab", With(NewInstall(), new { BarTabNumber = 1 }));
            Assert.True((bool)notSynced["SyncRequired"]);
        }

        // ---- writes and printing ----

        [Fact]
        public void SendConsumption_OpensTabAddsItemsPrintsKitchenTicket_AndRefusesWhileInPayment()
        {
            var install = SyncedInstall();
            // Only pages written from this time on count as output of this test. The two-second
            // margin also accepts pages stamped slightly before this line.
            DateTime since = DateTime.Now.AddSeconds(-2);

            // PrinterNumbers "2" sends the line to slot 2, the Cozinha queue. The pizza carries
            // two identical child lines, which must both be stored with their own IDs.
            var pizza = Item("102", "Pizza Margherita T1", 1, 50, "2");
            pizza.ChildrenConsumptionItems = new List<Sync.ConsumptionItem> { Item("103", "Borda T1", 1, 5), Item("103", "Borda T1", 1, 5) };
            var first = Send(install, 1, 1, pizza);
            Assert.True((bool)first["success"], (string)first["message"]);
            // Pages are searched for the upper-cased item name, the form the ticket prints.
            Assert.NotNull(WaitPrinted("Cozinha", since, "PIZZA MARGHERITA T1"));

            // A second send on tab 1 adds to the open consumption instead of opening another, so
            // both answers carry the same consumption ID.
            var more = Send(install, 1, 2, Item("101", "Cerveja", 3, 12));
            Assert.Equal((long)first["Consumption"]["ID"], (long)more["Consumption"]["ID"]);

            var items = Post("GetBarTab", With(install, new { BarTabNumber = 1 }))["Consumption"]["Items"];
            Assert.Equal(2, items.Count());
            // The child IDs stored for the pizza line must be the same ones returned by the first
            // send.
            var storedChildren = items.Single(i => (string)i["ItemID"] == "102")["ChildrenConsumptionItems"].Select(c => (long)c["ID"]).OrderBy(id => id);
            var answeredChildren = first["Consumption"]["Items"][0]["ChildrenConsumptionItems"].Select(c => (long)c["ID"]).OrderBy(id => id);
            Assert.Equal(storedChildren, answeredChildren);

            // Once tab 1 is in payment, a further send is refused with 400.
            Post("SetConsumptionStatusInPayment", With(install, new { BarTabNumber = 1, UserID = 1, OperationID = "OP-1" }));
            var refused = Send(install, 1, 1, Item("101", "Cerveja", 1, 12));
            Assert.False((bool)refused["success"]);
            Assert.Equal(HttpStatusCode.BadRequest, program.LastStatus);
        }

        [Fact]
        public void SendConsumption_KitchenTicketKeepsTheChildrenOfEachLineOfTheSameItem()
        {
            var install = SyncedInstall();
            DateTime since = DateTime.Now.AddSeconds(-2);
            // Two lines of the same item 102, each with a different child. The kitchen ticket must
            // show both children, not merge them under one line.
            var catupiry = Item("102", "Pizza T7", 1, 50, "2");
            catupiry.ChildrenConsumptionItems = new List<Sync.ConsumptionItem> { Item("103", "Borda Catupiry T7", 1, 5) };
            var cheddar = Item("102", "Pizza T7", 1, 50, "2");
            cheddar.ChildrenConsumptionItems = new List<Sync.ConsumptionItem> { Item("104", "Borda Cheddar T7", 1, 5) };

            Assert.True((bool)Send(install, 1, 1, catupiry, cheddar)["success"]);

            string printed = WaitPrinted("Cozinha", since, "PIZZA T7");
            Assert.Contains("BORDA CATUPIRY T7", printed);
            Assert.Contains("BORDA CHEDDAR T7", printed);
        }

        [Fact]
        public void SendConsumption_PrintsTheKitchenTicketOnAPrinterWithALongLabel()
        {
            // Adds slot 4, whose label is longer than the others but whose queue is still Cozinha.
            // The constructor compares only slot 2, so this configuration can remain for later
            // tests in the collection.
            program.Restart(() => UtilsConfiguration.BarTabPrinterName = new Dictionary<int, string> { { 1, "CAIXA,Caixa" }, { 2, "COZINHA,Cozinha" }, { 3, "BAR,Bar" }, { 4, "COZINHA SEGUNDO ANDAR,Cozinha" } });
            var install = SyncedInstall();
            DateTime since = DateTime.Now.AddSeconds(-2);

            // Printer "4" routes the pizza to the long-label slot.
            Assert.True((bool)Send(install, 1, 1, Item("102", "Pizza T8", 1, 50, "4"))["success"]);

            Assert.NotNull(WaitPrinted("Cozinha", since, "PIZZA T8"));
        }

        [Fact]
        public void GetBarTabAndGetConsumption_AnswerWhenTheStartUserIsNoLongerSynced()
        {
            var install = SyncedInstall();
            // The consumption on tab 2 is sent with attendant 2 (Joao).
            long consumptionId = (long)Send(install, 2, 2, Item("101", "Cerveja", 1, 12))["Consumption"]["ID"];
            // The partial sync lists only user 1, so user 2 is removed from the database while the
            // consumption still refers to it.
            Assert.True((bool)Sync(install, false, new Sync.SyncData { UsersIdsList = new List<long> { 1 } })["success"]);

            var tab = Post("GetBarTab", With(install, new { BarTabNumber = 2 }));
            Assert.True((bool)tab["success"], (string)tab["message"]);
            Assert.Equal(consumptionId, (long)tab["Consumption"]["ID"]);

            var consumption = Post("GetConsumption", With(install, new { ConsumptionID = consumptionId }));
            Assert.True((bool)consumption["success"], (string)consumption["message"]);
            Assert.Equal(consumptionId, (long)consumption["Consumption"]["ID"]);
        }

        [Fact]
        public void TransferConsumptionItemsAndTransferConsumption_MoveItemsAndFreeTheEmptiedTab()
        {
            var install = SyncedInstall();
            // Tab 1 gets 2 × 12 for beer plus 1 × 50 for pizza. The pizza line's ID is taken from
            // the answer so that only it can be moved.
            var sent = Send(install, 1, 1, Item("101", "Cerveja", 2, 12), Item("102", "Pizza", 1, 50));
            long pizzaId = sent["Consumption"]["Items"].Where(i => (string)i["ItemID"] == "102").Select(i => (long)i["ID"]).Single();

            // Moves the pizza line to tab 2. The answer for tab 2 is then filtered to lines that
            // are not canceled, and the single one must be the pizza.
            var moved = Post("TransferConsumptionItems", With(install, new { UserID = 2, BarTabNumberFrom = 1, BarTabNumberTo = 2, ConsumptionItemIDs = new[] { pizzaId }, ReasonID = 1, Name = "Cliente mudou de mesa", Date = DateTime.Now }));
            Assert.True((bool)moved["success"], (string)moved["message"]);
            Assert.Equal("Pizza", (string)Post("GetBarTab", With(install, new { BarTabNumber = 2 }))["Consumption"]["Items"].Single(i => !(bool)i["IsCanceled"])["ItemName"]);

            // Moves the whole remaining consumption of tab 1 to tab 3. Tab 1 is left without a
            // consumption, and tab 3 totals the beer, 2 × 12 = 24.
            var all = Post("TransferConsumption", With(install, new { UserID = 2, BarTabNumberFrom = 1, BarTabNumberTo = 3, ReasonID = 1, Name = "Juntar", Date = DateTime.Now }));
            Assert.True((bool)all["success"], (string)all["message"]);

            var tabs = Post("ListBarTab", install)["BarTabs"];
            Assert.Equal(JTokenType.Null, tabs.Single(t => (int)t["Number"] == 1)["ConsumptionID"].Type);
            Assert.Equal(24.0, (double)tabs.Single(t => (int)t["Number"] == 3)["TotalValue"]);

            // A transfer whose source and target are the same tab is refused with 400.
            var toItself = Post("TransferConsumption", With(install, new { UserID = 2, BarTabNumberFrom = 3, BarTabNumberTo = 3, ReasonID = 1, Name = "x", Date = DateTime.Now }));
            Assert.False((bool)toItself["success"]);
            Assert.Equal(HttpStatusCode.BadRequest, program.LastStatus);
        }

        [Fact]
        public void CancelRequestBillAndReopen_CancelFreesTab_BillPrintsWithServiceFee()
        {
            var install = SyncedInstall();
            Send(install, 4, 1, Item("101", "Cerveja", 1, 12));
            // Canceling needs an approval user. Afterwards tab 4 has no consumption.
            var cancel = Post("CancelConsumption", With(install, new { BarTabNumber = 4, ApprovalUserID = 2 }));
            Assert.True((bool)cancel["success"], (string)cancel["message"]);
            Assert.True((bool)cancel["Consumption"]["IsCanceled"]);
            Assert.Equal(JTokenType.Null, Post("GetBarTab", With(install, new { BarTabNumber = 4 }))["BarTab"]["ConsumptionID"].Type);

            Send(install, 1, 1, Item("101", "Caipirinha T3", 2, 20));
            // This CPF is refused with ErrorInvalidCpf, while the CNPJ below is accepted.
            var badCpf = Post("RequestConsumptionBill", With(install, new { BarTabNumber = 1, UserID = 1, ClientCpf = "123.456.789-00" }));
            Assert.True((bool)badCpf["ErrorInvalidCpf"]);

            DateTime since = DateTime.Now.AddSeconds(-2);
            // Requesting the bill prints a tab-check page on the Caixa queue. The service fee line
            // shows 10%, the TipPercentage of the synced company, and the consumption gets a
            // BillRequestDate.
            var bill = Post("RequestConsumptionBill", With(install, new { BarTabNumber = 1, UserID = 1, ClientCnpj = "11.222.333/0001-81" }));
            Assert.True((bool)bill["success"], (string)bill["message"]);
            string printed = WaitPrinted("Caixa", since, "CAIPIRINHA T3");
            Assert.Contains("CONFERENCIA DE MESA", printed);
            Assert.Contains("TAXA DE SERVIÇO 10%", printed);
            Assert.NotEqual(JTokenType.Null, Post("GetBarTab", With(install, new { BarTabNumber = 1 }))["Consumption"]["BillRequestDate"].Type);

            // Reopening clears BillRequestDate again.
            var reopen = Post("ReopenConsumptionBill", With(install, new { BarTabNumber = 1, UserID = 1 }));
            Assert.True((bool)reopen["success"], (string)reopen["message"]);
            Assert.Equal(JTokenType.Null, Post("GetBarTab", With(install, new { BarTabNumber = 1 }))["Consumption"]["BillRequestDate"].Type);
        }

        [Fact]
        public void PaymentStatusBillDatesAndClose_FollowTheOperation_AndCloseFreesTheTab()
        {
            var install = SyncedInstall();
            Send(install, 5, 1, Item("101", "Cerveja", 1, 12));

            // The first SetConsumptionStatusInPayment succeeds. A second one with another
            // operation id fails while the tab is already in payment under OP-9.
            Assert.True((bool)Post("SetConsumptionStatusInPayment", With(install, new { BarTabNumber = 5, UserID = 1, OperationID = "OP-9" }))["success"]);
            Assert.False((bool)Post("SetConsumptionStatusInPayment", With(install, new { BarTabNumber = 5, UserID = 1, OperationID = "OP-10" }))["success"]);

            // FillPrintDate sets BillPrintDate on the consumption found by operation id.
            Assert.True((bool)Post("ChangeConsumptionBillDates", With(install, new { OperationID = "OP-9", UserID = 1, FillPrintDate = true }))["success"]);
            Assert.NotEqual(JTokenType.Null, Post("GetConsumptionByOperationID", With(install, new { OperationID = "OP-9" }))["Consumption"]["BillPrintDate"].Type);

            // Clearing the payment status needs an approval user and leaves the tab with no
            // OperationID.
            Assert.True((bool)Post("ClearConsumptionStatusInPayment", With(install, new { OperationID = "OP-9", ApprovalUserID = 2 }))["success"]);
            Assert.Equal(JTokenType.Null, Post("GetBarTab", With(install, new { BarTabNumber = 5 }))["Consumption"]["OperationID"].Type);

            Post("SetConsumptionStatusInPayment", With(install, new { BarTabNumber = 5, UserID = 1, OperationID = "OP-11" }));
            // Closing goes by operation id, so the tab is put back in payment under OP-11 first.
            // Closing frees the tab.
            var close = Post("CloseConsumption", With(install, new { OperationID = "OP-11", UserID = 1 }));
            Assert.True((bool)close["success"], (string)close["message"]);
            Assert.Equal(JTokenType.Null, Post("GetBarTab", With(install, new { BarTabNumber = 5 }))["BarTab"]["ConsumptionID"].Type);
        }

        [Fact]
        public void PrintItemTickects_PrintsOneTicketPerUnitOnTheDefaultPrinter()
        {
            // A random company name lets the count below match only the pages printed by this
            // test.
            string company = "Loja " + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            DateTime since = DateTime.Now.AddSeconds(-2);
            var items = new[] { new Sync.OperationItem { Name = "Sorvete", Amount = 3, SaleValue = 8.5 } };

            // No installation fields are sent. ItemList is a JSON string of operation items, and
            // Columns is empty.
            var response = Post("PrintItemTickects", new { ItemList = JsonConvert.SerializeObject(items), CompanyName = company, Columns = "" });
            Assert.True((bool)response["success"], (string)response["message"]);

            // Amount 3 must give exactly three label pages on the Etiquetas queue.
            // WaitPrintedCount keeps looking a little after reaching three, so an extra page would
            // fail the test.
            Assert.Equal(3, WaitPrintedCount("Etiquetas", since, company.ToUpper(), 3));
        }

        [Fact]
        public void PrintDeliveryConsumptionKitchenChanges_PrintsTheOrderOnItsPrinters()
        {
            var install = SyncedInstall();
            DateTime since = DateTime.Now.AddSeconds(-2);
            var delivery = new Sync.DeliveryConsumption
            {
                Sequence = 42,
                Date = DateTime.Now,
                Status = 1,
                Phone = "11999990000",
                Client = new Sync.Client { Name = "Ana", Address = new Sync.AddressInfo { Address = "Rua das Flores", Number = "10", Complement = "", Quarter = "Centro" } },
                Attendant = new Sync.DeliveryAttendant { Name = "Maria" },
            };
            // IsNew marks the line as one to print. Printer "2" is the Cozinha queue.
            var pizza = Item("102", "Pizza Entrega T5", 1, 50, "2");
            pizza.IsNew = true;

            var response = Post("PrintDeliveryConsumptionKitchenChanges", With(install, new { DeliveryConsumption = delivery, ConsumptionItems = new[] { pizza }, CurrentPrinterCount = 0, TotalPrinterCount = 1 }));
            Assert.True((bool)response["success"], (string)response["message"]);

            string printed = WaitPrinted("Cozinha", since, "PIZZA ENTREGA T5");
            // Sequence 42 appears zero-padded to three digits on the ticket, together with the
            // client's street.
            Assert.Contains("PEDIDO DE ENTREGA 042", printed);
            Assert.Contains("RUA DAS FLORES", printed);
        }

        [Fact]
        public void PrintDeliveryConsumptionKitchenChanges_BeforeFirstSync_AnswersTheFailure()
        {
            var delivery = new Sync.DeliveryConsumption { Sequence = 43, Date = DateTime.Now, Status = 1 };
            // Same request on an installation that was never synced: the program answers success
            // false instead of printing.
            var response = Post("PrintDeliveryConsumptionKitchenChanges", With(NewInstall(), new { DeliveryConsumption = delivery, ConsumptionItems = new[] { Item("102", "Pizza Entrega T5", 1, 50, "2") }, CurrentPrinterCount = 0, TotalPrinterCount = 1 }));

            Assert.False((bool)response["success"]);
        }

        // ---- the PDV's side ----

        private static Dictionary<string, object> NewInstall()
        {
            // Ten random hex characters make a domain, and so a database folder, unique to this
            // installation.
            string domain = "ls" + Guid.NewGuid().ToString("N").Substring(0, 10);
            return new Dictionary<string, object>
            {
                { "installId", InstallId },
                { "installationDomain", domain },
                { "fullInstallationDomain", domain + ".erp.example" },
            };
        }

        private Dictionary<string, object> SyncedInstall()
        {
            var install = NewInstall();
            // Full sync with the standard catalogue. The test fails here if the sync is not
            // accepted.
            var response = Sync(install, true, Catalogue());
            Assert.True((bool)response["success"], (string)response["message"]);
            return install;
        }

        private JObject Sync(Dictionary<string, object> install, bool full, Sync.SyncData data)
        {
            // SyncData travels as a JSON string inside the body, not as a nested object.
            return Post("SyncDesktop", With(install, new { IsSyncFull = full, SyncData = JsonConvert.SerializeObject(data) }));
        }

        private JObject Send(Dictionary<string, object> install, int barTab, long attendant, params Sync.ConsumptionItem[] items)
        {
            // Every send uses UserID 1, two clients and one printer, and asks for kitchen
            // printing. Only the tab and the attendant vary.
            return Post("SendConsumption", With(install, new { BarTabNumber = barTab, UserID = 1, AttendantUserID = attendant, ClientQuantity = 2, PrintConsumptionItems = true, TotalPrinterCount = 1, Items = items }));
        }

        private static Sync.ConsumptionItem Item(string itemId, string name, double amount, double unitValue, string printers = null)
        {
            // PrinterNumbers stays null unless given, so such a line has no printer number of its
            // own.
            return new Sync.ConsumptionItem { ItemID = itemId, ItemName = name, ItemAmount = amount, ItemUnitValue = unitValue, PrinterNumbers = printers };
        }

        /// <summary>
        /// What the PDV keeps for the local server: the company, two users (login RC4 with the
        /// installation id, password hashed with the e-mail), three items, notes, a button, five tabs.
        /// </summary>
        private static Sync.SyncData Catalogue()
        {
            // The company enables the bar tab, the tab server and a 10% service fee. Only user 1
            // has a login and password, and tabs 1 to 5 are created.
            return new Sync.SyncData
            {
                Company = new List<Sync.Company> { new Sync.Company { ID = "1", OmegaID = InstallId, Name = "Restaurante Teste", CNPJ = "11222333000181", IE = "123456", Phone = "1133334444", Domain = "teste", DesktopEnabled = 1, UseBarTab = 1, UseBarTabServer = 1, UseServiceWaiterTip = 1, TipPercentage = 10, ConsumptionLimit = 500 } },
                Users = new List<Sync.User>
                {
                    new Sync.User { ID = "1", Number = 10, Name = "Maria", Email = "maria@teste.example", ShortPassword = "1234", OperatorID = 7,
                                    Login = RalsaZo.Library.Security.RC4Helper.Encrypt(InstallId, "maria"),
                                    Password = RalsaZo.Utils.CryptographyHelper.GetHashedPassword("maria@teste.example", "senha123") },
                    new Sync.User { ID = "2", Number = 20, Name = "Joao", Email = "joao@teste.example", ShortPassword = "9999" },
                },
                Items = new List<Sync.Item>
                {
                    new Sync.Item { ID = "101", ItemID = "101", Name = "Cerveja", SaleValue = 12, PrinterNumbers = "3" },
                    new Sync.Item { ID = "102", ItemID = "102", Name = "Pizza", SaleValue = 50, PrinterNumbers = "2" },
                    new Sync.Item { ID = "103", ItemID = "103", Name = "Borda", SaleValue = 5 },
                },
                ItemCategoryNote = new List<Sync.ItemCategoryNote> { new Sync.ItemCategoryNote { ID = 1, Name = "Sem gelo" }, new Sync.ItemCategoryNote { ID = 2, Name = "Bem passada" } },
                ButtonGroups = new List<Sync.ButtonGroup> { new Sync.ButtonGroup { ID = "1", Name = "Bebidas", OrderNumber = 1 } },
                Buttons = new List<Sync.Button> { new Sync.Button { ID = "1", ButtonGroupID = 1, Name = "Cerveja", OrderNumber = 1 } },
                BarTabs = Enumerable.Range(1, 5).Select(n => new Sync.BarTab { ID = n.ToString(), Number = n }).ToList(),
            };
        }

        private JObject Post(string operation, object body)
        {
            // PostJson also records LastStatus and LastHeaders on the fixture, which the tests
            // read after a call.
            return program.PostJson(operation, body);
        }

        private static object With(Dictionary<string, object> install, object fields)
        {
            // The installation fields come first and the operation fields are merged over them. A
            // field present in both takes the operation's value.
            var body = JObject.FromObject(install);
            body.Merge(JObject.FromObject(fields));
            return body;
        }

        private static string DatabaseFile(Dictionary<string, object> install)
        {
            // The database lives under the program folder in Database/<fullInstallationDomain>,
            // with the file name the program's configuration uses.
            return Path.Combine(ProgramFixture.ProgramFolder, "Database", (string)install["fullInstallationDomain"], new CyraRel.Models.AppGlobalConfiguration().SQLITE_FILE_NAME);
        }

        // ---- printed pages (cups-pdf) ----

        private const string PrintersFolder = "/var/spool/cyrarel-printers";

        private static List<string> PrintedSince(string queue, DateTime since, string text)
        {
            // Only PDFs whose last write time is at or after since are converted to text. Older
            // pages in the same queue folder are skipped without running pdftotext.
            return Directory.GetFiles(Path.Combine(PrintersFolder, queue), "*.pdf")
                            .Where(f => File.GetLastWriteTime(f) >= since)
                            .Select(PdfText)
                            .Where(t => t.Contains(text))
                            .ToList();
        }

        private static string WaitPrinted(string queue, DateTime since, string text)
        {
            // Polls up to 60 times at 500 ms, about 30 seconds. It returns the first matching page
            // text, or null if nothing appeared.
            for (int i = 0; i < 60; i++)
            {
                var pages = PrintedSince(queue, since, text);
                if (pages.Count > 0)
                    return pages[0];
                Thread.Sleep(500);
            }
            return null;
        }

        private static int WaitPrintedCount(string queue, DateTime since, string text, int expected)
        {
            int count = 0;
            // The sleep comes before each count, and the loop stops as soon as the expected number
            // is reached or after 60 tries.
            for (int i = 0; i < 60 && count < expected; i++)
            {
                Thread.Sleep(500);
                count = PrintedSince(queue, since, text).Count;
            }
            // A further 1.5 s wait before the final count lets pages beyond the expected number be
            // counted too.
            Thread.Sleep(1500);
            return PrintedSince(queue, since, text).Count;
        }

        private static string PdfText(string file)
        {
            // -layout keeps the page's column layout, and "-" writes the text to standard output.
            var psi = new ProcessStartInfo("pdftotext", $"-layout \"{file}\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                // Output is read to its end before waiting for exit, so a full output pipe cannot
                // block the child process.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }
    }
}
