using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.DataAccess.Location
{
    /// <summary>
    /// Brazilian states: UF and IBGE code (the first two digits of a city's IBGE code).
    /// </summary>
    public class LocationDataAccess
    {
        private static readonly Dictionary<string, int> States = new Dictionary<string, int>
        {
            { "RO", 11 }, { "AC", 12 }, { "AM", 13 }, { "RR", 14 }, { "PA", 15 }, { "AP", 16 }, { "TO", 17 },
            { "MA", 21 }, { "PI", 22 }, { "CE", 23 }, { "RN", 24 }, { "PB", 25 }, { "PE", 26 }, { "AL", 27 }, { "SE", 28 }, { "BA", 29 },
            { "MG", 31 }, { "ES", 32 }, { "RJ", 33 }, { "SP", 35 },
            { "PR", 41 }, { "SC", 42 }, { "RS", 43 },
            { "MS", 50 }, { "MT", 51 }, { "GO", 52 }, { "DF", 53 },
        };

        /// <summary>IBGE code of a state, 0 when the UF is unknown.</summary>
        public int GetStateIbgeCode(string uf)
        {
            return uf != null && States.TryGetValue(uf.Trim().ToUpperInvariant(), out var code) ? code : 0;
        }

        /// <summary>UF of a state (or of a city, by its IBGE code), null when unknown.</summary>
        public string GetStateUF(int ibgeCode)
        {
            while (ibgeCode >= 100) ibgeCode /= 10;
            return States.Where(s => s.Value == ibgeCode).Select(s => s.Key).FirstOrDefault();
        }
    }
}
