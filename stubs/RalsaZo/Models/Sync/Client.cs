namespace RalsaZo.Models.Sync
{
    /// <summary>Customer of a consumption, delivery or operation.</summary>
    public class Client
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string CPF { get; set; }
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public AddressInfo Address { get; set; }
    }

    /// <summary>A postal address (client's, or the company's billing address).</summary>
    public class AddressInfo
    {
        public string Address { get; set; }
        public string Number { get; set; }
        public string Complement { get; set; }
        public string Quarter { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public int CityIbgeCode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public int CountryCode { get; set; }
    }
}
