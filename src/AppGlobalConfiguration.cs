using CyraRel.Properties;
using System.Collections.Generic;
using System.Drawing;

namespace CyraRel.Models
{
    public class AppGlobalConfiguration
    {
        public string APPLICATION_TITLE = MarcaBuild.Marca;
        public Icon APP_ICO = Resources.placeholder_app_ico;
        public Image APP_LOGO_BIG = Resources.placeholder_130x60;
        public Image APP_LOGO_SMALL = Resources.placeholder_16x16;
        public string MESSAGE_OPEN_MY_ERP = "Abrir o ERP...";
        public string SUPPORT_EMAIL = "suporte@erp.example";
        public string ERP_DOMAIN = "erp.example";
        public string URL_API_ERP = "api";
        public string URL_API_INVOICE_ISSUER = "invoiceissuer";
        public string URL_MAIN_API_DOMAIN = ".erp.example";
        public string REGISTRY_ROOT_PATH = "SOFTWARE\\" + MarcaBuild.Marca;
        public string PARAM_SYSTEM_START = "/systemstart";
        public int SERVICE_DEFAULT_PORT = 9002;
        public IEnumerable<int> SERVICE_DEFAULT_ALTERNATIVE_PORTS = new[] { 10323, 11428 };
        public int LOCAL_SERVER_DEFAULT_PORT = 9003;
        public IEnumerable<int> LOCAL_SERVER_ALTERNATIVE_PORTS = new[] { 10324, 11429 };
        public string CERTIFICATE_MAIN_HOST = "desktop.dsk.erp.example";
        public string CERTIFICATE_LOCALSERVER_CER1 = "ca1.cer";
        public string CERTIFICATE_LOCALSERVER_CER2 = "ca2.cer";
        public string CERTIFICATE_LOCALSERVER_CER3 = "ca3.cer";
        public string CERTIFICATE_LOCALSERVER_FILENAME = "localserver.pfx";
        public string CERTIFICATE_LOCALSERVER_PASSWORD = "localserver";
        public string CERTIFICATE_RALSAZO_NAME = "ralsazo.pfx";
        public string CERTIFICATE_RALSAZO_PASSWORD = "ralsazo";
        public int CERTIFICATE_DEFAULT_WAITING_TIME = 1;
        public string NETSH_APPID = "5b3c9ac1-3f0a-4b8e-9d6e-2f1c7a4e8b10";
        public string URL_SERVER_UPDATE = MarcaBuild.UrlServidor;
        public string VERSION_FILE_NAME = "version.txt";
        public string UPDATE_FILE_NAME = MarcaBuild.Pacote;
        public string SETUP_FILE_NAME = MarcaBuild.Msi;
        public string SOFTWARE_UPDATE_FILE_NAME = "updater.exe";
        public string UPDATE_FOLDER = "Update";
        public string UNRAR_FOLDER = "Unrar";
        public string DOTNET_UPDATE_URL = MarcaBuild.UrlDotNet;
        public string DOTNET_UPDATE_FILE_NAME = "NDP47-KB3186497-x86-x64-AllOS-ENU.exe";
        public long DOTNET_UPDATE_SIZE_BYTES = 0;
        public int SOURCE_ID = MarcaBuild.SourceId;
        public string SQLITE_FILE_NAME = MarcaBuild.Sqlite;
        public string SQLITE_PASSWORD = "localserver-db";
        public string CREATED_BY = "Criado por " + MarcaBuild.Marca;
        public string ERROR_AUTHORIZATION_EMPTY = "Autorização não informada. Acesse o ERP para identificar a instalação.";
        public string ERROR_INCOMPATIBLE_WINDOWS_VERSION = "Versão do Windows incompatível.";
        public string ERROR_LOGIN_INVALID_USER = "Usuário inválido.";
        public string ERROR_LOGIN_INVALID_PASSWORD = "Senha inválida.";
        public string ERROR_REQUEST_BASE_PARAMETERS_REQUIRED = "Parâmetros da instalação não informados.";
        public string ERROR_SYNC_FULL_REQUIRED = "É necessário sincronizar o servidor local.";
    }
}
