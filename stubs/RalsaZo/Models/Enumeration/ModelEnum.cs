namespace RalsaZo.Models.Enumeration
{
    /// <summary>
    /// Invoice model IDs of the ERP (CFE is the consumer invoice, shown as NFC-e).
    /// </summary>
    public enum ModelEnum
    {
        NFE = 1,
        CFE = 2,
        NFS = 3,
        CTE = 6,
    }
}
