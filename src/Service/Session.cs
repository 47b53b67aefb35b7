using System.Collections.Concurrent;
using CyraRel.Models;

namespace CyraRel.Service
{
    /// <summary>
    /// The SAT coupons sent in this session, by operation ID. An emission is added when it starts and counts
    /// as sent only once its reply is stored.
    /// </summary>
    public static class Session
    {
        private class SatEmission
        {
            public string PdvID;
            public SendSatResponse Response;
        }

        private static readonly ConcurrentDictionary<string, SatEmission> satEmissions = new ConcurrentDictionary<string, SatEmission>();

        public static void AddSatEmission(string pdvId, string operationId)
        {
            satEmissions.TryAdd(operationId, new SatEmission { PdvID = pdvId });
        }

        public static bool ExistsSentSatCoupon(string operationId)
        {
            return operationId != null && satEmissions.TryGetValue(operationId, out SatEmission emission) && emission.Response != null;
        }

        public static SendSatResponse GetSendSatResponse(string id)
        {
            return id != null && satEmissions.TryGetValue(id, out SatEmission emission) ? emission.Response : null;
        }

        public static void UpdateSatEmission(string id, SendSatResponse response)
        {
            satEmissions.AddOrUpdate(id, new SatEmission { Response = response }, (key, emission) => { emission.Response = response; return emission; });
        }

        // The operation's ID is a number in the sync model; CheckCouponSentSat sends it as text.
        public static void AddSatEmission(string pdvId, long operationId) => AddSatEmission(pdvId, operationId.ToString());
        public static bool ExistsSentSatCoupon(long operationId) => ExistsSentSatCoupon(operationId.ToString());
        public static SendSatResponse GetSendSatResponse(long id) => GetSendSatResponse(id.ToString());
        public static void UpdateSatEmission(long id, SendSatResponse response) => UpdateSatEmission(id.ToString(), response);
    }
}
