using RalsaZo.Common.Models;
using RalsaZo.Models.Sync;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalsaZo.Business.Sync
{
    /// <summary>
    /// The layout of the PDV's local database (the local server's SQLite file): every table that
    /// SyncData fills or that the local server writes, with its columns in order. The first column
    /// is the key. Tables filled by the PDV keep the PDV's ids; the consumption tables number their
    /// own rows. Each call builds new objects, so callers may change what they get.
    /// </summary>
    public class PdvTableStructureBusiness
    {
        private const string PDV_KEY = "ID INTEGER PRIMARY KEY";
        private const string LOCAL_KEY = "ID INTEGER PRIMARY KEY AUTOINCREMENT";

        public PdvTableStructureBusiness()
        {
        }

        public Task<List<TableStructure>> ListTableStructureAsync(RequestInfoMup requestInfo)
        {
            var tables = new List<TableStructure>
            {
                Table(TablesEnum.Company, PDV_KEY, "OmegaID INTEGER", "Name TEXT", "TradeName TEXT", "Phone TEXT", "Email TEXT", "CNPJ TEXT", "IE TEXT", "IM TEXT",
                      "TaxRegimeID INTEGER", "Domain TEXT", "DesktopEnabled INTEGER", "DesktopVersion TEXT", "DesktopPort INTEGER", "A1Enabled INTEGER",
                      "DesktopLocalServerIp TEXT", "DesktopLocalServerPort INTEGER", "UseBarTab INTEGER", "UseBarTabServer INTEGER", "UseKitchenPrinter INTEGER",
                      "UseButtonGroupPrinter INTEGER", "UseServiceWaiterTip INTEGER", "TipPercentage REAL", "ConsumptionLimit REAL",
                      "QRCodeNfceTokenID TEXT", "QRCodeNfceTokenCsc TEXT", "CfeSignature TEXT"),
                Table(TablesEnum.Users, PDV_KEY, "Number INTEGER", "Name TEXT", "Login TEXT", "Password TEXT", "Email TEXT", "ShortPassword TEXT", "OperatorID INTEGER", "Active INTEGER"),
                Table(TablesEnum.Seller, PDV_KEY, "Number INTEGER", "Name TEXT", "Active INTEGER"),
                Table(TablesEnum.ItemCategory, PDV_KEY, "Name TEXT", "PrinterNumbers TEXT"),
                Table(TablesEnum.ItemCategoryNote, PDV_KEY, "ItemCategoryID INTEGER", "Name TEXT"),
                Table(TablesEnum.Items, PDV_KEY, "ItemID TEXT", "Name TEXT", "Barcode TEXT", "ItemCategoryID INTEGER", "SaleValue REAL", "Unit TEXT", "PrinterNumbers TEXT",
                      "IsCombo INTEGER", "IsCombined INTEGER", "Active INTEGER"),
                Table(TablesEnum.ItemTags, PDV_KEY, "TagID INTEGER", "ItemID TEXT", "Name TEXT"),
                Table(TablesEnum.AdditionalItemTags, "AdditionalItemTagID INTEGER PRIMARY KEY", "TagID INTEGER", "ItemID TEXT", "Name TEXT"),
                Table(TablesEnum.CombinedItemTags, "CombinedItemTagID INTEGER PRIMARY KEY", "TagID INTEGER", "ItemID TEXT", "Name TEXT"),
                Table(TablesEnum.ComboItems, PDV_KEY, "ItemID TEXT", "Name TEXT", "ItemAmount REAL"),
                Table(TablesEnum.ComboItemTags, PDV_KEY, "ComboItemID INTEGER", "TagID INTEGER", "IsExtra INTEGER"),
                Table(TablesEnum.Grid, PDV_KEY, "Name TEXT", "Columns INTEGER", "Rows INTEGER"),
                Table(TablesEnum.ButtonGroups, PDV_KEY, "Name TEXT", "OrderNumber INTEGER", "Color TEXT"),
                Table(TablesEnum.Buttons, PDV_KEY, "ButtonGroupID INTEGER", "Name TEXT", "OrderNumber INTEGER", "Color TEXT"),
                Table(TablesEnum.ButtonItem, PDV_KEY, "ButtonID INTEGER", "ItemID INTEGER"),
                Table(TablesEnum.ButtonGroupPrinters, PDV_KEY, "ButtonGroupID INTEGER", "PrinterNumber INTEGER"),
                Table(TablesEnum.ButtonItemComboPrinters, PDV_KEY, "ButtonItemID INTEGER", "PrinterNumber INTEGER"),
                Table(TablesEnum.ButtonComboItemPrinters, PDV_KEY, "ComboItemID INTEGER", "PrinterNumber INTEGER"),
                Table(TablesEnum.BarTabs, PDV_KEY, "Number INTEGER", "Name TEXT", "ConsumptionID INTEGER", "IsBartab INTEGER", "ParentIdBartab INTEGER", "PosSquareID INTEGER", "PosPrintQueueID INTEGER"),
                Table(TablesEnum.BarTabPrinters, PDV_KEY, "BarTabID INTEGER", "PrinterNumber INTEGER"),
                Table(TablesEnum.BarTabChangeReasonList, PDV_KEY, "Name TEXT", "ReasonTypeID INTEGER"),
                Table(TablesEnum.ConsumptionPrinters, PDV_KEY, "BarTabID INTEGER", "PrinterNumber INTEGER"),
                Table(TablesEnum.Pos_Square, PDV_KEY, "Name TEXT", "Active INTEGER"),
                Table(TablesEnum.Pos_Print_Queue, PDV_KEY, "Name TEXT", "PrintQueue TEXT", "PrintQueueCopy TEXT", "PrintQueueContingency TEXT", "PrintQuantity INTEGER", "Active INTEGER"),
                Table(TablesEnum.Pos_Print_Queue_Square, PDV_KEY, "PosSquareID INTEGER", "PosSquareName TEXT", "PosPrintQueueID INTEGER", "PosPrintQueueName TEXT",
                      "PrintQueue TEXT", "PrintQueueCopy TEXT", "PrintQueueContingency TEXT", "PrintQuantity INTEGER", "Active INTEGER"),
                Table(TablesEnum.Consumptions, LOCAL_KEY, "StartDate DATETIME", "StartUserID INTEGER", "EndDate DATETIME", "EndUserID INTEGER", "IsCanceled INTEGER",
                      "ClientQuantity INTEGER", "IsCourtesy INTEGER", "CourtesyLimit REAL", "CourtesyUserID INTEGER", "ConsumptionLimit REAL", "DeliveryTypeID INTEGER",
                      "Block INTEGER", "ClientCpf TEXT", "ClientCnpj TEXT", "ClientName TEXT", "ClientAlias TEXT", "ClientEmail TEXT",
                      "BillRequestDate DATETIME", "BillPrintDate DATETIME", "BarTabNumber TEXT", "OperationID TEXT"),
                Table(TablesEnum.ConsumptionItems, LOCAL_KEY, "ConsumptionID INTEGER", "Date DATETIME", "UserID INTEGER", "AttendantUserID INTEGER", "ItemID TEXT",
                      "ItemName TEXT", "ItemBarcode TEXT", "ItemAmount REAL", "ItemUnitValue REAL", "ItemTotalValue REAL", "IsCanceled INTEGER", "CanceledUserID INTEGER",
                      "MovedToConsumptionID INTEGER", "MovedUserID INTEGER", "ItemNotes TEXT", "ItemObservation TEXT", "PrinterNumbers TEXT", "ItemInformation TEXT",
                      "ParentConsumptionItemID INTEGER", "ExcludeBilling INTEGER", "IsAdditionalItem INTEGER"),
                Table(TablesEnum.ConsumptionEvents, LOCAL_KEY, "ReasonTypeID INTEGER", "ConsumptionID INTEGER", "Name TEXT", "UserID INTEGER", "Date DATETIME", "BarTabNumberFrom INTEGER"),
                Table(TablesEnum.ConsumptionItemEvents, LOCAL_KEY, "ConsumptionItemID INTEGER", "ReasonID INTEGER", "Name TEXT", "UserID INTEGER", "Date DATETIME",
                      "BarTabNumberTo INTEGER", "BarTabNumberFrom INTEGER"),
            };

            return Task.FromResult(tables);
        }

        /// <summary>
        /// Each column is "Name TYPE [constraints]": the type token is what PRAGMA table_info
        /// reports back, the whole text after the name is the CREATE TABLE type.
        /// </summary>
        private static TableStructure Table(TablesEnum table, params string[] columns)
        {
            return new TableStructure
            {
                Name = table.ToString(),
                ColumnDefitions = columns.Select((column, index) =>
                {
                    string[] parts = column.Split(new[] { ' ' }, 2);
                    string fullType = parts[1];
                    return new TableColumnDefinition
                    {
                        CID = index,
                        Name = parts[0],
                        Type = fullType.Split(' ')[0],
                        IsPrimaryKey = fullType.Contains("PRIMARY KEY"),
                        FullType = fullType,
                    };
                }).ToList()
            };
        }
    }
}
