/*
 * Integer-backed enumerations for the models. Every member has an explicit value, so the numbers,
 * not the declaration order, are what gets stored or exchanged, and they must stay fixed.
 */
namespace CyraRel.Models
{
    public enum CertificateTypeEnum
    {
        None = 0,
        A1 = 1,
        A3 = 2
    }

    public enum CheckUpdateStatusEnum
    {
        Updated = 0,
        NeedUpdate = 1,
        NeedUpdateDotNet = 2,
        WindowsIncompatible = 3,
        NeedWindowsServicePack = 4
    }

    public enum FirewallRuleActions
    {
        Allow = 0,
        Block = 1
    }

    public enum FirewallRuleDirections
    {
        None = 0,
        In = 1,
        Out = 2
    }

    public enum FirewallRuleInterfaceTypes
    {
        All = 0,
        Domain = 1,
        Private = 2,
        Public = 3
    }

    public enum FirewallRuleProtocols
    {
        Any = 0,
        Tcp = 1,
        Udp = 2
    }

    public enum LocalServerErpStatus
    {
        NotChecked = 0,
        Correct = 1,
        Invalid = 2
    }

    /// <summary>
    /// Running is 6 here but 5 in MainServiceStatus, because ErrorIP sits before it, so the two
    /// status types cannot be converted by numeric value.
    /// </summary>
    public enum LocalServerStatus
    {
        NotInitialized = 0,
        Starting = 1,
        NotConfigured = 2,
        ErrorStartService = 3,
        ErrorCheckService = 4,
        ErrorIP = 5,
        Running = 6
    }

    public enum MainServiceStatus
    {
        NotInitialized = 0,
        Starting = 1,
        NotConfigured = 2,
        ErrorStartService = 3,
        ErrorCheckService = 4,
        Running = 5
    }

    /// <summary>
    /// No member has the value 0, so an unset field of this type holds 0, which matches no name.
    /// </summary>
    public enum RequestTypeEnum
    {
        Send = 1,
        Cancel = 2,
        SkipNumber = 3,
        GenerateContingencyNfce = 4,
        Correction = 5,
        Inquire = 6
    }

    public enum SqlOperationType
    {
        Insert = 0,
        InsertOrReplace = 1,
        Update = 2
    }
}
