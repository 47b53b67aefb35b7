/*
 * Sets up and tears down HTTPS certificates for a local service on Windows by running netsh,
 * makecert and certutil as child processes and by reading and writing X509Store stores. A
 * certificate is created with makecert or loaded from a file or store, added to a store, and bound
 * to an IP and port with netsh http add sslcert, while the https URL namespace for the port is
 * reserved with netsh http add urlacl. Detaching deletes those reservations and bindings again.
 * Each tool run redirects standard output, reads it fully, and logs the command and its output to
 * Log and to LogEvent subscribers.
 */
using RalsaZo.Library;
using CyraRel.Models;
using CyraRel.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CyraRel.BusinessDesktop
{
    /// <summary>
    /// Instance methods report progress through LogEvent and read settings from
    /// appGlobalConfiguration. The static save and delete helpers use neither the event nor the
    /// field, and the static save fetches configuration on each call.
    /// </summary>
    public class CertificateManager
    {
        /// <summary>
        /// Read once when the instance is constructed. It supplies the application title used in
        /// makecert error messages, the local-server certificate file name and password used by
        /// InstallCertificateInCertificateStoreByFilename, and the application id that
        /// AttachCertificate passes to netsh.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public void ExecuteNamespaceReservation(int port)
        {
            this.LogMessage(">> Registrando o namespace usando netsh");

            string netshPath = UtilsDesktop.GetNetshPath();
            string returnOutput;

            string command = string.Format("http add urlacl url=https://+:{0}/ user={1}", port, UtilsDesktop.GetEveryoneUsername());
            Log.WriteInformation("Namespace reservation -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: netsh {0}", command));
            this.LogMessage(string.Format("comando: netsh {0}", command));

            using (Process netshPathProcess = new Process())
            {
                netshPathProcess.StartInfo.FileName = netshPath;
                netshPathProcess.StartInfo.Arguments = command;
                netshPathProcess.StartInfo.UseShellExecute = false;
                netshPathProcess.StartInfo.RedirectStandardOutput = true;
                netshPathProcess.Start();
                // Standard output is read to the end before WaitForExit, so the child cannot block
                // on a full output pipe. Line breaks are removed so the output logs as one line.
                // Every tool run below follows the same pattern.
                returnOutput = netshPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                netshPathProcess.WaitForExit();
            }
            this.LogMessage(string.Format("retorno: {0}", returnOutput));
            Log.WriteInformation("Namespace reservation -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));

        }

        /// <summary>
        /// Deletes the URL reservation that ExecuteNamespaceReservation adds for the same port.
        /// Like that method, it never inspects netsh's output and does not throw on a netsh error.
        /// </summary>
        public void RemoveReservation(int port)
        {
            this.LogMessage(">> Limpando configurações");
            string netshPath = UtilsDesktop.GetNetshPath();

            string returnOutput;

            string command = string.Format("http delete urlacl url=https://+:{0}/", port);
            Log.WriteInformation("Remove namespace reservation -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: netsh {0}", command));
            this.LogMessage(string.Format("comando: netsh {0}", command));

            using (Process netshPathProcess = new Process())
            {
                netshPathProcess.StartInfo.FileName = netshPath;
                netshPathProcess.StartInfo.Arguments = command;
                netshPathProcess.StartInfo.UseShellExecute = false;
                netshPathProcess.StartInfo.RedirectStandardOutput = true;
                netshPathProcess.Start();
                returnOutput = netshPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                netshPathProcess.WaitForExit();
            }
            // Subscribers always see a fixed success text here; the actual netsh output goes only
            // to Log on the next line.
            this.LogMessage(string.Format("retorno: {0}", "Reserva removida com sucesso."));
            Log.WriteInformation("Remove namespace reservation -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));

        }

        /// <summary>
        /// Removes the URL reservation for port, then every SSL binding that should be cleared.
        /// That means the pair certificateIp:port, plus each binding listed by netsh http show
        /// sslcert whose port is port or appears in listAllUsedPorts, which may be null. Each
        /// binding is deleted by its own netsh run whose output is logged and not checked, so one
        /// failed delete does not stop the others.
        /// </summary>
        public void DetachCertificate(int port, List<int> listAllUsedPorts, string certificateIp)
        {
            this.LogMessage(">> Limpando configurações de certificado");

            string netshPath = UtilsDesktop.GetNetshPath();

            string returnOutput;

            string command = string.Format("http delete urlacl url=https://+:{0}/", port);
            Log.WriteInformation("Remove namespace reservation -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: netsh {0}", command));
            this.LogMessage(string.Format("comando: netsh {0}", command));

            using (Process netshPathProcess = new Process())
            {
                netshPathProcess.StartInfo.FileName = netshPath;
                netshPathProcess.StartInfo.Arguments = command;
                netshPathProcess.StartInfo.UseShellExecute = false;
                netshPathProcess.StartInfo.RedirectStandardOutput = true;
                netshPathProcess.Start();
                returnOutput = netshPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                netshPathProcess.WaitForExit();
            }
            this.LogMessage(string.Format("retorno: {0}", returnOutput));
            Log.WriteInformation("Remove namespace reservation -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));

            // Seeded with the requested pair, so that binding is deleted even when the listing
            // below does not show it or none of its lines parse.
            List<IpPortPair> listIpPort = new List<IpPortPair>();
            listIpPort.Add(new IpPortPair { Ip = certificateIp, Port = port });

            //listar os certificados pelo IP/Porta e limpar os certificados usados pelo cliente atual e por outras instâncias

            command = "http show sslcert";
            Log.WriteInformation("Lista certificados associados a porta -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: netsh {0}", command));
            this.LogMessage(string.Format("comando: netsh {0}", command));
            using (Process netshPathProcess = new Process())
            {
                netshPathProcess.StartInfo.FileName = netshPath;
                netshPathProcess.StartInfo.Arguments = command;
                netshPathProcess.StartInfo.UseShellExecute = false;
                netshPathProcess.StartInfo.RedirectStandardOutput = true;
                netshPathProcess.Start();
                // Unlike the other runs, line breaks are kept here because the listing is split
                // into lines next.
                returnOutput = netshPathProcess.StandardOutput.ReadToEnd();
                netshPathProcess.WaitForExit();
            }

            // CRLF is turned into LF before splitting on LF, so each listing line becomes one
            // entry. Only lines containing the exact, case-sensitive text IP:port are kept, which
            // drops headers, blank lines and the other fields of each binding.
            List<string> listCertificateIpPort = returnOutput.Replace("\r\n", "\n").Split('\n').ToList();
            listCertificateIpPort = listCertificateIpPort.Where(a => a.IndexOf("IP:port") != -1).ToList();

            foreach (string item in listCertificateIpPort)
            {
                string itemIp;
                int itemPort;

                var indexOfColon = item.IndexOf(":");

                if (indexOfColon == -1)
                {
                    continue;
                }

                var indexOfColon2 = item.IndexOf(":", indexOfColon + 1);

                if (indexOfColon2 == -1)
                {
                    continue;
                }

                var indexOfColon3 = item.IndexOf(":", indexOfColon2 + 1);

                if (indexOfColon3 == -1)
                {
                    continue;
                }

                // The substring length is the gap between the second and third colons, trimmed of
                // the spaces around the value.
                itemIp = item.Substring(indexOfColon2 + 1, (indexOfColon3 - (indexOfColon2 + 1))).Trim();
                itemPort = Parser.ToInt32(item.Substring(indexOfColon3 + 1).Trim());

                // A binding is collected when its port matches the requested port or any port in
                // listAllUsedPorts. The null check lets callers pass no list and clear only
                // bindings on port.
                if (itemPort == port || (null != listAllUsedPorts && listAllUsedPorts.Contains(itemPort)))
                {
                    // Skips pairs already collected, such as the seeded certificateIp:port turning
                    // up in the listing, so each binding is deleted once.
                    if (!listIpPort.Exists(a => a.Ip == itemIp && a.Port == itemPort)) listIpPort.Add(new IpPortPair() { Ip = itemIp, Port = itemPort });
                }
            }
            this.LogMessage(string.Format("retorno: {0}", string.Join(", ", listIpPort)));
            Log.WriteInformation("http show sslcert -- lista", System.Reflection.MethodBase.GetCurrentMethod(), string.Join(", ", listIpPort));

            foreach (IpPortPair item in listIpPort)
            {
                command = string.Format("http delete sslcert ipport={0}:{1}", item.Ip, item.Port);
                Log.WriteInformation("Detach certificate -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: netsh {0}", command));
                this.LogMessage(string.Format("comando: netsh {0}", command));

                using (Process netshPathProcess = new Process())
                {
                    netshPathProcess.StartInfo.FileName = netshPath;
                    netshPathProcess.StartInfo.Arguments = command;
                    netshPathProcess.StartInfo.UseShellExecute = false;
                    netshPathProcess.StartInfo.RedirectStandardOutput = true;

                    netshPathProcess.Start();
                    returnOutput = netshPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                    netshPathProcess.WaitForExit();
                }
                this.LogMessage(string.Format("retorno: {0}", returnOutput));
                Log.WriteInformation("Detach certificate -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));
            }
        }

        /// <summary>
        /// Removes the file that UtilsDesktop.GetCertificatePath resolves for the name if it
        /// exists, and does nothing otherwise. The static DeleteCertificateLocal has the same
        /// effect without the log message.
        /// </summary>
        public void DeleteLocalCertificate(string certificateFilename)
        {
            this.LogMessage(">> Apagando certificado local");

            string certificatePath = UtilsDesktop.GetCertificatePath(certificateFilename);

            if (System.IO.File.Exists(certificatePath))
            {
                System.IO.File.Delete(certificatePath);
                this.LogMessage(string.Format("Arquivo do certificado excluído: {0}", certificatePath));
            }
        }

        /// <summary>
        /// A null or empty name throws ArgumentNullException. When
        /// UtilsDesktop.ValidateCertificateExists returns false for the name and validate flag,
        /// null is returned without trying to load. Otherwise the file is loaded with the given
        /// password; MachineKeySet puts any private key in the machine key store, and PersistKeySet
        /// keeps it there after the object is disposed. A load error, such as a wrong password or
        /// an unreadable file, is logged and rethrown as InvalidOperationException with the
        /// original as inner exception.
        /// </summary>
        public X509Certificate2 GetCertificateFromFile(string certificateFilename, string password = null, bool validate = false)
        {
            if (string.IsNullOrEmpty(certificateFilename)) throw new ArgumentNullException("Nome do certificado não pode ser nulo");

            X509Certificate2 certificate = null;

            string certificatePath = UtilsDesktop.GetCertificatePath(certificateFilename);

            if (!UtilsDesktop.ValidateCertificateExists(certificateFilename, validate))
                return null;

            try
            {
                certificate = new X509Certificate2(certificatePath, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                Log.WriteInformation("Arquivo do certificado local encontrado", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Path: {0} -- Certificado: {1}", certificatePath, certificate.Subject));
            }
            catch (Exception ex)
            {
                string message = string.Format("Erro ao carregar o certificado -- {0} -- {1}", certificatePath, ex.Message);
                Log.WriteError(message, ex, System.Reflection.MethodBase.GetCurrentMethod());
                throw new InvalidOperationException(message, ex);
            }

            return certificate;
        }

        /// <summary>
        /// Opens the store read-only and returns the first certificate, in store order, whose
        /// Subject contains certificateHost ignoring case and whose NotAfter is later than the
        /// current local time; NotBefore is not checked. The match is a substring test, so
        /// "localhost" matches both CN=localhost and CN=localhost2. Returns null, after logging,
        /// when nothing matches.
        /// </summary>
        public X509Certificate2 GetCertificateStored(string certificateHost, StoreName storeName, StoreLocation storeLocation)
        {
            this.LogMessage(string.Format(">> Obtendo certificado do CertificateStore ({0} / {1})", storeName, storeLocation));

            X509Certificate2 certificate = null;

            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 storedCertificate in store.Certificates)
            {
                if (-1 != storedCertificate.Subject.IndexOf(certificateHost, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Expired matches are skipped and the search goes on, so a later valid match
                    // can still be returned.
                    if (storedCertificate.NotAfter > DateTime.Now)
                    {
                        certificate = storedCertificate;
                        break;
                    }
                }
            }
            store.Close();

            if (null == certificate)
            {
                Log.WriteInformation(string.Format("Certificado não encontrado no Certificate Store ({0} / {1})", storeName, storeLocation), System.Reflection.MethodBase.GetCurrentMethod());
                this.LogMessage(string.Format("Certificado não encontrado no CertificateStore -- subject pesquisado: (\"{0}\")", certificateHost));
                return null;
            }

            Log.WriteInformation(string.Format("Certificado do Certificate Store ({0} / {1})", storeName, storeLocation), System.Reflection.MethodBase.GetCurrentMethod(), certificate.Subject);
            this.LogMessage(string.Format("Certificado: {0}", certificate.Subject));

            return certificate;
        }


        /// <summary>
        /// Uses the same subject substring search as GetCertificateStored but without the expiry
        /// filter, so an expired match can be returned. The match is exported and loaded again, so
        /// the returned certificate carries no private key even when the stored one has one.
        /// Returns null when nothing matches.
        /// </summary>
        public X509Certificate2 GetCertificateStoredWithoutPrivateKey(string certificateHost, StoreName storeName, StoreLocation storeLocation)
        {
            this.LogMessage(string.Format(">> Obtendo certificado do CertificateStore ({0} / {1})", storeName, storeLocation));

            X509Certificate2 certificate = null;

            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 storedCertificate in store.Certificates)
            {
                if (-1 != storedCertificate.Subject.IndexOf(certificateHost, StringComparison.CurrentCultureIgnoreCase))
                {
                    certificate = storedCertificate;
                    break;
                }
            }
            store.Close();


            if (null == certificate)
            {
                Log.WriteInformation(string.Format("Certificado não encontrado no Certificate Store ({0} / {1})", storeName, storeLocation), System.Reflection.MethodBase.GetCurrentMethod());
                this.LogMessage(string.Format("Certificado não encontrado no CertificateStore -- subject pesquisado: (\"{0}\")", certificateHost));
                return null;
            }

            Log.WriteInformation(string.Format("Certificado do Certificate Store ({0} / {1})", storeName, storeLocation), System.Reflection.MethodBase.GetCurrentMethod(), certificate.Subject);
            // Exporting as X509ContentType.Cert writes only the public certificate in DER form,
            // which is what leaves the new object without a key.
            byte[] certData = certificate.Export(X509ContentType.Cert);
            X509Certificate2 publicCertificate = new X509Certificate2(certData);

            this.LogMessage(string.Format("Certificado: {0}", certificate.Subject));

            return publicCertificate;
        }

        /// <summary>
        /// Builds two certificates with makecert in two stages. First, a self-signed root (-r) with
        /// subject CN=certificateHost is put in LocalMachine Root and written to
        /// certificate\&lt;root file&gt;. Then a certificate for the same subject, issued by that
        /// root, is put in LocalMachine My and written to certificate\&lt;certificateFilename&gt;.
        /// A run counts as failed when its output contains "failed" or "falhou", and a failed run
        /// is retried with another key container name; the exit code is not read.
        /// </summary>
        public void CreateSelfSignedCertificate(string certificateFilename, string certificateHost)
        {
            // The root file name is derived from the target name: "server.cer" becomes
            // "server_MyCA.cer".
            string rootCertificateFilename = certificateFilename.Replace(".cer", "_MyCA.cer");

            this.LogMessage(">> Criando certificado RootCA");
            string certificatePath = UtilsDesktop.GetCertificatePath(certificateFilename);

            string makecertPath = UtilsDesktop.GetMakecertPath();
            string returnOutput;

            //Strat flags
            //-n
            //Specifies the certificate subject name. Must conform to X.500 standards. The easiest way to do this is to enclose the subject name in quotation marks.
            //Note: to specify names that include multiple attributes, such as a common name ( CN ) and an organizational unit ( OU ), use a comma-separated list enclosed in quotation marks.For example,
            //-n "CN=CertificateName, OU=MyOrganizationalUnit".
            //-sk
            //Specifies the name of the subject's key container. If the container does not exist, it is created.
            //The key container is of the certificate template specified in the –ic parameter. If the container already exists,
            //it must match the specified template.If the –sy parameter is specified, the type and name
            //of the container are overridden by the container value specified by the -sy parameter. If neither -sk nor -ic is specified,
            //the key container is created.
            //-sky
            //Specifies the capability for the key. If set to exchange, the private key can be used to encrypt data. If set
            //to signature, it is used for digital signatures. This parameter can be used with any RSA certificate template.Note that if the template requires a specific key type, the specified capability is ignored.If this parameter is specified, the type and name of the container are overridden by the specified container adapter.If neither this parameter nor ic parameter is specified, the Exchange type value is used.
            //-pe
            //Marks the subject's private key as exportable.
            //The by default signature cert key is not exportable if you do not specify “pe” - please note.
            //If you don’t have “pe”, and you export the cert to a .PFX, it does not include the private key because it is not exportable.
            //-e
            //Specifies the end date and time for the certificate, which are entered as GMT. If this parameter is not specified, the end date of the certificate is set to 12/31/2039 23:59:59 GMT. The format of the end date is either mm/dd/yyyy or yyyy-mm-dd.Military time is used. If the format mm/dd/yyyy is used, the time portion can be specified in AM or PM.If the format yyyy-mm-dd is used, the time cannot be specified in AM or PM.
            //-in
            //Specifies the name of the issuing Certification Authority (CA) for the certificate as it appears in the subject field of other certificates and in the CRL.For a list of certificate serial numbers that must be revoked, this is the name of the CA who signed the source (used with the –sv parameter) and the revoked certificate list(used with the –iv parameter).If the –r parameter is not specified, this is the name of the issuing CA for the certificate that is created.
            //If the –r is specified, Makecert prompts for the name of the issuing CA when the value of –in cannot be found in the −ic parameter. Specify a name for the issuing CA, shut down the program, or type Enter to use the value of the –is parameter. This parameter can be abbreviated to –in.Note: a value that is specified for –in overrides the value of –iv.
            //-sky
            //Specifies the capability for the key. If set to exchange, the private key can be used to encrypt data. If set
            //to signature, it is used for digital signatures. This parameter can be used with any RSA certificate template. Note that if the template requires a specific key type, the specified capability is ignored. If this parameter is specified, the type and name of the container are overridden by the specified container adapter. If neither this parameter nor ic parameter is specified, the Exchange type value is used.
            //
            //End flags

            string command = string.Format("-sk RootCA -sky signature -pe -n CN={0} -r -sr LocalMachine -ss Root certificate\\{1}", certificateHost, rootCertificateFilename);
            // The root uses key container RootCA, an exportable signature key, and is stored
            // through -sr LocalMachine -ss Root in the machine's trusted root store.
            Log.WriteInformation("Criação da entidade certificadora -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: makecert {0}", command));
            this.LogMessage(string.Format("comando: makecert {0}", command));

            using (Process makecertProcess = new Process())
            {
                // The output paths certificate\... are relative, so the working directory set here
                // decides where both files are written, and where stage two finds the issuer file.
                makecertProcess.StartInfo.WorkingDirectory = UtilsDesktop.GetExecuteDirectory();
                makecertProcess.StartInfo.FileName = makecertPath;
                makecertProcess.StartInfo.Arguments = command;
                makecertProcess.StartInfo.UseShellExecute = false;
                makecertProcess.StartInfo.RedirectStandardOutput = true;
                makecertProcess.Start();
                returnOutput = makecertProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                makecertProcess.WaitForExit();
            }
            Log.WriteInformation("Criação do certificado RootCA -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));

            // Both English and Portuguese failure words are checked, ignoring case. On failure the
            // root is retried once with key container My instead of RootCA, and a second failure
            // throws with the makecert output in the message.
            if (-1 != returnOutput.IndexOf("failed", StringComparison.CurrentCultureIgnoreCase) || -1 != returnOutput.IndexOf("falhou", StringComparison.CurrentCultureIgnoreCase))
            {
                command = string.Format("-sk My -sky signature -pe -n CN={0} -r -sr LocalMachine -ss Root certificate\\{1}", certificateHost, rootCertificateFilename);
                Log.WriteInformation("Criação do certificado RootCA -- tentativa 2 -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: makecert {0}", command));
                this.LogMessage(string.Format("comando: makecert {0}", command));

                using (Process makecertProcess = new Process())
                {
                    makecertProcess.StartInfo.WorkingDirectory = UtilsDesktop.GetExecuteDirectory();
                    makecertProcess.StartInfo.FileName = makecertPath;
                    makecertProcess.StartInfo.Arguments = command;
                    makecertProcess.StartInfo.UseShellExecute = false;
                    makecertProcess.StartInfo.RedirectStandardOutput = true;
                    makecertProcess.Start();
                    returnOutput = makecertProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                    makecertProcess.WaitForExit();
                }
                Log.WriteInformation("Criação do certificado RootCA -- tentativa 2 -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));

                if (-1 != returnOutput.IndexOf("failed", StringComparison.CurrentCultureIgnoreCase) || -1 != returnOutput.IndexOf("falhou", StringComparison.CurrentCultureIgnoreCase))
                    throw new InvalidOperationException("Não foi possível criar o arquivo do certificado.\r\n\r\nVerifique as permissões do usuário do Windows para gravar arquivos na pasta que o " + this.appGlobalConfiguration.APPLICATION_TITLE + " está instalado e se o aplicativo está sendo executado com permissão de administrador.\r\n\r\nRetorno do comando makecert: " + returnOutput);
            }
            // Subscribers see the output of whichever root attempt ran last.
            this.LogMessage(string.Format("retorno: {0}", returnOutput));

            // In stage two, -ir and -is name the issuer's store (LocalMachine Root), and -ic
            // points at the root file written in stage one, so stage one must have produced that
            // file. An exchange key is used, and -ss My places the result in the machine's
            // personal store.
            command = string.Format("-sk RalsaZo -sky exchange -pe -n CN={0} -ir LocalMachine -is Root -ic certificate\\{1} -sr LocalMachine -ss My certificate\\{2}", certificateHost, rootCertificateFilename, certificateFilename);
            Log.WriteInformation("Criação do certificado -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: makecert {0}", command));
            this.LogMessage(string.Format("comando: makecert {0}", command));

            using (Process makecertProcess = new Process())
            {
                makecertProcess.StartInfo.WorkingDirectory = UtilsDesktop.GetExecuteDirectory();
                makecertProcess.StartInfo.FileName = makecertPath;
                makecertProcess.StartInfo.Arguments = command;
                makecertProcess.StartInfo.UseShellExecute = false;
                makecertProcess.StartInfo.RedirectStandardOutput = true;
                makecertProcess.Start();
                returnOutput = makecertProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                makecertProcess.WaitForExit();
            }

            // Up to three key container names are tried in turn ("RalsaZo", "My", "Test"); only
            // the output of the last attempt run decides the error below.
            if (-1 != returnOutput.IndexOf("failed", StringComparison.CurrentCultureIgnoreCase) || -1 != returnOutput.IndexOf("falhou", StringComparison.CurrentCultureIgnoreCase))
            {
                command = string.Format("-sk My -sky exchange -pe -n CN={0} -ir LocalMachine -is Root -ic certificate\\{1} -sr LocalMachine -ss My certificate\\{2}", certificateHost, rootCertificateFilename, certificateFilename);
                Log.WriteInformation("Criação do certificado -- Tentativa 2 -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: makecert {0}", command));
                this.LogMessage(string.Format("comando: makecert {0}", command));

                using (Process makecertProcess = new Process())
                {
                    makecertProcess.StartInfo.WorkingDirectory = UtilsDesktop.GetExecuteDirectory();
                    makecertProcess.StartInfo.FileName = makecertPath;
                    makecertProcess.StartInfo.Arguments = command;
                    makecertProcess.StartInfo.UseShellExecute = false;
                    makecertProcess.StartInfo.RedirectStandardOutput = true;
                    makecertProcess.Start();
                    returnOutput = makecertProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                    makecertProcess.WaitForExit();
                }

                if (-1 != returnOutput.IndexOf("failed", StringComparison.CurrentCultureIgnoreCase) || -1 != returnOutput.IndexOf("falhou", StringComparison.CurrentCultureIgnoreCase))
                {
                    command = string.Format("-sk Test -sky exchange -pe -n CN={0} -ir LocalMachine -is Root -ic certificate\\{1} -sr LocalMachine -ss My certificate\\{2}", certificateHost, rootCertificateFilename, certificateFilename);
                    Log.WriteInformation("Criação do certificado -- Tentativa 3 -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: makecert {0}", command));
                    this.LogMessage(string.Format("comando: makecert {0}", command));

                    using (Process makecertProcess = new Process())
                    {
                        makecertProcess.StartInfo.WorkingDirectory = UtilsDesktop.GetExecuteDirectory();
                        makecertProcess.StartInfo.FileName = makecertPath;
                        makecertProcess.StartInfo.Arguments = command;
                        makecertProcess.StartInfo.UseShellExecute = false;
                        makecertProcess.StartInfo.RedirectStandardOutput = true;
                        makecertProcess.Start();
                        returnOutput = makecertProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                        makecertProcess.WaitForExit();
                    }
                }
            }

            // The thrown message carries the configured application title and the raw makecert
            // output of the last attempt.
            if (-1 != returnOutput.IndexOf("failed", StringComparison.CurrentCultureIgnoreCase) || -1 != returnOutput.IndexOf("falhou", StringComparison.CurrentCultureIgnoreCase))
                throw new InvalidOperationException("Não foi possível criar o arquivo do certificado.\r\n\r\nVerifique as permissões do usuário do Windows para gravar arquivos na pasta que o " + this.appGlobalConfiguration.APPLICATION_TITLE + " está instalado e se o aplicativo está sendo executado com permissão de administrador.\r\n\r\nRetorno do comando makecert: " + returnOutput);

            Log.WriteInformation("Criação do certificado -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));
            this.LogMessage(string.Format("retorno: {0}", returnOutput));
        }

        /// <summary>
        /// Resolves the file path and calls UtilsDesktop.ValidateCertificateExists with validate
        /// set to true before loading. The file named by CERTIFICATE_LOCALSERVER_FILENAME, compared
        /// ignoring case, is opened with the configured password; its private key goes to the
        /// machine key store, exportable and persisted. Any other file is read with
        /// CreateFromCertFile, which yields only the public certificate. The result is passed to
        /// InstallCertificateInCertificateStore.
        /// </summary>
        public void InstallCertificateInCertificateStoreByFilename(string certificateFilename, StoreName storeName, StoreLocation storeLocation)
        {
            this.LogMessage(">> Instalando certificado no CertificateStore");
            string certificatePath = UtilsDesktop.GetCertificatePath(certificateFilename);

            UtilsDesktop.ValidateCertificateExists(certificateFilename, true);

            X509Certificate2 certificate;

            if (string.Equals(certificateFilename, this.appGlobalConfiguration.CERTIFICATE_LOCALSERVER_FILENAME, StringComparison.CurrentCultureIgnoreCase))
            {
                string certificatePassword = appGlobalConfiguration.CERTIFICATE_LOCALSERVER_PASSWORD;

                certificate = new X509Certificate2(certificatePath, certificatePassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
            else
            {
                certificate = new X509Certificate2(X509Certificate.CreateFromCertFile(certificatePath));
            }

            InstallCertificateInCertificateStore(certificate, storeName, storeLocation);
        }

        /// <summary>
        /// Opens the store read-write, adds the certificate and closes the store. Any error, such
        /// as lacking rights to write a LocalMachine store, is logged and rethrown as
        /// InvalidOperationException whose message includes the original message; the original
        /// exception is not attached as inner exception.
        /// </summary>
        public void InstallCertificateInCertificateStore(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            this.LogMessage(string.Format(">> Instalando certificado no CertificateStore ({0} / {1})", storeName, storeLocation));

            try
            {
                // now add it to the store.
                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadWrite);

                store.Add(certificate);

                store.Close();

                this.LogMessage("Certificado instalado");


                Log.WriteInformation(string.Format("Certificado adicionado no Certificate Store ({0} / {1})", storeName, storeLocation), System.Reflection.MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Erro ao adicionar o Certificado na Certificate Store ({0} / {1})", storeName, storeLocation), ex, System.Reflection.MethodBase.GetCurrentMethod());
                throw new InvalidOperationException(string.Format("Erro ao instalar o certificado -- {0}", ex.Message));
            }
        }

        public void AttachCertificate(string certificateIp, int port, X509Certificate2 certificate, bool enableClientNegotiation = false, string certStoreName = null)
        {
            this.LogMessage(string.Format(">> Anexando o certificado a porta {0}", port));
            string netshPath = UtilsDesktop.GetNetshPath();

            string returnOutput;

            string command;
            if (string.IsNullOrEmpty(certStoreName))
            {
                // The tripled braces in the format string emit literal braces, so the appid
                // reaches netsh in {guid} form.
                command = string.Format("http add sslcert ipport={0}:{1} certhash={2} appid={{{3}}}", certificateIp, port, certificate.Thumbprint, appGlobalConfiguration.NETSH_APPID);
            }
            else
            {
                command = string.Format("http add sslcert ipport={0}:{1} certstorename={2} certhash={3} appid={{{4}}}", certificateIp, port, certStoreName, certificate.Thumbprint, appGlobalConfiguration.NETSH_APPID);
            }


            // Appended last, after any certstorename, so it applies to either form of the command.
            if (enableClientNegotiation)
                command += " clientcertnegotiation=enable";
            Log.WriteInformation("Attach do certificado -- command", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: netsh {0}", command));
            this.LogMessage(string.Format("comando: netsh {0}", command));

            using (Process netshPathProcess = new Process())
            {
                netshPathProcess.StartInfo.FileName = netshPath;
                netshPathProcess.StartInfo.Arguments = command;
                netshPathProcess.StartInfo.UseShellExecute = false;
                netshPathProcess.StartInfo.RedirectStandardOutput = true;
                netshPathProcess.Start();
                returnOutput = netshPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                netshPathProcess.WaitForExit();
            }
            Log.WriteInformation("Attach do certificado -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));
            this.LogMessage(string.Format("retorno: {0}", returnOutput));

            if (!CheckNetshCommandSuccess(returnOutput))
                throw new InvalidOperationException("Não foi possível vincular o certificado a porta do serviço");
        }

        /// <summary>
        /// Imports the PFX file resolved from fileName into the My store with certutil -importpfx.
        /// The -f switch lets certutil overwrite an existing entry, and -p supplies the password.
        /// </summary>
        public void ImportCertificateFromPfxFile(string fileName, string certificateStoreName, string certificatePassword)
        {
            string certUtilPath = UtilsDesktop.GetCertUtilPath();

            string returnOutput;
            int exitCode;

            string certificatePath = UtilsDesktop.GetCertificatePath(fileName);


            string command = string.Format("-f -p \"{0}\" -importpfx My \"{1}\"", certificatePassword, certificatePath);
            // Every occurrence of the password in the command is replaced with ***** before
            // logging; with a null or empty password the command is logged unchanged. For password
            // "abc" the log shows -p "*****".
            string maskedCommand = string.IsNullOrEmpty(certificatePassword) ? command : command.Replace(certificatePassword, "*****");
            Log.WriteInformation("Importando certificado", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: certutil {0}", maskedCommand));
            this.LogMessage(string.Format(">> Importando certificado\r\ncomando: certutil {0}", maskedCommand));

            using (Process certUtilPathProcess = new Process())
            {
                certUtilPathProcess.StartInfo.FileName = certUtilPath;
                certUtilPathProcess.StartInfo.Arguments = command;
                certUtilPathProcess.StartInfo.UseShellExecute = false;
                certUtilPathProcess.StartInfo.RedirectStandardOutput = true;
                certUtilPathProcess.Start();
                returnOutput = certUtilPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                certUtilPathProcess.WaitForExit();
                // ExitCode is read inside the using block because it cannot be read once the
                // process object is disposed.
                exitCode = certUtilPathProcess.ExitCode;
            }
            this.LogMessage(string.Format("retorno: {0}", returnOutput));
            Log.WriteInformation("Importando certificado -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));
            // A failed certutil run (non-zero exit code) throws; the same holds for the export below.
            if (exitCode != 0)
                throw new InvalidOperationException(string.Format("Não foi possível importar o certificado -- {0}", returnOutput));
            this.LogMessage("Certificado importado com sucesso");
        }

        /// <summary>
        /// Exports the certificate with the given serial number from the named store to a
        /// password-protected PFX at the path resolved from fileName. For store My, serial 1a2b and
        /// extra parameter " NoChain ", the arguments are: -exportPFX -p "&lt;password&gt;" My 1a2b
        /// "&lt;path&gt;" NoChain. A null or blank extra parameter adds nothing, and the password
        /// is masked in logs as in ImportCertificateFromPfxFile.
        /// </summary>
        public void ExportCertificateToPfxFile(string certificateSerialNumber, string certificatePassword, string certificateStoreName, string additionalParameter, string fileName)
        {
            string certUtilPath = UtilsDesktop.GetCertUtilPath();

            string returnOutput;
            int exitCode;

            string certificatePath = UtilsDesktop.GetCertificatePath(fileName);
            string command = string.Format("-exportPFX -p \"{0}\" {1} {2} \"{3}\"", certificatePassword, certificateStoreName, certificateSerialNumber, certificatePath);
            if (!string.IsNullOrWhiteSpace(additionalParameter))
                command += " " + additionalParameter.Trim();
            string maskedCommand = string.IsNullOrEmpty(certificatePassword) ? command : command.Replace(certificatePassword, "*****");
            Log.WriteInformation("Exportando Certificado", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("command: certutil {0}", maskedCommand));
            this.LogMessage(string.Format(">> Exportando Certificado\r\ncomando: certutil {0}", maskedCommand));

            using (Process certUtilPathProcess = new Process())
            {
                certUtilPathProcess.StartInfo.FileName = certUtilPath;
                certUtilPathProcess.StartInfo.Arguments = command;
                certUtilPathProcess.StartInfo.UseShellExecute = false;
                certUtilPathProcess.StartInfo.RedirectStandardOutput = true;
                certUtilPathProcess.Start();
                returnOutput = certUtilPathProcess.StandardOutput.ReadToEnd().Replace("\r\n", string.Empty);
                certUtilPathProcess.WaitForExit();
                exitCode = certUtilPathProcess.ExitCode;
            }
            this.LogMessage(string.Format("retorno: {0}", returnOutput));
            Log.WriteInformation("Exportando Certificado -- output", System.Reflection.MethodBase.GetCurrentMethod(), string.Format("output: {0}", returnOutput));
            if (exitCode != 0)
                throw new InvalidOperationException(string.Format("Não foi possível exportar o certificado -- {0}", returnOutput));
            this.LogMessage("Certificado exportado com sucesso");
        }

        /// <summary>
        /// Decides success from netsh's output text alone. "already exists" is checked first and
        /// counts as success even when error words also appear, so repeating a binding or
        /// reservation passes. Otherwise any listed word found anywhere, ignoring case, means
        /// failure; "erro" also matches inside "error". Output with none of them, including empty
        /// output, counts as success, and a null output throws.
        /// </summary>
        public bool CheckNetshCommandSuccess(string output)
        {
            if (-1 != output.IndexOf("already exists", StringComparison.CurrentCultureIgnoreCase))
                return true;

            string[] errorWordsList = new[] { "erro", "1312A", "failed", "falha", "incorrect", "incorreto" };
            foreach (string item in errorWordsList)
            {
                if (-1 != output.IndexOf(item, StringComparison.CurrentCultureIgnoreCase))
                    return false;
            }
            return true;
        }

        public static string SaveCertificateLocal(X509Certificate2 certificate, bool includePrivateKey, string certificateFilename)
        {
            // With includePrivateKey the PFX export needs an exportable key, or Export throws. The
            // PFX is protected with the local-server certificate password.
            string certificatePassword = UtilsDesktop.GetAppGlobalConfiguration().CERTIFICATE_LOCALSERVER_PASSWORD;
            // Without the private key, only the public certificate is exported as DER, and the
            // password does not shape those bytes.
            byte[] certData = includePrivateKey ? certificate.Export(X509ContentType.Pfx, certificatePassword) : certificate.Export(X509ContentType.Cert);
            X509Certificate2 _certificate = new X509Certificate2(certData, certificatePassword);

            // The returned path is that of the file just written.
            return SaveCertificateLocal(certificateFilename, certData);
        }

        /// <summary>
        /// Writes the bytes to the path resolved for the name, replacing any existing file, and
        /// returns that path. File.WriteAllBytes throws if the directory is missing or not
        /// writable.
        /// </summary>
        public static string SaveCertificateLocal(string certificateFilename, byte[] contentByteArray)
        {
            string certificatePath = UtilsDesktop.GetCertificatePath(certificateFilename);

            File.WriteAllBytes(certificatePath, contentByteArray);

            return certificatePath;
        }

        /// <summary>
        /// Static counterpart of DeleteLocalCertificate that raises no LogEvent; a missing file is
        /// not an error.
        /// </summary>
        public static void DeleteCertificateLocal(string certificateFilename)
        {
            string certificatePath = UtilsDesktop.GetCertificatePath(certificateFilename);

            FileInfo file = new FileInfo(certificatePath);

            if (file.Exists)
                file.Delete();
        }

        /// <summary>
        /// Forwards a message to LogEvent subscribers and does nothing when there are none. Only
        /// instance methods call it, so the static helpers never report through the event.
        /// </summary>
        private void LogMessage(string message)
        {
            if (null != LogEvent)
                LogEvent(message);
        }

        /// <summary>
        /// Subscribers receive each step heading, the exact tool command line (with certutil
        /// passwords masked) and the tool output, in the order the steps run.
        /// </summary>
        public delegate void LogEventHandler(string message);
        public event LogEventHandler LogEvent;
    }
}
