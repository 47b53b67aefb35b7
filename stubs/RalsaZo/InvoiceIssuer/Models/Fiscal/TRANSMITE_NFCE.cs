namespace RalsaZo.InvoiceIssuer.Models.Fiscal
{
    /// <summary>
    /// How the caller wants CalcAndSend to treat an NFC-e (the desktop passes CONTINGENCIA_LOCAL for
    /// NFC-e, ALWAYS_TRANSMIT otherwise). This issuer transmits in both cases; an NFC-e issued
    /// off-line (tpEmis 9) is GenerateContingency's job.
    /// </summary>
    public enum TRANSMITE_NFCE
    {
        ALWAYS_TRANSMIT = 0,
        CONTINGENCIA_LOCAL = 1,
    }
}
