// Stand-in for Windows' netsh.exe, "http" context only, as the program runs it:
//   http add urlacl url=U user=X | http delete urlacl url=U
//   http add sslcert ipport=IP:PORT certhash=THUMBPRINT appid={GUID} [certstorename=STORE] | http delete sslcert ipport=IP:PORT
//   http show sslcert
// The reservations and bindings are kept in a state file. A binding is made real for Mono's HttpListener, which takes the
// certificate of an HTTPS port from ~/.config/.mono/httplistener/PORT.cer and PORT.pvk: the certificate with that
// thumbprint is read, with its private key, from the LocalMachine store (the key from the certutil stand-in's record,
// ~/.config/.mono/certutil/THUMBPRINT.pvk, when the store has none) and written there.
using Mono.Security.Authenticode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

static class Program
{
    static readonly string ListenerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
    static readonly string StateFile = Path.Combine(ListenerFolder, "netsh-state.txt");
    static readonly string CertutilRecordFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certutil");

    static int Main(string[] args)
    {
        var named = args.Skip(3).Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
            .ToDictionary(p => p[0].ToLowerInvariant(), p => p[1].Trim('"'));
        string command = string.Join(" ", args.Take(3)).ToLowerInvariant();
        Directory.CreateDirectory(ListenerFolder);
        List<string> state = File.Exists(StateFile) ? File.ReadAllLines(StateFile).ToList() : new List<string>();
        try
        {
            switch (command)
            {
                case "http add urlacl":
                    return Add(state, "urlacl " + named["url"], "URL reservation successfully added");
                case "http delete urlacl":
                    return Delete(state, "urlacl " + named["url"], "URL reservation successfully deleted");
                case "http add sslcert":
                    return AddSslCert(state, named["ipport"], named["certhash"], named.TryGetValue("certstorename", out string store) ? store : "My");
                case "http delete sslcert":
                    string port = named["ipport"].Substring(named["ipport"].LastIndexOf(':') + 1);
                    int result = Delete(state, "sslcert " + named["ipport"], "SSL Certificate successfully deleted");
                    if (result == 0 && !state.Any(s => s.StartsWith("sslcert ") && s.Split(' ')[1].EndsWith(":" + port)))
                        foreach (string extension in new[] { ".cer", ".pvk" })
                            File.Delete(Path.Combine(ListenerFolder, port + extension));
                    return result;
                case "http show sslcert":
                    Console.WriteLine("\r\nSSL Certificate bindings:\r\n-------------------------\r\n");
                    foreach (string[] binding in state.Where(s => s.StartsWith("sslcert ")).Select(s => s.Split(' ')))
                        Console.WriteLine($"    IP:port                      : {binding[1]}\r\n    Certificate Hash             : {binding[2]}\r\n    Certificate Store Name       : {binding[3]}\r\n");
                    return 0;
                default:
                    Console.WriteLine("The following command was not found: " + string.Join(" ", args) + ".");
                    return 1;
            }
        }
        catch (KeyNotFoundException)
        {
            Console.WriteLine("One or more essential parameters were not entered.");
            return 1;
        }
    }

    static int Add(List<string> state, string entry, string message)
    {
        if (state.Contains(entry))
        {
            Console.WriteLine("Url reservation add failed, Error: 183\r\nCannot create a file when that file already exists.");
            return 1;
        }
        state.Add(entry);
        File.WriteAllLines(StateFile, state);
        Console.WriteLine(message);
        return 0;
    }

    static int Delete(List<string> state, string prefix, string message)
    {
        if (state.RemoveAll(s => s == prefix || s.StartsWith(prefix + " ")) == 0)
        {
            Console.WriteLine("The system cannot find the file specified.");
            return 1;
        }
        File.WriteAllLines(StateFile, state);
        Console.WriteLine(message);
        return 0;
    }

    static int AddSslCert(List<string> state, string ipPort, string thumbprint, string storeName)
    {
        if (state.Any(s => s.StartsWith("sslcert " + ipPort + " ")))
        {
            Console.WriteLine("SSL Certificate add failed, Error: 183\r\nCannot create a file when that file already exists.");
            return 1;
        }
        X509Certificate2 certificate;
        using (var store = new X509Store(storeName, StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadOnly);
            certificate = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
        }
        // Mono's store keeps no private keys: the key of a certificate imported by the certutil stand-in is in its record.
        string recordKey = Path.Combine(CertutilRecordFolder, thumbprint.ToUpperInvariant() + ".pvk");
        if (certificate == null || (!certificate.HasPrivateKey && !File.Exists(recordKey)))
        {
            Console.WriteLine("SSL Certificate add failed, Error: 1312\r\nA specified logon session does not exist. It may already have been terminated.");
            return 1;
        }
        string port = ipPort.Substring(ipPort.LastIndexOf(':') + 1);
        File.WriteAllBytes(Path.Combine(ListenerFolder, port + ".cer"), certificate.RawData);
        if (certificate.HasPrivateKey)
            new PrivateKey { RSA = (RSA)certificate.PrivateKey }.Save(Path.Combine(ListenerFolder, port + ".pvk"));
        else
            File.Copy(recordKey, Path.Combine(ListenerFolder, port + ".pvk"), true);
        state.Add($"sslcert {ipPort} {thumbprint} {storeName}");
        File.WriteAllLines(StateFile, state);
        Console.WriteLine("SSL Certificate successfully added");
        return 0;
    }
}
