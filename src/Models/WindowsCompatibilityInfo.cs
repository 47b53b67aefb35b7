/*
 * Result of a Windows check, built only through the three factories when set from outside, since
 * both setters are private. Only the service-pack factory sets both flags true, and
 * NeedServicePack stays false in the other two.
 */
namespace CyraRel.Models
{
    public class WindowsCompatibilityInfo
    {
        public bool WindowsSupported { get; private set; }
        public bool NeedServicePack { get; private set; }

        public static WindowsCompatibilityInfo CreateIncompatible()
        {
            return new WindowsCompatibilityInfo { WindowsSupported = false };
        }

        public static WindowsCompatibilityInfo CreateNeedServicePack()
        {
            return new WindowsCompatibilityInfo { WindowsSupported = true, NeedServicePack = true };
        }

        public static WindowsCompatibilityInfo CreateCompatible()
        {
            return new WindowsCompatibilityInfo { WindowsSupported = true };
        }
    }
}
