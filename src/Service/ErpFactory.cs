/*
 * Builds the desktop's business objects and invoice-issuer objects by hand, without a dependency
 * container, and marks each as offline where that flag exists. Most business types go through
 * Create<T>, which fills the widest public constructor by parameter name from a shared logger and
 * configuration plus values from the caller. The issuer objects are chained: CreateSoapClient
 * feeds CreateProviderService, whose result feeds CreateInvoiceIssuer, which wraps the business in
 * InvoiceIssuerClient. EmptyConfiguration is passed wherever an IConfiguration is required and
 * answers every lookup with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RalsaZo.Business;
using RalsaZo.Business.Fiscal;
using RalsaZo.Business.Sync;
using RalsaZo.Common;
using RalsaZo.Common.Models;
using RalsaZo.DataAccess.Location;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.InvoiceIssuer.Interfaces.Business;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.Interfaces.Logging;
using Microsoft.Extensions.Configuration;

namespace CyraRel.Service
{
    internal static class ErpFactory
    {
        public static RalsaZo.Common.Models.RequestInfoMup CreateRequestInfo(int installID = 0)
        {
            // An installID of 0 means use the configured UtilsConfiguration.InstallID, and each
            // call gets a fresh GUID string as its request identifier.
            if (installID == 0) installID = UtilsConfiguration.InstallID;
            return new RalsaZo.Common.Models.RequestInfoMup(ApplicationEnvironmentEnum.Desktop, InstallAttributes.CreateFake(installID), Guid.NewGuid().ToString());
        }
        public static PdvTableStructureBusiness CreatePdvTableStructureBusiness()
        {
            return Create<PdvTableStructureBusiness>();
        }
        public static InvoiceBusiness CreateInvoiceBusiness()
        {
            // The location data access is also built through Create, so it shares the static
            // logger and configuration, and isOffline is forced to true.
            return Create<InvoiceBusiness>(new Dictionary<string, object>
            {
                { "locationDataAccess", Create<LocationDataAccess>() },
                { "isOffline", true }
            });
        }

        public static SyncBusiness CreateSyncBusiness(InvoiceBusiness invoiceBusiness)
        {
            // The given InvoiceBusiness is matched to a constructor parameter named
            // invoiceBusiness, in any casing, and a null here becomes a null argument.
            return Create<SyncBusiness>(new Dictionary<string, object>
            {
                { "invoiceBusiness", invoiceBusiness },
                { "isOffline", true }
            });
        }

        public static RalsaZo.Interfaces.Logging.RequestInfoMup CreateIssuerRequestInfo(int installID = 0)
        {
            // This follows the same rule as CreateRequestInfo, where 0 means use the configured
            // ID, but it builds the logging-namespace request info, and its four trailing
            // arguments are null.
            if (installID == 0) installID = UtilsConfiguration.InstallID;
            return new RalsaZo.Interfaces.Logging.RequestInfoMup(RalsaZo.Enums.Environment.Desktop, installID, Guid.NewGuid().ToString(), null, null, null, null);
        }

        public static SoapClient CreateSoapClient()
        {
            return new SoapClient(Utils.Log.GetLoggerInvoiceIssuer());
        }

        public static ProviderService CreateProviderService(SoapClient soapClient)
        {
            return new ProviderService(soapClient, Utils.Log.GetLoggerInvoiceIssuer(), EmptyConfiguration.Instance);
        }

        public static InvoiceIssuerClient CreateInvoiceIssuer(ProviderService providerService)
        {
            // The third argument is null, InvoiceIssuerControl gets null, and DanfeBusiness reads
            // the empty configuration, so any setting it asks for comes back null.
            var business = new InvoiceIssuerBusiness(providerService, Utils.Log.GetLoggerInvoiceIssuer(), null, EmptyConfiguration.Instance, new InvoiceIssuerControl(null), new DanfeBusiness(EmptyConfiguration.Instance));
            // The request info is created once here, so every call on the returned client shares
            // the same install ID and GUID.
            return new InvoiceIssuerClient(business, CreateIssuerRequestInfo());
        }

        /// <summary>
        /// Every object built through Create receives these same two instances under the names
        /// loggerMup and configurationMup.
        /// </summary>
        private static readonly Logging.Logger ErpLogger = new Logging.Logger();
        private static readonly Logging.DesktopConfigurationMup ErpConfiguration = new Logging.DesktopConfigurationMup();

        /// <summary>
        /// Arguments are resolved by parameter name, ignoring case, in this order: a key in values,
        /// then the parameter's declared default, then the zero value for value types or null for
        /// reference types. Entries in known override the two shared ones. For example, a
        /// constructor (loggerMup, locationDataAccess, isOffline, int retries) called from
        /// CreateInvoiceBusiness gets ErpLogger, the LocationDataAccess, true and 0. A value of the
        /// wrong type makes Invoke throw instead of converting it.
        /// </summary>
        private static T Create<T>(IDictionary<string, object> known = null)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "loggerMup", ErpLogger },
                { "configurationMup", ErpConfiguration }
            };

            if (known != null)
            {
                foreach (var kv in known) values[kv.Key] = kv.Value;
            }

            // Takes the public constructor with the most parameters, and First throws
            // InvalidOperationException when T has none.
            var ctor = typeof(T)
                .GetConstructors(BindingFlags.Instance | BindingFlags.Public)
                .OrderByDescending(c => c.GetParameters().Length)
                .First();

            var args = ctor.GetParameters()
                .Select(p =>
                {
                    if (values.TryGetValue(p.Name, out var v)) return v;
                    if (p.HasDefaultValue) return p.DefaultValue;
                    return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
                })
                .ToArray();

            // Exceptions thrown inside the constructor arrive wrapped in
            // TargetInvocationException.
            return (T)ctor.Invoke(args);
        }
    }

    /// <summary>
    /// Forwards each operation to the matching InvoiceIssuerBusiness method and adds its fixed
    /// request info.
    /// </summary>
    internal sealed class InvoiceIssuerClient
    {
        private readonly InvoiceIssuerBusiness business;
        private readonly RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo;

        public InvoiceIssuerClient(InvoiceIssuerBusiness business, RalsaZo.Interfaces.Logging.RequestInfoMup requestInfo)
        {
            this.business = business;
            this.requestInfo = requestInfo;
        }
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> Send(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.SendAsync(requestInfo, request);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> CalcAndSend(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request, RalsaZo.InvoiceIssuer.Models.Fiscal.TRANSMITE_NFCE isSyncEmission = RalsaZo.InvoiceIssuer.Models.Fiscal.TRANSMITE_NFCE.ALWAYS_TRANSMIT) => business.CalcAndSendAsync(requestInfo, request, isSyncEmission);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> Inquire(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.InquireAsync(requestInfo, request);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> InquireInvoice(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.InquireInvoiceAsync(requestInfo, request);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> Cancel(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.CancelAsync(requestInfo, request);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> SkipNumber(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.SkipNumberAsync(requestInfo, request);
        /// <summary>
        /// Event always asks for EnumMethodRequest.SendEvent, and no other method can be passed
        /// through this client.
        /// </summary>
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> Event(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.EventAsync(requestInfo, request, RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration.EnumMethodRequest.SendEvent);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> GenerateContingency(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.GenerateContingencyAsync(requestInfo, request);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> GenerateContingencyCancel(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.GenerateContingencyCancelAsync(requestInfo, request);
        public Task<RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice> GenerateDanfe(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.GenerateDanfeAsync(requestInfo, request);
        /// <summary>
        /// The two SAT XML calls are synchronous and do not pass the request info.
        /// </summary>
        public RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice GenerateSatXml(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.GenerateSatXml(request);
        public RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice GenerateSatXmlCancel(RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice request) => business.GenerateSatXmlCancel(request);
    }

    /// <summary>
    /// An IConfiguration with no data: every key reads null, writes are discarded, and sections are
    /// empty at any depth.
    /// </summary>
    internal sealed class EmptyConfiguration : IConfiguration
    {
        public static readonly EmptyConfiguration Instance = new EmptyConfiguration();

        public string this[string key] { get => null; set {} }

        public IEnumerable<IConfigurationSection> GetChildren() => new IConfigurationSection[0];
        public Microsoft.Extensions.Primitives.IChangeToken GetReloadToken() => new NeverChangeToken();
        public IConfigurationSection GetSection(string key) => new EmptySection(key);

        private sealed class EmptySection : IConfigurationSection
        {
            /// <summary>
            /// Key and Path both hold only the key passed to GetSection, with no parent prefix.
            /// </summary>
            public EmptySection(string path)
            {
                Path = path;
                Key = path;
            }
            public string this[string key] { get => null; set {} }
            public string Key { get; }
            public string Path { get; }
            public string Value { get => null; set {} }
            public IEnumerable<IConfigurationSection> GetChildren() => new IConfigurationSection[0];
            public Microsoft.Extensions.Primitives.IChangeToken GetReloadToken() => new NeverChangeToken();
            public IConfigurationSection GetSection(string key) => new EmptySection(key);
        }

        /// <summary>
        /// It reports no change and no active callbacks, so callbacks are never invoked and the
        /// returned handle does nothing.
        /// </summary>
        private sealed class NeverChangeToken : Microsoft.Extensions.Primitives.IChangeToken
        {
            public bool HasChanged => false;
            public bool ActiveChangeCallbacks => false;
            public IDisposable RegisterChangeCallback(Action<object> callback, object state) => new NoopDisposable();

            private sealed class NoopDisposable : IDisposable
            {
                public void Dispose() {}
            }
        }
    }
}
