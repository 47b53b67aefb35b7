using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalsaZo.Business.Fiscal;
using RalsaZo.Common.Models;
using RalsaZo.Interfaces.Logging;
using RalsaZo.Models.Sync;

namespace RalsaZo.Business.Sync
{
    /// <summary>
    /// Turns what the PDV synchronises into the ERP's documents.
    /// </summary>
    public class SyncBusiness
    {
        private readonly ILoggerMup loggerMup;
        private readonly IConfigurationMup configurationMup;
        private readonly InvoiceBusiness invoiceBusiness;
        private readonly bool isOffline;

        public SyncBusiness(ILoggerMup loggerMup, IConfigurationMup configurationMup, InvoiceBusiness invoiceBusiness, bool isOffline)
        {
            this.loggerMup = loggerMup;
            this.configurationMup = configurationMup;
            this.invoiceBusiness = invoiceBusiness;
            this.isOffline = isOffline;
        }

        /// <summary>
        /// The coupon (order) of a PDV operation: its items with their totals, its payments, the client and
        /// the company's billing address. An operation without items gives no coupon.
        /// </summary>
        public Task<Order> ConvertOperationToCouponAsync(RalsaZo.Common.Models.RequestInfoMup requestInfo, Operation operation, Pdv pdv, AddressInfo companyAddress)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));
            if (operation.Items == null || operation.Items.Count == 0)
                throw new InvalidOperationException(string.Format("A operação {0} não possui itens", operation.ID));

            var items = operation.Items.Select(i => new OperationItem
            {
                ID = i.ID,
                ItemID = i.ItemID,
                Name = i.Name,
                Barcode = i.Barcode,
                Unit = string.IsNullOrEmpty(i.Unit) ? "UN" : i.Unit,
                Amount = i.Amount,
                SaleValue = i.SaleValue ?? 0,
                DiscountValue = i.DiscountValue ?? 0,
                IncreaseValue = i.IncreaseValue ?? 0,
                // The item total is the gross value (quantity x price) when the PDV did not send it.
                TotalValue = i.TotalValue ?? Math.Round(i.Amount * (i.SaleValue ?? 0), 2),
                Ncm = i.Ncm,
                Cest = i.Cest,
                Origin = i.Origin ?? 0,
                TaxCalculationID = i.TaxCalculationID,
                TransactionNatureID = i.TransactionNatureID,
            }).ToList();

            var order = new Order
            {
                ID = operation.ID,
                OperationID = operation.ID,
                PdvID = pdv != null ? pdv.PdvID : operation.PdvID,
                Date = operation.Date,
                Client = operation.Client,
                CompanyAddress = companyAddress,
                Items = items,
                Payments = operation.Payments ?? new List<OperationPayment>(),
                DiscountValue = operation.DiscountValue,
                IncreaseValue = operation.IncreaseValue,
                ChangeValue = operation.ChangeValue,
                TotalValue = operation.TotalValue,
            };

            loggerMup?.Information(null, string.Format("Operação {0} convertida em cupom ({1} itens)", operation.ID, items.Count));
            return Task.FromResult(order);
        }
    }
}
