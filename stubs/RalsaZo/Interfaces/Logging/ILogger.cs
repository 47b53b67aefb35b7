using System;

namespace RalsaZo.Interfaces.Logging
{
    /// <summary>
    /// Log sink the maker's libraries write to; the program hands in its own implementation.
    /// </summary>
    public interface ILoggerMup
    {
        void Information(RequestInfoMup requestInfo, string message, string details = null);
        void Error(RequestInfoMup requestInfo, string message, Exception exception = null, string details = null);
    }

    /// <summary>
    /// Log sink of the invoice issuer (SoapClient, ProviderService, InvoiceIssuerBusiness).
    /// </summary>
    public interface ILoggerInvoiceIssuer : ILoggerMup
    {
    }

    /// <summary>
    /// Settings the maker's business classes read (handed in as "configurationMup").
    /// </summary>
    public interface IConfigurationMup
    {
        string this[string key] { get; }
    }
}
