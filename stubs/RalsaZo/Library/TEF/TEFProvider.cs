using System;
using System.Collections.Concurrent;
using RalsaZo.Library.TEF.Models;
using RalsaZo.Library.TEF.Sitef;

namespace RalsaZo.Library.TEF
{
    /// <summary>
    /// One provider per TEF type for the life of the program: a card dialogue spans several HTTP calls,
    /// so its state lives here.
    /// </summary>
    public abstract class TEFProvider
    {
        private static readonly ConcurrentDictionary<TEFTypeEnum, TEFProvider> instances = new ConcurrentDictionary<TEFTypeEnum, TEFProvider>();

        public static TEFProvider Instance(TEFTypeEnum type)
        {
            return instances.GetOrAdd(type, Create);
        }

        private static TEFProvider Create(TEFTypeEnum type)
        {
            switch (type)
            {
                case TEFTypeEnum.SiTef:
                    return new SitefProvider(new CliSiTef());
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), "Tipo de TEF não suportado: " + type);
            }
        }

        public abstract TEFResponse SetConfig(TEFConfig config);
        public abstract TEFResponse StartTransaction(TEFRequest request, DateTime date);
        public abstract TEFResponse ContinueTransaction(string value);
        public abstract TEFResponse ConfirmTransaction(TEFRequest request, DateTime date);
        public abstract TEFResponse CancelTransaction(TEFRequest request, DateTime date);
        public abstract TEFResponse GetPendentTransactions(TEFRequest request);
        public abstract TEFResponse GetManagementMenu(TEFRequest request);
    }
}
