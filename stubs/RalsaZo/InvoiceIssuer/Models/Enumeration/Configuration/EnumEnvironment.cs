namespace RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration
{
    /// <summary>
    /// Ambiente da SEFAZ (tpAmb): 1 produção, 2 homologação. Both spellings the program uses.
    /// </summary>
    public enum EnumEnvironment
    {
        Production = 1, Producao = 1,
        Homologation = 2, Homologacao = 2,
    }

    public enum EnumMethodRequest
    {
        Send = 1,
        Inquire = 2,
        SkipNumber = 4,
        SendEvent = 5,
        Cancel = 6,
        SendSync = 11,
    }
}
