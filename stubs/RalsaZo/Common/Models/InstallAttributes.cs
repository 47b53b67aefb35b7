namespace RalsaZo.Common.Models
{
    /// <summary>
    /// The installation (tenant) a request belongs to.
    /// </summary>
    public class InstallAttributes
    {
        public int InstallID { get; set; }
        public string Domain { get; set; }
        public bool IsFake { get; set; }

        /// <summary>
        /// Attributes known only by the install ID, for callers that run outside the ERP (the desktop).
        /// </summary>
        public static InstallAttributes CreateFake(int installID)
        {
            return new InstallAttributes { InstallID = installID, IsFake = true };
        }
    }
}
