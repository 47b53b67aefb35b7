namespace CyraRel.BusinessDesktop
{
    using RalsaZo.Models.Sync;
    using CyraRel.Models;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a class of Delivery
    /// </summary>
    public class Delivery
    {
        /// <summary>
        /// Represents instance of database configuration
        /// </summary>
        private DatabaseConfig databaseConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="Delivery"/> class
        /// </summary>
        /// <param name="databaseConfig">Database configuration values</param>
        public Delivery(DatabaseConfig databaseConfig)
        {
            this.databaseConfig = databaseConfig;
        }

        /// <summary>
        /// Responsible for printing consumption items
        /// </summary>
        /// <param name="deliveryConsumption">The delivery consumption entity</param>
        /// <param name="consumptionItems">The consumption items</param>
        /// <param name="currentPrinterCount">Number of current printers</param>
        /// <param name="totalPrinterCount">Total number of printers</param>
        public void PrintConsumptionItems(DeliveryConsumption deliveryConsumption, List<ConsumptionItem> consumptionItems,
            int currentPrinterCount, int totalPrinterCount)
        {
            // Create a transaction
            using (DatabaseTransaction databaseTransaction = new DatabaseTransaction(this.databaseConfig))
            {
                // Category Notes
                DataAccess.ItemCategoryNote noteLayer = new DataAccess.ItemCategoryNote(databaseTransaction);
                // Notes are read once and the same list is shared by every printer group.
                List<ItemCategoryNote> itemCategoryNotes = noteLayer.ListItemCategoryNotes();

                // Order By Printer
                Dictionary<int, List<ConsumptionItem>> orderByPrinter = new Dictionary<int, List<ConsumptionItem>>();

                foreach (ConsumptionItem consumptionItem in consumptionItems)
                {
                    // Items with no printer numbers are skipped and never printed.
                    if (string.IsNullOrEmpty(consumptionItem.PrinterNumbers))
                        continue;

                    string[] printers = consumptionItem.PrinterNumbers.Split(',');
                    // Duplicate numbers are removed so an item listed as "2,2" or "2, 2" lands only
                    // once in printer 2's group.
                    printers = printers.Select(x => x.Trim()).Distinct().ToArray();

                    foreach (string printer in printers)
                    {
                        // A number that is not a valid integer makes int.Parse throw, so nothing
                        // prints and the transaction is not committed.
                        if (!orderByPrinter.ContainsKey(int.Parse(printer)))
                            orderByPrinter.Add(int.Parse(printer), new List<ConsumptionItem>());

                        // An item listed as "1,3" is added to both printer 1's group and printer
                        // 3's group.
                        orderByPrinter[int.Parse(printer)].Add(consumptionItem);
                    }
                }

                // Commit the transaction
                databaseTransaction.Commit();

                // Counting continues from currentPrinterCount, so with 2 already printed the first
                // group here is sent as 3 of totalPrinterCount.
                int printerCount = currentPrinterCount;
                foreach (var item in orderByPrinter)
                {
                    ConsumptionPrintItem printItem = new ConsumptionPrintItem();
                    printItem.PrinterNumber = item.Key;
                    printItem.BarTabNumber = 0;
                    // Each group gets its own timestamp, so groups printed for the same order may
                    // carry slightly different times.
                    printItem.OrderDate = System.DateTime.Now;
                    printItem.ListItems = item.Value;
                    printItem.ListItemCategoryNotes = itemCategoryNotes;

                    printerCount++;
                    new PrinterBusiness().PrintDeliveryConsumptionItem(deliveryConsumption, printItem, printerCount, totalPrinterCount);
                }
            }
        }
    }
}
