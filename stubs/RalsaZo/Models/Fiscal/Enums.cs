namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// Invoice model; the values are those of the issuer's EnumInvoiceModel, so a JSON copy keeps the model.
    /// </summary>
    public enum InvoiceModelEnum
    {
        NFe = 1,
        NFCe = 2,
        NFSe = 3,
        SAT = 4,
        CTe = 6,
    }

    /// <summary>
    /// Where the invoice comes from: a PDV sale, or an item list with quantities.
    /// </summary>
    public enum InvoiceOriginEnum
    {
        Order = 1,
        PDV = 2,
        ItemQuantity = 3,
    }

    /// <summary>
    /// How the invoice is issued: online, in contingency (SAT) or offline (NFC-e, tpEmis 9).
    /// </summary>
    public enum InvoiceGenerationModeEnum
    {
        Online = 1,
        Contingency = 2,
        Offline = 3,
    }

    public enum PersonType
    {
        Physic = 1,
        Legal = 2,
    }
}
