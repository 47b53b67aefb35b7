// Stand-in for Windows' certutil.exe, the two commands the program runs:
//   [-f] -p PASSWORD -importpfx [STORE] PFXFILE
//   -exportPFX -p PASSWORD STORE SERIAL|THUMBPRINT PFXFILE [NoChain]
// Certificates go to (and come from) Mono's LocalMachine store. Mono's store keeps no private keys, so the key of an
// imported certificate is kept beside it as a record, ~/.config/.mono/certutil/THUMBPRINT.cer and THUMBPRINT.pvk
// (Mono's HttpListener format, which the netsh stand-in reads when it binds that certificate to a port).
using Mono.Security.Authenticode;
using Mono.Security.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

static class Program
{
    static readonly string RecordFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certutil");

    static int Main(string[] args)
    {
        var arguments = args.ToList();
        bool force = arguments.RemoveAll(a => a.Equals("-f", StringComparison.OrdinalIgnoreCase)) > 0;
        string password = null;
        int passwordIndex = arguments.FindIndex(a => a.Equals("-p", StringComparison.OrdinalIgnoreCase));
        if (passwordIndex != -1 && passwordIndex + 1 < arguments.Count)
        {
            password = arguments[passwordIndex + 1];
            arguments.RemoveRange(passwordIndex, 2);
        }

        string verb = arguments.FirstOrDefault() ?? string.Empty;
        List<string> parameters = arguments.Skip(1).ToList();
        try
        {
            switch (verb.ToLowerInvariant())
            {
                case "-importpfx":
                    if (parameters.Count == 0)
                        return Usage(verb);
                    return ImportPfx(parameters.Count > 1 ? parameters[0] : "My", parameters.Last(), password);
                case "-exportpfx":
                    if (parameters.Count < 3)
                        return Usage(verb);
                    return ExportPfx(parameters[0], parameters[1], parameters[2], password, force);
                default:
                    return Usage(verb);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"CertUtil: {verb} command FAILED: 0x80070057 (WIN32: 87 ERROR_INVALID_PARAMETER)");
            Console.WriteLine($"CertUtil: {ex.Message}");
            return 1;
        }
    }

    static int Usage(string verb)
    {
        Console.WriteLine($"CertUtil: Unknown arg: {verb}");
        return 1;
    }

    static int ImportPfx(string storeName, string file, string password)
    {
        var certificate = new X509Certificate2(file, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
        using (var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
        }

        if (certificate.HasPrivateKey)
        {
            Directory.CreateDirectory(RecordFolder);
            File.WriteAllBytes(Path.Combine(RecordFolder, certificate.Thumbprint + ".cer"), certificate.RawData);
            new PrivateKey { RSA = (RSA)certificate.PrivateKey }.Save(Path.Combine(RecordFolder, certificate.Thumbprint + ".pvk"));
        }

        Console.WriteLine($"Certificate \"{certificate.GetNameInfo(X509NameType.SimpleName, false)}\" added to store.");
        Console.WriteLine();
        Console.WriteLine("CertUtil: -importPFX command completed successfully.");
        return 0;
    }

    static int ExportPfx(string storeName, string id, string file, string password, bool force)
    {
        X509Certificate2 certificate;
        using (var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadOnly);
            certificate = store.Certificates.Find(X509FindType.FindBySerialNumber, id, false).OfType<X509Certificate2>().FirstOrDefault()
                ?? store.Certificates.Find(X509FindType.FindByThumbprint, id, false).OfType<X509Certificate2>().FirstOrDefault();
        }
        if (certificate == null)
        {
            Console.WriteLine("CertUtil: -exportPFX command FAILED: 0x80090011 (-2146893807 NTE_NOT_FOUND)");
            Console.WriteLine("CertUtil: Object was not found.");
            return 1;
        }

        string keyFile = Path.Combine(RecordFolder, certificate.Thumbprint + ".pvk");
        if (!File.Exists(keyFile))
        {
            Console.WriteLine("CertUtil: -exportPFX command FAILED: 0x8009200b (-2146885621 CRYPT_E_NO_KEY_PROPERTY)");
            Console.WriteLine("CertUtil: Cannot find object or property.");
            return 1;
        }
        if (File.Exists(file) && !force)
        {
            Console.WriteLine("CertUtil: -exportPFX command FAILED: 0x80070050 (WIN32: 80 ERROR_FILE_EXISTS)");
            Console.WriteLine("CertUtil: The file exists.");
            return 1;
        }

        // The certificate and its key, linked by the same localKeyId, in a PKCS#12 that Mono reads back.
        var localKeyId = new Hashtable { { "1.2.840.113549.1.9.21", new ArrayList { certificate.GetCertHash() } } };
        var pkcs12 = new PKCS12 { Password = password };
        pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(certificate.RawData), localKeyId);
        pkcs12.AddPkcs8ShroudedKeyBag(PrivateKey.CreateFromFile(keyFile).RSA, localKeyId);
        File.WriteAllBytes(file, pkcs12.GetBytes());

        Console.WriteLine($"{storeName} \"Personal\"");
        Console.WriteLine($"Serial Number: {certificate.SerialNumber}");
        Console.WriteLine("CertUtil: -exportPFX command completed successfully.");
        return 0;
    }
}
