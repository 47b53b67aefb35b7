namespace RalsaZo.Models.Sync
{
    /// <summary>
    /// A user of the installation (table Users). Login is stored RC4-encrypted with the company's
    /// OmegaID and Password as CryptographyHelper.GetHashedPassword(Email, password).
    /// </summary>
    public class User
    {
        public string ID { get; set; }
        public long Number { get; set; }
        public string Name { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string ShortPassword { get; set; }
        public long? OperatorID { get; set; }
        public bool? Active { get; set; }
    }

    /// <summary>Seller (table Seller).</summary>
    public class Seller
    {
        public string ID { get; set; }
        public long Number { get; set; }
        public string Name { get; set; }
        public bool? Active { get; set; }
    }
}
