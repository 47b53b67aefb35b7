/*
 * Turns bar tabs, kitchen orders, delivery orders and sale-item labels into printed pages on
 * Windows printers, using System.Drawing printing with fixed-width Courier New text. Each public
 * print method first resolves a printer, either from the numbered BarTabPrinterName map or as the
 * default printer found through WMI by ListPrinters. It then builds a PrintDocument, attaches a
 * lambda that passes the order data to a matching private page handler, and calls Print. Every
 * page handler lays out text from top to bottom by passing a Point through PrintLine, which draws
 * one or more lines and returns the point moved below them. All handlers share the instance's
 * font, margin and StringFormat fields, and every print method except the printer test catches
 * exceptions and logs them.
 */
using RalsaZo.Library;
using RalsaZo.Models;
using RalsaZo.Models.Sync;
using CyraRel.Configuration;
using CyraRel.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;

namespace CyraRel.BusinessDesktop
{
    /// <summary>
    /// One instance holds mutable font fields. PrintItemTickets_PrintPage can replace them, and
    /// after that every later page from the same instance uses the replaced fonts.
    /// </summary>
    public class PrinterBusiness
    {
        /// <summary>
        /// Supplies APPLICATION_TITLE for the test page and CREATED_BY, which is right-aligned to
        /// 38 characters, for the ticket footers.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        /// <summary>
        /// Courier New is monospaced, so the PadLeft and PadRight character counts used throughout
        /// line up as columns on paper. A proportional font would break that alignment.
        /// </summary>
        private Font fontBig = new Font("Courier New", 12, FontStyle.Bold);
        private Font fontBigger = new Font("Courier New", 14, FontStyle.Bold);
        private Font fontMedium = new Font("Courier New", 10);
        private Font fontMediumBold = new Font("Courier New", 10, FontStyle.Bold);
        private Font fontSmall = new Font("Courier New", 8);
        private Font fontSmallBold = new Font("Courier New", 8, FontStyle.Bold);
        /// <summary>
        /// Margins takes left, right, top and bottom, so only left and right are 5. The test page
        /// starts at (5, 0) and later adds a bottom of 0.
        /// </summary>
        private Margins defaultMargin = new Margins(5, 5, 0, 0);
        /// <summary>
        /// A default StringFormat shared by every PrintLine call that does not pass its own.
        /// </summary>
        private StringFormat stringFormat = new StringFormat();

        /// <summary>
        /// Returns every printer that WMI reports, with the one flagged as default moved to the
        /// front and the rest sorted by display name. PrintItemTickets and Print also use this to
        /// find the default printer.
        /// </summary>
        public List<PrinterInfo> ListPrinters()
        {
            List<PrinterInfo> listPrinters = new List<PrinterInfo>();
            PrinterInfo defaultPrinter = null;

            // Win32_Printer is queried through WMI, so this depends on System.Management and the
            // Windows management service being available.
            ManagementObjectSearcher s = new ManagementObjectSearcher("SELECT * from Win32_Printer");

            foreach (ManagementObject p in s.Get().Cast<ManagementObject>())
            {
                PrinterInfo pi = new PrinterInfo();

                // GetPropertyValue can return null, so each value is checked before conversion. A
                // null Default or Network reads as false.
                object name = p.GetPropertyValue("Name");
                object isDefault = p.GetPropertyValue("Default");
                object isNetworkPrinter = p.GetPropertyValue("Network");

                pi.Name = name == null ? null : name.ToString();
                // The flag is compared as text, case-insensitively, against "true", which matches
                // the ToString of a boxed bool.
                pi.IsDefault = isDefault == null ? false : string.Equals(isDefault.ToString(), "true", StringComparison.CurrentCultureIgnoreCase);
                pi.IsNetworkPrinter = isNetworkPrinter == null ? false : string.Equals(isNetworkPrinter.ToString(), "true", StringComparison.CurrentCultureIgnoreCase);
                // Only the default printer gets the " (Padrão)" suffix. For the others,
                // concatenating null adds nothing.
                pi.DisplayName = pi.Name + (pi.IsDefault ? " (Padrão)" : null);

                // If WMI reports more than one default, each later one replaces the earlier one in
                // defaultPrinter, so only the last one seen ends up in the returned list.
                if (pi.IsDefault)
                    defaultPrinter = pi;
                else
                    listPrinters.Add(pi);
            }

            // Sorting by DisplayName happens before the default is inserted, so the default always
            // sits at index 0 whatever its name.
            listPrinters = listPrinters.OrderBy(a => a.DisplayName).ToList();

            if (defaultPrinter != null)
                listPrinters.Insert(0, defaultPrinter);

            return listPrinters;
        }

        /// <summary>
        /// Prints a one-page diagnostic sheet on the named printer. Unlike the order methods it has
        /// no try/catch, so errors from the print system reach the caller.
        /// </summary>
        public void PrintPrinterTest(string printerName)
        {
            PrintDocument printDocument = new PrintDocument();

            printDocument.DocumentName = "CyraRel Teste de impressão";
            printDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
            // The handler must be attached before Print is called, because Print raises PrintPage
            // for each page the document produces.
            printDocument.PrintPage += new PrintPageEventHandler(PrintTest_PrintPage);
            printDocument.Print();
        }

        /// <summary>
        /// Lays out the diagnostic sheet: title, application version, current time, printer,
        /// machine and operating system. It then adds the local server test address and the
        /// printable area when they are available.
        /// </summary>
        private void PrintTest_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The order tickets start at (0, 0), but this page starts at the margin's left and
            // top, here (5, 0).
            Point startingPoint = new Point(defaultMargin.Left, defaultMargin.Top);

            startingPoint = PrintLine(e, "Teste de impressão", fontBig, startingPoint);
            startingPoint = PrintLine(e, $"{appGlobalConfiguration.APPLICATION_TITLE} v{UtilsDesktop.GetAppVersion(false)}", fontSmallBold, startingPoint);
            // Each extra 15 units of Y leaves a blank gap between groups of lines.
            startingPoint.Y += 15;
            startingPoint = PrintLine(e, $"Data: {DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}", fontSmall, startingPoint);
            startingPoint.Y += 15;
            startingPoint = PrintLine(e, $"Impressora: {e.PageSettings.PrinterSettings.PrinterName}", fontSmall, startingPoint);
            startingPoint.Y += 15;
            startingPoint = PrintLine(e, $"Computador: {Environment.MachineName}", fontSmall, startingPoint);
            startingPoint = PrintLine(e, $"Sistema Operacional: {Environment.OSVersion.VersionString}{(Environment.Is64BitOperatingSystem ? " (64bits)" : string.Empty)}", fontSmall, startingPoint);
            startingPoint.Y += 15;

            // The local server line prints only when an IP is configured. The IP's dots become
            // dashes so it can sit inside a host name.
            if (!string.IsNullOrEmpty(UtilsConfiguration.LocalServerIp))
            {
                startingPoint = PrintLine(e, $"Url teste desktop: https://local-{UtilsConfiguration.LocalServerIp.Replace(".", "-")}.dsk.example:{UtilsConfiguration.LocalServerPort}/Message/Test", fontSmall, startingPoint);
                startingPoint.Y += 15;
            }

            // Reading the printable area has its own try, so a failure is logged and the rest of
            // the page, including the closing blank line, still prints.
            try
            {
                startingPoint = PrintLine(e, $"PrintableArea: w={(int)e.PageSettings.PrintableArea.Width}, h={(int)e.PageSettings.PrintableArea.Height}", fontSmall, startingPoint);
            }
            catch (Exception ex)
            {
                Utils.Log.WriteError($"Erro ao obter as propriedades da impressora -- {ex.Message}", ex);
            }

            startingPoint.Y += defaultMargin.Bottom;

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            // One page per document: setting HasMorePages to false ends the job after this handler
            // returns.
            e.HasMorePages = false;
        }

        /// <summary>
        /// Prints the table check for a bar tab on the printer numbered print.PrinterNumber.
        /// BarTabPrinterName maps that number to a text of the form "display name,system printer
        /// name". An unknown number throws and is logged, and an empty entry prints nothing.
        /// </summary>
        public void PrintBarTab(BarTabConsumptionPrint print)
        {
            try
            {
                if (!UtilsConfiguration.BarTabPrinterName.ContainsKey(print.PrinterNumber))
                    throw new InvalidOperationException($"Número de impressora inválido: {print.PrinterNumber}");

                string printerDescriptionName = UtilsConfiguration.BarTabPrinterName[print.PrinterNumber];

                // An empty entry returns without printing and without logging.
                if (string.IsNullOrEmpty(printerDescriptionName))
                    return;

                PrintDocument printDocument = new PrintDocument();

                // The job name carries the tab number padded to four digits and the order time.
                // For example, tab 12 at 09:05:03 on printer 2 gives "CyraRel Comanda 0012 Hora
                // 09h05m03s Imp 2".
                printDocument.DocumentName = $"CyraRel Comanda {print.BarTabNumber.ToString("0000")} Hora {print.OrderDate.Hour.ToString("00")}h{print.OrderDate.Minute.ToString("00")}m{print.OrderDate.Second.ToString("00")}s Imp {print.PrinterNumber}";
                // Index 1 is the system printer name. An entry without a comma throws here and is
                // caught and logged below.
                printDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerDescriptionName.Split(',')[1];
                // The lambda captures print, so the handler reads the items, consumption,
                // attendant and the first entry of Companies when the page is drawn. An empty
                // Companies list throws inside Print and is caught below.
                printDocument.PrintPage += new PrintPageEventHandler((sender, args) => PrintBarTab_PrintPage(sender, args, print.BarTabNumber, print.OrderDate, print.ListItems, print.Consumption, print.Companies[0], print.attendant));
                printDocument.Print();
            }
            catch (Exception ex)
            {
                // Errors, including those raised inside the page handler during Print, are logged
                // with the tab and printer number and are not rethrown.
                Utils.Log.WriteError($"Erro na impressão do pedido da comanda {print.BarTabNumber}, na impressora número: {print.PrinterNumber} -- Erro: {ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Prints a kitchen or bar production ticket on one numbered printer. Printer lookup
        /// follows the same rules as PrintBarTab, and the part of the map entry before the comma
        /// becomes the ticket header.
        /// </summary>
        public void PrintConsumptionItems(ConsumptionPrintItem item)
        {
            try
            {
                if (!UtilsConfiguration.BarTabPrinterName.ContainsKey(item.PrinterNumber))
                    throw new InvalidOperationException($"Número de impressora inválido: {item.PrinterNumber}");

                string printerName = UtilsConfiguration.BarTabPrinterName[item.PrinterNumber];

                if (string.IsNullOrEmpty(printerName))
                    return;

                PrintDocument printDocument = new PrintDocument();

                printDocument.DocumentName = $"CyraRel Comanda {item.BarTabNumber.ToString("0000")} Hora {item.OrderDate.Hour.ToString("00")}h{item.OrderDate.Minute.ToString("00")}m{item.OrderDate.Second.ToString("00")}s Imp {item.PrinterNumber}";
                printDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerName.Split(',')[1];
                // printerName is split again inside the lambda when the page is drawn, and index 0
                // is used as the header text.
                printDocument.PrintPage += new PrintPageEventHandler((sender, args) => PrintConsumptionsItems_PrintPage(sender, args, item.BarTabNumber, printerName.Split(',')[0], item.OrderDate, item.ListItems, item.ListItemCategoryNotes, item.Consumption, item.CurrentPrinterCount, item.TotalPrinterCount));
                // A ticket is sent only when at least one item is new or canceled. A list whose
                // items are only changed builds the document but never prints it.
                var newOrCanceledItems = item.ListItems.Where(x => x.IsNew || x.IsCanceled).ToList();

                if (newOrCanceledItems.Count > 0)
                {
                    printDocument.Print();
                }
            }
            catch (Exception ex)
            {
                Utils.Log.WriteError($"Erro na impressão do pedido da comanda {item.BarTabNumber}, na impressora número: {item.PrinterNumber} -- Erro: {ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Draws the customer check: company header, item table, subtotal, service fee, total, head
        /// count and value per person. Canceled items are left out and the rest are sorted by
        /// ItemName.
        /// </summary>
        private void PrintBarTab_PrintPage(object sender, PrintPageEventArgs e, long barTabNumber, DateTime orderDate, List<ConsumptionItem> listItems, Consumption consumption, Company company, string attendant)
        {
            Point startingPoint = new Point();

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            // The rows of '=' and '-' in the bigger font serve as rules. Their length is fixed
            // text, not derived from the printable width.
            startingPoint = PrintLine(e, "======================", fontBigger, startingPoint);

            startingPoint = PrintLine(e, company.Name.ToUpper(), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("TELEFONE: {0}", company.Phone), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("CNPJ: {0}", company.CNPJ), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("IE: {0}", company.IE), fontSmallBold, startingPoint);

            startingPoint = PrintLine(e, string.Format("DATA: {0}", orderDate.ToString("dd/MM/yyyy HH:mm:ss")), fontSmallBold, startingPoint);
            // The attendant name is cut to 35 characters and uppercased so the line fits.
            // attendant must not be null.
            startingPoint = PrintLine(e, string.Format("SOLICITANTE: {0}", attendant.Length > 35 ? attendant.Substring(0, 35).ToUpper() : attendant.ToUpper()), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);
            startingPoint = PrintLine(e, "".PadLeft(5, ' ') + string.Format("--- MESA/COMANDA {0} ---", barTabNumber), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, "".PadLeft(10, ' ') + string.Format("CONFERENCIA DE MESA", ""), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, "----------------------------------------", fontSmallBold, startingPoint);
            // Header columns are 20, 4, 8 and 8 characters wide. The item rows use 20, 4, 7 and 7
            // plus two spaces, also 40 in total, so in the monospaced font the values sit under
            // their headers.
            startingPoint = PrintLine(e, "DESCRIÇÃO".PadRight(20) + "QTD".PadRight(4) + "VL.UNIT".PadRight(8) + "VL.ITEM".PadRight(8), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------------------------", fontSmallBold, startingPoint);

            List<ConsumptionItem> listBarTabItems = listItems.Where(x => !x.IsCanceled).OrderBy(c => c.ItemName).ToList();

            double totalValueBarTab = 0;
            double tipValue = 0;
            double totalValueWithTip = 0;
            double totalValueTipByPerson = 0;

            foreach (ConsumptionItem item in listBarTabItems)
            {
                // Names longer than 18 characters are cut to 18, and every name is padded to 20.
                // Unit and total values are formatted in the current culture and any '.' becomes
                // ','. For example, unit 12.5 and total 25 print as "  12,50" and "  25,00". The
                // amount is not converted this way.
                startingPoint = PrintLine(e, (item.ItemName.Length > 18 ? item.ItemName.Substring(0, 18).ToUpper().PadRight(20) : item.ItemName.ToUpper().PadRight(20))
                                              + string.Format("{0:0.0}", item.ItemAmount).PadRight(4)
                                              + string.Format("{0:0.00}", item.ItemUnitValue).Replace(".", ",").PadLeft(7)
                                              + string.Format("{0:0.00}", item.ItemTotalValue).Replace(".", ",").PadLeft(7) + "".PadLeft(2, ' '), fontSmallBold, startingPoint);

                // Only children flagged as additional items are printed and added to the subtotal;
                // other children are neither shown nor charged here. ChildrenConsumptionItems must
                // not be null for any non-canceled item.
                foreach (ConsumptionItem child in item.ChildrenConsumptionItems)
                {
                    if (child.IsAdditionalItem.GetValueOrDefault())
                    {
                        startingPoint = PrintLine(e, (child.ItemName.Length > 18 ? child.ItemName.Substring(0, 18).ToUpper().PadRight(20) : child.ItemName.ToUpper().PadRight(20))
                                                  + string.Format("{0:0.0}", child.ItemAmount).PadRight(4)
                                                  + string.Format("{0:0.00}", child.ItemUnitValue).Replace(".", ",").PadLeft(7)
                                                  + string.Format("{0:0.00}", child.ItemTotalValue).Replace(".", ",").PadLeft(7) + "".PadLeft(2, ' '), fontSmallBold, startingPoint);
                        totalValueBarTab = totalValueBarTab + child.ItemTotalValue;
                    }
                }
                // The subtotal is the sum of each printed item's ItemTotalValue plus its
                // additional children's totals. For example, a 25.00 item with a 5.00 additional
                // child adds 30.00.
                totalValueBarTab = totalValueBarTab + item.ItemTotalValue;
            }

            // tipValue holds the fee amount, not a percentage. For a subtotal of 100.00 and
            // TipPercentage 10 it is 10.00, giving a total of 110.00. When UseServiceWaiterTip is
            // 0 the fee stays 0.
            if (company.UseServiceWaiterTip != 0)
            {
                tipValue = (totalValueBarTab) * (Convert.ToDouble(company.TipPercentage) / 100);
            }


            totalValueWithTip = totalValueBarTab + tipValue;
            // ClientQuantity.Value throws when the quantity is null. With 0, the double division
            // gives Infinity or NaN instead of throwing. For example, a subtotal of 80.00 at 10%
            // gives 88.00, and 4 people pay 22.00 each.
            totalValueTipByPerson = totalValueWithTip / consumption.ClientQuantity.Value;
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);
            // The value is already a string from ToString("0.00"), so the {0:0.0} format has no
            // effect and two decimals print. Labels are padded left to 30 characters and values to
            // 8.
            startingPoint = PrintLine(e, string.Format("SUBTOTAL: {0}", "").PadLeft(30) + string.Format("R$ {0:0.0}", totalValueBarTab.ToString("0.00")).PadLeft(8) + "".PadLeft(2, ' '), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("TAXA DE SERVIÇO " + company.TipPercentage.ToString() + "%: {0}", "").PadLeft(30) + string.Format("R$ {0:0.0}", tipValue.ToString("0.00")).PadLeft(8) + "".PadLeft(2, ' '), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("TOTAL GERAL: {0}", "").PadLeft(30) + string.Format("R$ {0:0.0}", totalValueWithTip.ToString("0.00")).PadLeft(8) + "".PadLeft(2, ' '), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);

            var lastConsumptionItem = listItems.OrderBy(consumptionItem => consumptionItem.Date).LastOrDefault();

            startingPoint = PrintLine(e, string.Format("TEMPO DE PERMANENCIA: {0}", "*******"), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("NUMERO DE PESSOAS: {0}", consumption.ClientQuantity), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("VALOR POR PESSOAS: {0}", totalValueTipByPerson.ToString("0.00")), fontSmallBold, startingPoint);
            // The identification line appears only when the consumption carries a client alias.
            if (consumption.ClientAlias != null)
            {
                startingPoint = PrintLine(e, string.Format("IDENTIFICAÇÃO : {0}", consumption.ClientAlias), fontSmallBold, startingPoint);
            }
            startingPoint = PrintLine(e, "======================", fontBigger, startingPoint);

            // The footer is right-aligned to 38 characters, and the blank lines after it add space
            // at the end of the ticket.
            startingPoint = PrintLine(e, appGlobalConfiguration.CREATED_BY.PadLeft(38), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            e.HasMorePages = false;
        }

        /// <summary>The children of a kitchen-ticket line as they print: two lines group only when these match.</summary>
        private static string ChildrenKey(ConsumptionItem item)
        {
            // A null children list serializes like an empty one, so a line with null children and
            // a line with no children group together.
            return JsonConvert.SerializeObject((item.ChildrenConsumptionItems ?? new List<ConsumptionItem>()).Select(c => new { c.ItemID, c.ItemAmount, c.ItemNotes, c.ItemObservation }));
        }

        /// <summary>
        /// Draws the production ticket. Sections come in this order: NOVO (new, not canceled,
        /// grouped), ALTERADO (changed) and CANCELADO (canceled and changed). Each heading prints
        /// only when its section has items, and a footer with attendant, head count and alias
        /// follows.
        /// </summary>
        private void PrintConsumptionsItems_PrintPage(object sender, PrintPageEventArgs e, long barTabNumber, string printerDisplayName, DateTime orderDate,
                                                      List<ConsumptionItem> listItems, List<ItemCategoryNote> listItemCategoryNotes, Consumption consumption, int currentPrinterCount, int totalPrinterCount)
        {
            // The header name is cut to 20 characters so the page counter fits on the same
            // 30-character line.
            printerDisplayName = printerDisplayName.Length > 20 ? printerDisplayName.Substring(0, 20) : printerDisplayName;

            Point startingPoint = new Point();

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, "======================", fontBigger, startingPoint);

            // The counter is padded left to fill the rest of 30 characters. For example, "COZINHA"
            // (7 characters) plus "1/2" padded to 23 makes a 30-character line.
            startingPoint = PrintLine(e, printerDisplayName.ToUpper() + string.Format("{0}/{1}", currentPrinterCount, totalPrinterCount).PadLeft(30 - printerDisplayName.Length, ' '), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, orderDate.ToString("dd/MM/yyyy HH:mm:ss"), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);
            startingPoint = PrintLine(e, "".PadLeft(8, ' ') + string.Format("--- MESA {0} ---", barTabNumber), fontMediumBold, startingPoint);

            // This shortens the AttendantUserName of the caller's last item to 15 characters in
            // place, so the change stays on that object after printing. Last throws on an empty
            // list, but PrintConsumptionItems prints only when some item is new or canceled, so
            // the list is never empty here.
            if (listItems.Last().AttendantUserName.Length > 15)
                listItems.Last().AttendantUserName = listItems.Last().AttendantUserName.Substring(0, 15);

            int barTabLength = barTabNumber.ToString().Length + listItems.Last().AttendantUserName.Length;
            int spaceLength = 22 - barTabLength;

            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);
            startingPoint = PrintLine(e, "QTD".PadRight(8) +
                                                "PRODUTO", fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);

            List<ConsumptionItem> groupedItems = new List<ConsumptionItem>();
            // The JSON round-trip copies the new items, so adding amounts during grouping changes
            // the copies and not the caller's ConsumptionItem objects.
            List<ConsumptionItem> newItemList = JsonConvert.DeserializeObject<List<ConsumptionItem>>(JsonConvert.SerializeObject(listItems.Where(x => x.IsNew && !x.IsCanceled)));

            foreach (ConsumptionItem item in newItemList)
            {
                // Items are grouped only when ItemID, notes, observation and children all match.
                // For example, two lines of 1.000 of the same plain dish print as one 2.000 line,
                // while the same dish with a different note or children stays separate. Each key
                // appears at most once in groupedItems, so SingleOrDefault cannot find two.
                string children = ChildrenKey(item);
                ConsumptionItem groupedItem = groupedItems.SingleOrDefault(x =>
                                                                            x.ItemID == item.ItemID
                                                                            && x.ItemNotes == item.ItemNotes
                                                                            && x.ItemObservation == item.ItemObservation
                                                                            && ChildrenKey(x) == children
                                                                        );
                // The first occurrence of a key is kept and later ones add their amounts to it.
                // Grouped lines therefore show the first item's name, notes and children.
                if (groupedItem == null)
                {
                    groupedItems.Add(item);
                }
                else
                {
                    groupedItem.ItemAmount += item.ItemAmount;
                }
            }

            if (groupedItems.Count() > 0)
                startingPoint = PrintLine(e, "(NOVO)", fontMediumBold, startingPoint);

            foreach (ConsumptionItem item in groupedItems)
            {
                string lineToPrint = "";
                // Names print in slices of 24 characters. The first slice follows the amount, and
                // each further slice is indented 7 spaces to sit under the name. For example, a
                // 30-character name prints 24 characters, then the last 6 on the next line.
                int endChar = 24;

                string strToPrint = item.ItemName.ToUpper();
                if (strToPrint.Length < 24)
                {
                    endChar = strToPrint.Length;
                }

                // The amount uses three decimals with ',' as the separator and is padded to 7
                // characters, so 2 becomes "2,000  ".
                lineToPrint = string.Format("{0:0.000}", item.ItemAmount).Replace(".", ",").PadRight(7) + strToPrint.Substring(0, endChar);
                startingPoint = PrintLine(e, lineToPrint, fontMediumBold, startingPoint);

                // endChar stays 24 until the remaining text is shorter, so the loop ends once the
                // final slice takes whatever is left.
                strToPrint = strToPrint.Length > endChar ? strToPrint.Substring(endChar, (strToPrint.Length - endChar)) : "";
                while (strToPrint != "")
                {
                    if (strToPrint.Length < 24)
                    {
                        endChar = strToPrint.Length;
                    }

                    lineToPrint = "       " + strToPrint.Substring(0, endChar);
                    startingPoint = PrintLine(e, lineToPrint, fontMediumBold, startingPoint);
                    strToPrint = strToPrint.Length > endChar ? strToPrint.Substring(endChar, (strToPrint.Length - endChar)) : "";
                }

                // Notes and observation are joined with a comma, notes first, into one id list for
                // GetItemNotesText. For example, notes "3" and observation "12" give "3,12".
                string notesAndObservationIds = string.Empty;

                if (!string.IsNullOrEmpty(item.ItemNotes))
                    notesAndObservationIds += item.ItemNotes;

                if (!string.IsNullOrEmpty(item.ItemObservation))
                {
                    if (!string.IsNullOrEmpty(notesAndObservationIds))
                        notesAndObservationIds += ",";

                    notesAndObservationIds += item.ItemObservation;
                }

                if (!string.IsNullOrEmpty(notesAndObservationIds))
                    startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIds, listItemCategoryNotes), fontSmallBold, startingPoint);

                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

                // Children print under the parent with a "--->" prefix and their own notes. Names
                // longer than 20 characters are wrapped by PrintLongItemNames, and a blank line
                // follows each child.
                if (item.ChildrenConsumptionItems != null)
                {
                    foreach (ConsumptionItem child in item.ChildrenConsumptionItems)
                    {
                        startingPoint = PrintLine(e, (string.Format("---> {0:0.000} ", child.ItemAmount)).Replace(".", ",").PadRight(6)
                                  + (child.ItemName.Length > 20 ? PrintLongItemNames(child.ItemName.ToUpper()) : child.ItemName.ToUpper()), fontMediumBold, startingPoint);

                        string notesAndObservationIdsChildren = string.Empty;

                        if (!string.IsNullOrEmpty(child.ItemNotes))
                            notesAndObservationIdsChildren += child.ItemNotes;

                        if (!string.IsNullOrEmpty(child.ItemObservation))
                        {
                            if (!string.IsNullOrEmpty(notesAndObservationIdsChildren))
                                notesAndObservationIdsChildren += ",";

                            notesAndObservationIdsChildren += child.ItemObservation;
                        }

                        if (!string.IsNullOrEmpty(notesAndObservationIdsChildren))
                            startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsChildren, listItemCategoryNotes), fontSmallBold, startingPoint);

                        startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
                    }
                }
            }

            // Changed items are read from the original list and are not grouped. Only items that
            // are neither new nor canceled qualify.
            var changedItems = listItems.Where(x => !x.IsNew && !x.IsCanceled && x.Changed);

            if (changedItems.Count() > 0)
            {
                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

                startingPoint = PrintLine(e, "(ALTERADO)", fontMediumBold, startingPoint);
            }

            foreach (ConsumptionItem item in changedItems)
            {
                // Names longer than 24 characters go through PrintLongItemNames, whose result
                // contains line breaks. PrintLine measures the whole multi-line text, so Y moves
                // below all of its lines.
                startingPoint = PrintLine(e, string.Format("{0:0.000}", item.ItemAmount).Replace(".", ",").PadRight(7) +
                                    (item.ItemName.Length > 24 ? PrintLongItemNames(item.ItemName.ToUpper()) :
                                            item.ItemName.ToUpper()), fontMediumBold, startingPoint);

                string notesAndObservationIdsChanged = string.Empty;

                if (!string.IsNullOrEmpty(item.ItemNotes))
                    notesAndObservationIdsChanged += item.ItemNotes;

                if (!string.IsNullOrEmpty(item.ItemObservation))
                {
                    if (!string.IsNullOrEmpty(notesAndObservationIdsChanged))
                        notesAndObservationIdsChanged += ",";

                    notesAndObservationIdsChanged += item.ItemObservation;
                }

                if (!string.IsNullOrEmpty(notesAndObservationIdsChanged))
                    startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsChanged, listItemCategoryNotes), fontSmallBold, startingPoint);

                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            }

            // Canceled items are listed only if Changed is also set; a canceled item without
            // Changed does not appear.
            var itemsRemoved = listItems.Where(x => x.IsCanceled && x.Changed);

            if (itemsRemoved.Count() > 0)
            {
                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

                startingPoint = PrintLine(e, "(CANCELADO)", fontMediumBold, startingPoint);
            }

            foreach (ConsumptionItem item in itemsRemoved)
            {
                startingPoint = PrintLine(e, string.Format("{0:0.000}", item.ItemAmount).Replace(".", ",").PadRight(7) +
                                     (item.ItemName.Length > 24 ? PrintLongItemNames(item.ItemName.ToUpper()) :
                                             item.ItemName.ToUpper()), fontMediumBold, startingPoint);

                string notesAndObservationIdsRemoved = string.Empty;

                if (!string.IsNullOrEmpty(item.ItemNotes))
                    notesAndObservationIdsRemoved += item.ItemNotes;

                if (!string.IsNullOrEmpty(item.ItemObservation))
                {
                    if (!string.IsNullOrEmpty(notesAndObservationIdsRemoved))
                        notesAndObservationIdsRemoved += ",";

                    notesAndObservationIdsRemoved += item.ItemObservation;
                }

                if (!string.IsNullOrEmpty(notesAndObservationIdsRemoved))
                    startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsRemoved, listItemCategoryNotes), fontSmallBold, startingPoint);

                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            }

            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);

            // The attendant shown comes from the item with the latest Date. OrderBy is stable, so
            // when dates are equal the last such item in list order wins.
            var lastConsumptionItem = listItems.OrderBy(consumptionItem => consumptionItem.Date).LastOrDefault();

            if (lastConsumptionItem != null)
                startingPoint = PrintLine(e, string.Format("ATENDENTE : {0}", lastConsumptionItem.AttendantUserName), fontSmallBold, startingPoint);

            // The head count prints as the raw nullable value, which is empty when it is null.
            startingPoint = PrintLine(e, string.Format("QTD DE PESSOA(S) : {0}", consumption.ClientQuantity), fontSmallBold, startingPoint);
            if (consumption.ClientAlias != null)
            {
                startingPoint = PrintLine(e, string.Format("IDENTIFICAÇÃO : {0}", consumption.ClientAlias), fontSmallBold, startingPoint);
            }
            startingPoint = PrintLine(e, "======================", fontBigger, startingPoint);

            startingPoint = PrintLine(e, appGlobalConfiguration.CREATED_BY.PadLeft(38), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            e.HasMorePages = false;
        }

        /// <summary>
        /// Wraps a name at spaces into lines shorter than 24 characters, each starting with a space
        /// and separated by "\r\n". For example, "FILE DE FRANGO GRELHADO COM ARROZ" becomes " FILE
        /// DE FRANGO GRELHADO\r\n COM ARROZ", because adding COM to the 23-character line would
        /// reach 27. A single word of 23 or more characters is kept whole.
        /// </summary>
        private string PrintLongItemNames(string itemName)
        {
            string[] strWords = itemName.Split(' ');
            string returnStr = "";
            string line = "";

            for (int i = 0; i < strWords.Length; i++)
            {
                // The +1 counts the joining space even for the first word, so a line never exceeds
                // 23 characters.
                if ((line.Length + strWords[i].Length + 1) < 24)
                {
                    line = line + ((line.Length == 0)?"":" ") + strWords[i];
                }
                else
                {
                    returnStr = returnStr + " " + line + "\r\n";
                    line = strWords[i];
                }
                // The last word's line is appended without a trailing line break.
                if (i == strWords.Length-1)
                {
                    returnStr = returnStr + " " + line;
                }
            }

            return returnStr;
        }

        //Método para impressão de etiquetas genéricas de produtos a venda
        public void PrintItemTickets(List<OperationItem> itemList, string companyName, string columns)
        {
            try
            {
                // One timestamp is taken for the whole batch, so every job name shows the same
                // time.
                DateTime printDate = DateTime.Now;
                // ListPrinters runs a WMI query, and it is called once here, before the loops.
                PrinterInfo printerInfo = ListPrinters().FirstOrDefault(x => x.IsDefault);

                // The exception exists only to reach the catch below, where it is logged.
                if (printerInfo == null)
                {
                    throw new InvalidOperationException(string.Format("Impressora padrão não encontrada!"));
                }

                foreach (OperationItem item in itemList)
                {
                    for (int i = 0; i < item.Amount; i++)
                    {
                        PrintDocument printDocument = new PrintDocument();

                        printDocument.DocumentName = $"CyraRel Tickects {string.Empty} Hora {printDate.Hour.ToString("00")}h{printDate.Minute.ToString("00")}m{printDate.Second.ToString("00")}s Imp {printerInfo.Name}";
                        printDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerInfo.Name;
                        // The lambda captures the foreach variable, and each iteration has its own
                        // copy, so every label gets its own item.
                        printDocument.PrintPage += new PrintPageEventHandler((sender, args) => PrintItemTickets_PrintPage(sender, args, companyName, item, printerInfo, printDate, columns));
                        printDocument.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log.WriteError($"Erro na impressão dos tickets de item -- Erro: {ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Draws one label: company name, item name, sale value and a point-of-sale stamp, each
        /// centered by character count, followed by a separator. A non-empty columns value switches
        /// to smaller fonts and shorter line lengths.
        /// </summary>
        private void PrintItemTickets_PrintPage(object sender, PrintPageEventArgs e, string companyName, OperationItem item, PrinterInfo printerInfo, DateTime printDate, string columns)
        {
            Point startingPoint = new Point();

            // These are the numbers of characters that fit on a line in each font, and they feed
            // GetCenteredText. They must change together with the fonts, as they do below.
            int mediumBoldLineLength    = 32;
            int smallBoldLineLength     = 41;
            int biggerLineLength        = 23;

            string separationLine       = "-------------------------";

            if (!string.IsNullOrEmpty(columns))
            {
                // These assign the instance fields, not locals, so every later page of any kind
                // drawn by this PrinterBusiness instance uses the smaller fonts.
                fontBig             = new Font("Courier New", 10, FontStyle.Bold);
                fontBigger          = new Font("Courier New", 11, FontStyle.Bold);
                fontMedium          = new Font("Courier New", 8);
                fontMediumBold      = new Font("Courier New", 8, FontStyle.Bold);
                fontSmall           = new Font("Courier New", 6);
                fontSmallBold       = new Font("Courier New", 6, FontStyle.Bold);

                biggerLineLength     = 19;
                mediumBoldLineLength = 26;
                smallBoldLineLength  = 36;

                separationLine      = "---------------------";
            }

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

            startingPoint = PrintLine(e, GetCenteredText(companyName, mediumBoldLineLength), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

            startingPoint = PrintLine(e, GetCenteredText(item.Name, biggerLineLength), fontBigger, startingPoint);
            // A null SaleValue prints as 0. The format adds group separators and two decimals in
            // the current culture; for example, 1234.5 gives "R$ 1,234.50" under a culture that
            // uses ',' for groups.
            startingPoint = PrintLine(e, GetCenteredText(item.SaleValue.GetValueOrDefault().ToString("R$ #,##0.00"), mediumBoldLineLength), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

            startingPoint = PrintLine(e, GetCenteredText($"PDV1 | {DateTime.Now.ToString("dd/MM/yyyy HH:mm:sss")}", smallBoldLineLength), fontSmallBold, startingPoint);

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

            // Linha de separacao entre os tickets
            startingPoint = PrintLine(e, separationLine, fontBig, startingPoint);

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

            e.HasMorePages = false;
        }

        private string CutPageCommand()
        {
            string ESC = Convert.ToString((char)27);
            string GS  = Convert.ToString((char)29);

            return $"{ESC}@{GS}V{(char)1}";
        }

        private Image GetBarcodeImage(byte[] byteArrayIn)
        {
            using (var ms = new MemoryStream(byteArrayIn))
            {
                return Image.FromStream(ms);
            }
        }

        /// <summary>
        /// Left-pads text to center it within maxLength characters and uppercases it. For example,
        /// "Café" in 32 gets (32 - 4) / 2 = 14 spaces. Text at or over maxLength is only
        /// uppercased. inputText must not be null.
        /// </summary>
        private string GetCenteredText(string inputText, int maxLength)
        {
            if (inputText.Length < maxLength)
            {
                int offset = (maxLength - inputText.Length) / 2;
                if (offset * 2 + inputText.Length > maxLength) offset--;

                return new string(' ', offset) + inputText.ToUpper();
            }
            else
            {
                return inputText.ToUpper();
            }
        }

        /// <summary>
        /// Prints a delivery or take-out ticket on the numbered printer, with the page counter
        /// supplied by the caller. Printer lookup follows PrintBarTab's rules. Unlike
        /// PrintConsumptionItems, it prints even when no item is new or canceled.
        /// </summary>
        public void PrintDeliveryConsumptionItem(DeliveryConsumption deliveryConsumption, ConsumptionPrintItem item, int currentPrinterNumber, int totalPrinterNumber)
        {
            try
            {
                if (!UtilsConfiguration.BarTabPrinterName.ContainsKey(item.PrinterNumber))
                    throw new InvalidOperationException($"Número de impressora inválido: {item.PrinterNumber}");

                string printerName = UtilsConfiguration.BarTabPrinterName[item.PrinterNumber];

                if (string.IsNullOrEmpty(printerName))
                    return;

                PrintDocument printDocument = new PrintDocument();

                printDocument.DocumentName = $"CyraRel Comanda {item.BarTabNumber.ToString("0000")} Hora {item.OrderDate.Hour.ToString("00")}h{item.OrderDate.Minute.ToString("00")}m{item.OrderDate.Second.ToString("00")}s Imp {item.PrinterNumber}";
                printDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerName.Split(',')[1];
                // The part of the map entry before the comma becomes the header. The handler reads
                // deliveryConsumption for the client, status and attendant.
                printDocument.PrintPage += new PrintPageEventHandler((sender, args) => PrintDeliveryConsumptionItem_PrintPage(sender, args, printerName.Split(',')[0], deliveryConsumption, item.ListItems, item.ListItemCategoryNotes, currentPrinterNumber, totalPrinterNumber));
                printDocument.Print();
            }
            catch (Exception ex)
            {
                Utils.Log.WriteError($"Erro na impressão do pedido da comanda {item.BarTabNumber}, na impressora número: {item.PrinterNumber} -- Erro: {ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Draws the delivery ticket with the same NOVO, ALTERADO and CANCELADO sections as the
        /// table ticket. Items are not grouped, and the delivery's status overrides the item flags.
        /// </summary>
        private void PrintDeliveryConsumptionItem_PrintPage(object sender, PrintPageEventArgs e, string printerDisplayName, 
                                                            DeliveryConsumption deliveryConsumption, List<ConsumptionItem> listItems, List<ItemCategoryNote> listItemCategoryNotes, 
                                                            int currentPrinterNumber, int totalPrinterNumber)
        {
            Point startingPoint = new Point();

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, "==========================", fontBig, startingPoint);

            // Unlike the table ticket, the counter is padded to a fixed 20 characters after the
            // name instead of filling a 30-character total, and the name is not cut.
            startingPoint = PrintLine(e, printerDisplayName.ToUpper() + string.Format("{0}/{1}", currentPrinterNumber, totalPrinterNumber).PadLeft(20), fontMediumBold, startingPoint);
            // The time printed here is when the ticket is drawn, while DATA and HORA below come
            // from the order's Date.
            startingPoint = PrintLine(e, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);

            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            // Sequence is zero-padded to three digits. For example, a take-out order with Sequence
            // 7 gives "--- PEDIDO BALCÃO 007 ---", which is 25 characters.
            string deliveryLabel = string.Format("--- {0} {1:000} ---", (deliveryConsumption.IsTakeOut ? "PEDIDO BALCÃO" : "PEDIDO DE ENTREGA"), deliveryConsumption.Sequence);

            int totalLabelChar = 32;
            // The label is centered in 32 characters with equal padding on both sides: for 25
            // characters that is (32 - 25) / 2 = 3 spaces on each side. A label longer than 32
            // gives negative padding, so no spaces are added.
            int sidePadding = (totalLabelChar - deliveryLabel.Length) / 2;
            StringBuilder contentToPrint = new StringBuilder();

            for (int i = 0; i < sidePadding; i++)
                contentToPrint.Append(" ");
            contentToPrint.Append(deliveryLabel);
            for (int i = 0; i < sidePadding; i++)
                contentToPrint.Append(" ");

            startingPoint = PrintLine(e, contentToPrint.ToString(), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            // Client name and address lines are optional. The address prints only when Client,
            // Address and Number are all present, and then Address and Quarter are uppercased, so
            // those must not be null either.
            if (deliveryConsumption.Client != null && deliveryConsumption.Client.Name != null)
                startingPoint = PrintLine(e, string.Format("NOME : {0}", deliveryConsumption.Client.Name.ToUpper()), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("TEL. : {0}", deliveryConsumption.Phone), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("DATA : {0}", deliveryConsumption.Date.ToString("dd/MM/yyyy")), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Format("HORA : {0}", deliveryConsumption.Date.ToString("HH:mm")), fontMediumBold, startingPoint);
            if (deliveryConsumption.Client != null && deliveryConsumption.Client.Address != null && deliveryConsumption.Client.Address.Number != null)
                startingPoint = PrintLine(e, string.Format("END. : {0}", string.Format("{0}, {1} {2} - {3}", 
                                                                                       deliveryConsumption.Client.Address.Address.ToUpper(),
                                                                                       deliveryConsumption.Client.Address.Number.ToUpper(),
                                                                                       string.IsNullOrEmpty(deliveryConsumption.Client.Address.Complement) ? string.Empty : string.Format("- {0}", deliveryConsumption.Client.Address.Complement.ToUpper()),
                                                                                       deliveryConsumption.Client.Address.Quarter.ToUpper()
                                                                                       )), fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);
            startingPoint = PrintLine(e, "QTD".PadRight(8) +
                                                "PRODUTO", fontMediumBold, startingPoint);
            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);

            // Status is compared through a short cast of the DeliveryConsumptionStatus enum. A
            // canceled delivery shows no NOVO section.
            var newItemList = listItems.Where(x => x.IsNew && !x.IsCanceled && deliveryConsumption.Status != (short)RalsaZo.Models.Enums.DeliveryConsumptionStatus.Canceled);

            if (newItemList.Count() > 0)
                startingPoint = PrintLine(e, "(NOVO)", fontMediumBold, startingPoint);

            // Each new item prints in list order with its notes and children, and items are not
            // combined.
            foreach (ConsumptionItem item in newItemList)
            {
                startingPoint = PrintLine(e, string.Format("{0:0.000}", item.ItemAmount).Replace(".", ",").PadRight(7) +
                                                (item.ItemName.Length > 24 ? PrintLongItemNames(item.ItemName.ToUpper()) :
                                                        item.ItemName.ToUpper()), fontMediumBold, startingPoint);

                string notesAndObservationIdsNew = string.Empty;

                if (!string.IsNullOrEmpty(item.ItemNotes))
                    notesAndObservationIdsNew += item.ItemNotes;
                
                if (!string.IsNullOrEmpty(item.ItemObservation))
                {
                    if (!string.IsNullOrEmpty(notesAndObservationIdsNew))
                        notesAndObservationIdsNew += ",";

                    notesAndObservationIdsNew += item.ItemObservation;
                }
                
                if (!string.IsNullOrEmpty(notesAndObservationIdsNew))
                    startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsNew, listItemCategoryNotes), fontSmallBold, startingPoint);

                if (item.ChildrenConsumptionItems != null)
                {
                    foreach (ConsumptionItem child in item.ChildrenConsumptionItems)
                    {
                        // Children print their linked Item's name rather than ItemName, so each
                        // child here needs a non-null Item.
                        startingPoint = PrintLine(e, string.Format("{0:0.000}", child.ItemAmount).Replace(".", ",").PadRight(7) +
                                                (child.Item.Name.Length > 24 ? PrintLongItemNames(child.Item.Name.ToUpper()) :
                                                        child.Item.Name.ToUpper()), fontSmallBold, startingPoint);

                        string notesAndObservationIdsChild = string.Empty;

                        if (!string.IsNullOrEmpty(child.ItemNotes))
                            notesAndObservationIdsChild += child.ItemNotes;

                        if (!string.IsNullOrEmpty(child.ItemObservation))
                        {
                            if (!string.IsNullOrEmpty(notesAndObservationIdsChild))
                                notesAndObservationIdsChild += ",";
                            
                            notesAndObservationIdsChild += child.ItemObservation;
                        }

                        if (!string.IsNullOrEmpty(notesAndObservationIdsChild))
                            startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsChild, listItemCategoryNotes), fontSmallBold, startingPoint);

                        startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
                    }
                }

                // A blank line separates each new item, including its children, from the next.
                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            }

            var changedItems = listItems.Where(x => !x.IsNew && !x.IsCanceled && x.Changed && deliveryConsumption.Status != (short)RalsaZo.Models.Enums.DeliveryConsumptionStatus.Canceled).ToList();

            if(changedItems.Count() > 0)
            {
                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

                startingPoint = PrintLine(e, "(ALTERADO)", fontMediumBold, startingPoint);
            }

            foreach (ConsumptionItem item in changedItems)
            {
                startingPoint = PrintLine(e, string.Format("{0:0.000}", item.ItemAmount).Replace(".", ",").PadRight(7) +
                                    (item.ItemName.Length > 24 ? PrintLongItemNames(item.ItemName.ToUpper()) :
                                            item.ItemName.ToUpper()), fontMediumBold, startingPoint);

                string notesAndObservationIdsModified = string.Empty;

                if (!string.IsNullOrEmpty(item.ItemNotes))
                    notesAndObservationIdsModified += item.ItemNotes;

                if (!string.IsNullOrEmpty(item.ItemObservation))
                {
                    if (!string.IsNullOrEmpty(notesAndObservationIdsModified))
                        notesAndObservationIdsModified += ",";

                    notesAndObservationIdsModified += item.ItemObservation;
                }

                if (!string.IsNullOrEmpty(notesAndObservationIdsModified))
                    startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsModified, listItemCategoryNotes), fontSmallBold, startingPoint);

                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            }

            // An item counts as canceled when it is canceled and changed, or when the whole
            // delivery has the Canceled status. In the second case every item in the list is
            // printed here.
            var removedItems = listItems.Where(x => (x.IsCanceled && x.Changed || deliveryConsumption.Status == (short)RalsaZo.Models.Enums.DeliveryConsumptionStatus.Canceled)).ToList();

            if (removedItems.Count() > 0)
            {
                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);

                startingPoint = PrintLine(e, "(CANCELADO)", fontMediumBold, startingPoint);
            }

            foreach (ConsumptionItem item in removedItems)
            {
                startingPoint = PrintLine(e, string.Format("{0:0.000}", item.ItemAmount).Replace(".", ",").PadRight(7) +
                                     (item.ItemName.Length > 24 ? PrintLongItemNames(item.ItemName.ToUpper()) :
                                             item.ItemName.ToUpper()), fontMediumBold, startingPoint);

                string notesAndObservationIdsRemoved = string.Empty;

                if (!string.IsNullOrEmpty(item.ItemNotes))
                    notesAndObservationIdsRemoved += item.ItemNotes;

                if (!string.IsNullOrEmpty(item.ItemObservation))
                {
                    if (!string.IsNullOrEmpty(notesAndObservationIdsRemoved))
                        notesAndObservationIdsRemoved += ",";

                    notesAndObservationIdsRemoved += item.ItemObservation;
                }

                if (!string.IsNullOrEmpty(notesAndObservationIdsRemoved))
                    startingPoint = PrintLine(e, GetItemNotesText(notesAndObservationIdsRemoved, listItemCategoryNotes), fontSmallBold, startingPoint);

                startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            }

            startingPoint = PrintLine(e, "----------------------", fontBigger, startingPoint);

            // Attendant and its Name must be set, since this line reads both directly.
            startingPoint = PrintLine(e, string.Format("ATENDENTE : {0}", deliveryConsumption.Attendant.Name.ToUpper()), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, "==========================", fontBig, startingPoint);

            startingPoint = PrintLine(e, appGlobalConfiguration.CREATED_BY.PadLeft(38), fontSmallBold, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            startingPoint = PrintLine(e, string.Empty, fontSmall, startingPoint);
            e.HasMorePages = false;
        }

        /// <summary>
        /// Prints arbitrary text as one page on the default printer in the bigger font. Errors,
        /// including a missing default printer, are logged.
        /// </summary>
        public void Print(string printerNumbers, string content)
        {
            try
            {
                DateTime printDate = DateTime.Now;
                PrinterInfo printerInfo = ListPrinters().FirstOrDefault(x => x.IsDefault);

                if (printerInfo == null)
                {
                    throw new InvalidOperationException(string.Format("Impressora padrão não encontrada!"));
                }

                PrintDocument printDocument = new PrintDocument();

                printDocument.DocumentName = $"CyraRel Print {string.Empty} Hora {printDate.Hour.ToString("00")}h{printDate.Minute.ToString("00")}m{printDate.Second.ToString("00")}s Imp {printerInfo.Name}";
                printDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerInfo.Name;
                printDocument.PrintPage += new PrintPageEventHandler((sender, args) => Print_PrintPage(sender, args, content));
                printDocument.Print();
            }
            catch (Exception ex)
            {
                Utils.Log.WriteError($"Erro na impressão dos tickets de item -- Erro: {ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        private void Print_PrintPage(object sender, PrintPageEventArgs e, string content)
        {
            Point startingPoint = new Point(0, 0);
            // The content goes through PrintLine, which breaks it into pieces that fit the
            // printable width. No further page is produced, however long the text is.
            startingPoint = PrintLine(e, content, fontBigger, startingPoint);
            e.HasMorePages = false;
        }

        /// <summary>
        /// Turns a comma-separated list of note ids into one "     - NAME" line per entry, all
        /// uppercased. An id that parses to 0, or has no match in listItemCategoryNotes, prints as
        /// its own text. For example, "3,12" with note 3 named "Sem cebola" and no note 12 gives "
        /// - SEM CEBOLA\r\n     - 12".
        /// </summary>
        private string GetItemNotesText(string notesIds, List<ItemCategoryNote> listItemCategoryNotes)
        {
            string[] strNoteStringIds = notesIds.Split(new char[] { ',' });
            string[] strNotesStrings  = new string[strNoteStringIds.Length];
            string strRetorno = "     - ";

            for (int index = 0; index < strNoteStringIds.Length; index++)
            {
                // Each entry is trimmed before parsing, but the fallback for an unmatched id
                // prints the untrimmed text.
                int noteID = RalsaZo.Library.Parser.ToInt32(strNoteStringIds[index].Trim());
                ItemCategoryNote note = null;

                if(noteID != 0)
                    note = listItemCategoryNotes.FirstOrDefault(a => a.ID == noteID);
                
                // The separator goes before every entry after the first, so the result has no
                // trailing line break.
                if(index > 0)
                    strRetorno += "\r\n     - ";

                strRetorno += string.Format("{0}", note == null ? strNoteStringIds[index] : note.Name);
            }

            return strRetorno.ToUpper();
        }

        /// <summary>
        /// Shorthand overloads that use a black brush, the default margin and, unless one is given,
        /// the shared StringFormat.
        /// </summary>
        private Point PrintLine(PrintPageEventArgs e, string text, Font font, Point point)
        {
            return PrintLine(e, text, font, point, Brushes.Black, defaultMargin, stringFormat);
        }

        private Point PrintLine(PrintPageEventArgs e, string text, Font font, Point point, StringFormat stringFormat)
        {
            return PrintLine(e, text, font, point, Brushes.Black, defaultMargin, stringFormat);
        }

        /// <summary>
        /// Draws text at point and returns the point moved down by the height drawn. Empty text
        /// still advances by one line of the font's height, which is how callers make blank lines.
        /// Text narrower than the printable width is drawn once; wider text is cut into pieces that
        /// each fit.
        /// </summary>
        private Point PrintLine(PrintPageEventArgs e, string text, Font font, Point point, Brush brush, Margins margins, StringFormat format)
        {
            if (text == null || text.Length == 0)
            {
                // Drawing "\r\n" puts nothing visible on paper, and the advance comes from the
                // font height on the next line.
                e.Graphics.DrawString("\r\n", font, brush, point.X, point.Y, format);
                point.Y += (int)font.GetHeight(e.Graphics);
                return point;
            }

            int printableAreaHeight = (int)e.PageSettings.PrintableArea.Height;
            int printableAreaWidth = (int)e.PageSettings.PrintableArea.Width;
            // A print system that reports no printable area (Mono leaves it empty) gets the width
            // inside the page margins instead; with 0 every line would be cut letter by letter.
            if (printableAreaWidth == 0)
                printableAreaWidth = e.MarginBounds.Width;

            // endChar is a length for Substring, not an end index: each piece is
            // text.Substring(startChar, endChar).
            int startChar = 0;
            int endChar = text.Length;

            //Calcula a área ocupada pelo texto na impressora
            SizeF size = e.Graphics.MeasureString(text, font);

            string strToPrint = string.Empty;

            //Caso o tamanho do texto (em largura - horizontal) a ser impresso seja menor que a maior largura da impressora, imprimir o texto em uma unica linha
            if (size.Width < printableAreaWidth)
            {
                e.Graphics.DrawString(text, font, brush, point.X, point.Y, format);
                point.Y += (int)size.Height;
                return point;
            }

            //Caso contrário, imprimir texto em múltiplas linhas
            do
            {
                // The piece is shortened 5 characters at a time until it fits. For example, a
                // 60-character text where 43 characters fit tries 60, 55, 50 and 45, then prints
                // 40. The next pass starts at 40 with 20 left, which fits, so the text ends after
                // two pieces.
                while (endChar > 1)
                {
                    strToPrint = text.Substring(startChar, endChar);
                    size = e.Graphics.MeasureString(strToPrint, font);

                    if (size.Width < printableAreaWidth)
                        break;
                    else
                        endChar -= 5;
                }

                e.Graphics.DrawString(strToPrint, font, brush, point.X, point.Y, format);
                // Y moves down by the measured height of the piece just drawn.
                point.Y += (int)size.Height;

                // Pieces are cut at any character, not at word boundaries. Once the start plus the
                // last length reaches the end of the text, the loop stops.
                if (startChar + endChar < text.Length)
                {
                    startChar += strToPrint.Length;
                    endChar = text.Length - startChar;
                }
                else
                    break;
            }
            while (text.Length > 0);

            return point;
        }
    }
}
