/*
 * Calls three CyraRel routes of the ERP web API. Each URL is UtilsDesktop.GetWebApiUrl() plus a
 * fixed path, the caller's parameter is wrapped in a private request class, and the reply is read
 * into a BaseResponse subclass whose success flag decides the outcome. GetServerConfig and
 * SaveDesktopLog post through JsonWebClient with the application title as user agent, while
 * ErrorReport uses a plain WebClient so it can attach a log file. Any failure, including a reply
 * that reports success false, is logged together with the URL and rethrown as
 * InvalidOperationException.
 */
namespace CyraRel
{
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using RalsaZo.Utils;
    using CyraRel.Models;
    using CyraRel.Utils;
    using ApiModels = RalsaZo.Models.CyraRel;
    public static class UtilsApiErp
    {
        public static ApiModels.ServerConfig GetServerConfig(ApiModels.ServerConfigParameter parameter)
        {
            // Declared outside the try so the catch can put it in the message; if building the Uri
            // fails it is still null and the message ends with an empty url.
            Uri url = null;
            AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
            try
            {
                url = new Uri($"{UtilsDesktop.GetWebApiUrl()}/CyraRel/GetServerConfig");

                GetServerConfigRequest request = new GetServerConfigRequest(parameter);

                JsonWebClient client = new JsonWebClient();
                client.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                // 180000 ms gives the call up to three minutes.
                client.TimeOutMilliseconds = 180000;

                GetServerConfigResponse response = client.PostObjReturnObject<GetServerConfigResponse>(url, request);
                // A reply that arrives but reports success false becomes an exception here, so the
                // catch below logs and rethrows it the same way as a network error.
                if (!response.success)
                    throw new InvalidOperationException($"Request Error -- {response.errorMessage}");

                return response.Item;
            }
            catch (Exception ex)
            {
                string errorMsg = $"Erro ao obter a configuração do CyraRel no servidor -- {ex.Message} -- url: {url}";
                Log.WriteError(errorMsg, ex, System.Reflection.MethodInfo.GetCurrentMethod());
                // The new exception carries only the message, while the original goes to
                // Log.WriteError, so callers see one exception type for every kind of failure.
                throw new InvalidOperationException(errorMsg);
            }
        }

        public static void SaveDesktopLog(ApiModels.SaveDesktopLogParameter parameter)
        {
            Uri url = null;
            AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
            try
            {
                url = new Uri($"{UtilsDesktop.GetWebApiUrl()}/CyraRel/SaveDesktopLog");

                SaveDesktopLogRequest request = new SaveDesktopLogRequest(parameter);

                JsonWebClient client = new JsonWebClient();
                client.UserAgent = appGlobalConfiguration.APPLICATION_TITLE;
                client.TimeOutMilliseconds = 180000;

                SaveDesktopLogResponse response = client.PostObjReturnObject<SaveDesktopLogResponse>(url, request);
                // This response has no payload of its own, so success is the only result checked.
                if (!response.success)
                    throw new InvalidOperationException($"Request Error -- {response.errorMessage}");
            }
            catch (Exception ex)
            {
                string errorMsg = $"Erro ao gravar evento do CyraRel no ERP -- {ex.Message} -- url: {url}";
                Log.WriteError(errorMsg, ex, System.Reflection.MethodInfo.GetCurrentMethod());
                throw new InvalidOperationException(errorMsg);
            }
        }

        public static void ErrorReport(ApiModels.ErrorReportParameter parameter, string pathLogFile)
        {
            // No user agent or timeout is set on this path, so WebClient's own defaults apply.
            Uri url = null;
            try
            {
                url = new Uri($"{UtilsDesktop.GetWebApiUrl()}/CyraRel/ErrorReport");

                ErrorReportRequest request = new ErrorReportRequest(parameter);

                // Serialized by hand because WebClient sends text, not objects.
                string jsonString = JsonHelper.Serialize(request, false, false, false);

                string response;
                using (WebClient client = new WebClient())
                {
                    NameValueCollection values = new NameValueCollection();
                    // The JSON goes URL-encoded into a request query-string parameter rather than
                    // the body, so both branches below carry it the same way.
                    values.Add("request", System.Web.HttpUtility.UrlEncode(jsonString));
                    client.QueryString = values;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=UTF-8";
                    // With a log path the file is uploaded and the reply bytes are decoded as
                    // UTF-8; with a null or empty path an empty string is posted, so the report
                    // still goes out without a file.
                    if (!string.IsNullOrEmpty(pathLogFile))
                    {
                        byte[] uploadingFile = client.UploadFile(url, pathLogFile);
                        response = System.Text.Encoding.UTF8.GetString(uploadingFile);
                    }
                    else
                        response = client.UploadString(url, string.Empty);
                }

                // Both branches yield the reply as text, which is parsed here into the shared
                // success and errorMessage shape.
                ErrorReportResponse deserializedResponse = JsonHelper.Deserialize<ErrorReportResponse>(response);

                if (!deserializedResponse.success)
                    throw new InvalidOperationException($"Request Error -- {deserializedResponse.errorMessage}");
            }
            catch (Exception ex)
            {
                string errorMsg = $"Erro ao enviar report de erro -- {ex.Message} -- url: {url}";
                Log.WriteError(errorMsg, ex, System.Reflection.MethodInfo.GetCurrentMethod());
                throw new InvalidOperationException(errorMsg);
            }
        }

        #region classes

        /// <summary>
        /// Each request envelope exposes the caller's parameter as Item alongside whatever
        /// BaseRequest adds; base() runs that setup before Item is assigned.
        /// </summary>
        private class GetServerConfigRequest : BaseRequest
        {
            public ApiModels.ServerConfigParameter Item { get; set; }
            public GetServerConfigRequest(ApiModels.ServerConfigParameter item) : base()
            {
                this.Item = item;
            }
        }

        /// <summary>
        /// Item receives the configuration the server returns, and GetServerConfig hands it back
        /// unchanged.
        /// </summary>
        private class GetServerConfigResponse : BaseResponse
        {
            public ApiModels.ServerConfig Item { get; set; }
        }

        private class SaveDesktopLogRequest : BaseRequest
        {
            public ApiModels.SaveDesktopLogParameter Item { get; set; }
            public SaveDesktopLogRequest(ApiModels.SaveDesktopLogParameter item) : base()
            {
                this.Item = item;
            }
        }

        /// <summary>
        /// Has no members beyond BaseResponse, because SaveDesktopLog reads only success and
        /// errorMessage.
        /// </summary>
        private class SaveDesktopLogResponse : BaseResponse
        {
        }

        private class ErrorReportRequest : BaseRequest
        {
            public ApiModels.ErrorReportParameter Item { get; set; }
            public ErrorReportRequest(ApiModels.ErrorReportParameter item) : base()
            {
                this.Item = item;
            }
        }

        private class ErrorReportResponse : BaseResponse
        {
        }

        #endregion
    }
}
