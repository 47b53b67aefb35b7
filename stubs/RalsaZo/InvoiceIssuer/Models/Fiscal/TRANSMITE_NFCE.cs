namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// How CalcAndSend treats an NFC-e: ALWAYS_TRANSMIT sends to the authority and reports its
    /// answer; CONTINGENCIA_LOCAL also sends, but issues the NFC-e offline (tpEmis 9) when the
    /// authority cannot be reached.
    /// </summary>
    public enum TRANSMITE_NFCE
    {
        ALWAYS_TRANSMIT = 0,
        CONTINGENCIA_LOCAL = 1,
    }
}
