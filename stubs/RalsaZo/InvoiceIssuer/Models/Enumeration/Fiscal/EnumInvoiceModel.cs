namespace RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal
{
    /// <summary>
    /// Modelo do documento fiscal. The program spells the members three ways (SendForm, CancelForm,
    /// NFeForm); each spelling has the same value.
    /// </summary>
    public enum EnumInvoiceModel
    {
        NFe = 1, NFE = 1, eNFe = 1,
        NFCe = 2, NFCE = 2, eNFCe = 2,
        NFSe = 3, NFSE = 3, eNFSE = 3,
        CFe = 4, CFE = 4, eSAT = 4,
        CTe = 6, CTE = 6,
    }

    public enum EnumPersonEntityType
    {
        Physic = 1,
        Legal = 2,
    }
}
