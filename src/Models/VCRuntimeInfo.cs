/*
 * Three independent flags; nothing in the class keeps Installed consistent with the others.
 */
namespace CyraRel.Models
{
    public class VCRuntimeInfo
    {
        public bool Installed { get; set; }
        public bool Has32BitInstalled { get; set; }
        public bool Has64BitInstalled { get; set; }
    }
}
