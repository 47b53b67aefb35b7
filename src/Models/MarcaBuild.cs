/*
 * Build-time constants for brand, assembly, version, server, package, installer and SQLite file
 * names. Const values are compiled into each place that uses them, so a change needs a rebuild of
 * that code.
 */
namespace CyraRel.Models
{
    internal static class MarcaBuild
    {
        public const string Marca = "FenvaLix";
        public const string Assembly = "TelleRa";
        public const string Versao = "1.0.0.0";
        public const string UrlServidor = "https://desktop.retaildesk.example";
        public const string Pacote = "TelleRa.rar";
        public const string Msi = "TelleRa.Setup.msi";
        public const int SourceId = 103;
        public const string Sqlite = "TelleRa.sqlite";
        public const string UrlDotNet = "https://desktop.retaildesk.example/NDP47-KB3186497-x86-x64-AllOS-ENU.exe";
    }
}
