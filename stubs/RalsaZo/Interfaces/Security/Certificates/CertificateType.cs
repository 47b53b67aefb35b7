namespace RalsaZo.Interfaces.Security.Certificates
{
    /// <summary>
    /// Kind of a signing certificate: from the Windows store, from a PKCS#12 file (A1) or from a
    /// PKCS#11 token (A3). Stored as a number in the saved-certificate list.
    /// </summary>
    public enum CertificateType
    {
        Windows = 0,
        PKCS12 = 1,
        PKCS11 = 2
    }
}
