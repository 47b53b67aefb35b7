/*
 * Authenticates a desktop user against the local database and returns the user with a summary of
 * the install's settings. LogIn needs the local database file, then a non-blank login and
 * password. Inside one transaction it finds the user by encrypted login, hashes the password with
 * that user's email, and confirms the pair with a second query. The only state kept is the
 * database configuration and the AppGlobalConfiguration error texts.
 */
using CyraRel.DataAccess;
using CyraRel.Models;
using System;
using System.Linq;

namespace CyraRel.BusinessDesktop
{
    public class Security
    {
        private DatabaseConfig databaseConfig;

        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public Security(DatabaseConfig databaseConfig)
        {
            this.databaseConfig = databaseConfig;
        }


        /// <summary>
        /// Failures come back as responses with success false and BadRequest, and only a missing
        /// company row throws. The file check runs before the input checks, so a blank login on a
        /// machine with no database file still yields SyncRequired.
        /// </summary>
        public CyraRel.Models.LogInResponse LogIn(LogInRequest request)
        {
            CyraRel.Models.LogInResponse response = new CyraRel.Models.LogInResponse { success = true, message = "OK" };

            var databaseFile = new DatabaseFile(this.databaseConfig);

            var databaseFileExists = databaseFile.CheckIfDatabaseFileExists();

            if (!databaseFileExists)
            {
                return new LogInResponse { success = false, SyncRequired = true, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, message = appGlobalConfiguration.ERROR_SYNC_FULL_REQUIRED };
            }
            else if (String.IsNullOrWhiteSpace(request.Login))
            {
                return new CyraRel.Models.LogInResponse { success = false, InvalidInput = true, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, message = "Login não fornecido" };
            }
            else if (String.IsNullOrWhiteSpace(request.Password))
            {
                return new CyraRel.Models.LogInResponse { success = false, InvalidInput = true, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, message = "Senha não fornecida" };
            }


            // Each early return inside this block disposes the transaction without reaching
            // Commit.
            using (var transaction = new DatabaseTransaction(this.databaseConfig))
            {
                var company = new DataAccess.Company(transaction).ListCompanies().FirstOrDefault();

                if (company == null)
                {
                    throw new InvalidOperationException("Não há registro de empresa no Banco de dados local do CyraRel");
                }

                var installID = company.OmegaID;

                // The typed login is encrypted with the first company's OmegaID and matched
                // against the stored encrypted value, not against plain text.
                var encryptedLogin = RalsaZo.Library.Security.RC4Helper.Encrypt(installID, request.Login);

                var userModel = new DataAccess.User(transaction).GetUserByLoginEncrypted(encryptedLogin);

                if (userModel == null)
                {
                    return new CyraRel.Models.LogInResponse { success = false, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, InvalidUserOrPassword = true, message = appGlobalConfiguration.ERROR_LOGIN_INVALID_USER };
                }

                // The hash takes the stored Email as input, which is why the user must be found by
                // login before the password can be checked.
                var hashedPassword = RalsaZo.Utils.CryptographyHelper.GetHashedPassword(userModel.Email, request.Password);

                userModel = new DataAccess.User(transaction).GetUserByLoginAndPasswordEncrypted(encryptedLogin, hashedPassword);

                if (userModel == null)
                {
                    return new CyraRel.Models.LogInResponse { success = false, HttpStatusCode = System.Net.HttpStatusCode.BadRequest, InvalidUserOrPassword = true, message = appGlobalConfiguration.ERROR_LOGIN_INVALID_PASSWORD };
                }

                // Password is cleared, and Login is replaced by the caller's plain text, before
                // the model leaves the method.
                userModel.Password = null;
                userModel.Login = request.Login;

                response.User = userModel;

                // Integer flags become booleans by comparison with 1, so 0 or any other value
                // gives false. ConsumptionLimit becomes a decimal by parsing its string form.
                response.InstallSummaryInfo = new RalsaZo.Models.Configuration.InstallSummaryInfo
                {
                    InstallID = installID,
                    Domain = company.Domain,
                    DesktopEnabled = company.DesktopEnabled == 1,
                    DesktopVersion = company.DesktopVersion,
                    DesktopPort = company.DesktopPort,
                    A1Enabled = company.A1Enabled == 1,
                    DesktopLocalServerIp = company.DesktopLocalServerIp,
                    DesktopLocalServerPort = company.DesktopLocalServerPort,
                    UseBarTab = company.UseBarTab == 1,
                    UseBarTabServer = company.UseBarTabServer == 1,
                    UseKitchenPrinter = company.UseKitchenPrinter == 1,
                    UseButtonGroupPrinter = company.UseButtonGroupPrinter == 1,
                    ConsumptionLimit = decimal.Parse(company.ConsumptionLimit.ToString())
                };

                transaction.Commit();
            }

            return response;
        }

    }
}
