/*
 * Exposes the desktop application as a local WCF web service. Each public method answers one HTTP
 * call and returns its own response object, and most of them catch every exception, log it and
 * send it back as success=false. Almost every endpoint first calls IsCORSRequest and answers an
 * OPTIONS preflight with a fixed reply before doing any work. Fiscal actions check
 * Application.OpenForms to refuse a repeated call, then open a modal form whose result becomes the
 * reply. TEF calls go to TEFProvider, SAT calls build XML through the invoice issuer and drive the
 * SAT device, and bar-tab calls validate the base request, build a DatabaseConfig and copy the
 * business status into the HTTP status code. StoreRequestInstallationInfo writes installation data
 * from incoming requests into UtilsConfiguration, so that shared configuration changes as calls
 * arrive.
 */
using RalsaZo.InvoiceIssuer;
using RalsaZo.InvoiceIssuer.Business;
using RalsaZo.Library;
using RalsaZo.Library.Net;
using RalsaZo.Library.Peripherals;
using RalsaZo.Library.Peripherals.Models.Responses;
using RalsaZo.Library.Peripherals.Scales;
using RalsaZo.Library.SAT;
using RalsaZo.Library.TEF;
using RalsaZo.Library.TEF.Models;
using RalsaZo.Models.Configuration;
using RalsaZo.Models.Fiscal;
using RalsaZo.Models.Sync;
using RalsaZo.Utils;
using CyraRel.BusinessDesktop;
using CyraRel.Logging;
using CyraRel.Models;
using CyraRel.Service;
using CyraRel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace CyraRel.Service
{
    /// <summary>
    /// Implements IMessage and holds one instance field. Everything else these methods change lives
    /// outside the class: UtilsConfiguration, Session, the open forms and the main form. Errors are
    /// returned as response objects with success=false rather than as service faults, except in the
    /// few methods that have no try block.
    /// </summary>
    public class Message : IMessage
    {
        /// <summary>
        /// Read once, when the Message instance is created. SendSat, SyncDesktop, the bar-tab
        /// endpoints and the message helpers use this copy, while CancelSat and CheckSatStatus read
        /// a fresh configuration into a local variable instead.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        /// <summary>
        /// Health check with no input. It returns OK together with the local DateTime.Now of the
        /// machine running the service, so a caller can see that the service is up and read its
        /// clock.
        /// </summary>
        public TestResponse Test()
        {
            try
            {
                // IsCORSRequest is true for an HTTP OPTIONS request. The preflight is answered
                // here without the date and before any work is done; the same guard opens almost
                // every endpoint below.
                if (IsCORSRequest()) return new TestResponse() { success = true, message = "CORS" };

                return new TestResponse() { success = true, message = "OK!", CurrenDate = DateTime.Now };
            }
            catch (Exception ex)
            {
                // Reached only if IsCORSRequest or building the response throws, for example when
                // there is no current OperationContext. The exception text goes back in message
                // with success=false.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TestResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Echo endpoint. It logs the request as JSON and returns the received message inside a
        /// fixed Portuguese text, so a client can confirm that its POST body was deserialized.
        /// </summary>
        public BaseResponse TestPost(TestRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse() { success = true, message = "CORS" };

                // JsonConvert serializes a null request as the text null, so a missing body does
                // not make this log call throw.
                Log.WriteInformation("WCF TestPost()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                // request?.message gives null for a missing body, and string.Format writes null as
                // empty text. A null request therefore returns 'OK! Mensagem recebida: ' with
                // nothing after it, instead of failing.
                return new BaseResponse() { success = true, message = string.Format("OK! Mensagem recebida: {0}", request?.message) };
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BaseResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Lets a client test its error handling. The body reports failure and the HTTP status is
        /// set to 400.
        /// </summary>
        public BaseResponse TestError400()
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse() { success = true, message = "CORS" };

                // SetHttpStatus writes to the outgoing response of the current
                // WebOperationContext. The body built on the next line is still serialized, so the
                // client receives status 400 together with this JSON.
                SetHttpStatus(HttpStatusCode.BadRequest);

                return new BaseResponse() { success = false, message = "Formato inválido" };
            }
            catch (Exception ex)
            {
                // Any failure above is answered with HTTP 500 and the exception text. Test and
                // TestPost, by contrast, leave the status code unchanged when they fail.
                SetHttpStatus(HttpStatusCode.InternalServerError);
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BaseResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Liveness call that also records the installation data carried by the request. The reply
        /// is 'Pong' unless logging or storing that data throws.
        /// </summary>
        public BaseResponse Ping(BaseRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse() { success = true, message = "CORS" };

                Log.WriteInformation("WCF Ping()", MethodBase.GetCurrentMethod());

                // Runs before the reply, so the caller's installation domain, install ID and
                // authorization are kept in UtilsConfiguration. A null request is accepted and
                // ignored there.
                StoreRequestInstallationInfo(request);

                return new BaseResponse() { success = true, message = "Pong" };
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BaseResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Reports the environment of the machine hosting the service and the state of its local
        /// server, which is read from the main form.
        /// </summary>
        public ClientInfoResponse ClientInfo(BaseRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new ClientInfoResponse() { success = true, message = "CORS" };

                Log.WriteInformation("WCF ClientInfo()", MethodBase.GetCurrentMethod());

                // Installation data is stored before the environment is read, so an authorization
                // sent with this call is already recorded by the time the reply is built.
                StoreRequestInstallationInfo(request);

                // Asks the main form for the current local-server state. The result is used below
                // without a null check, so a missing main form or missing situation ends in the
                // catch and a failed reply.
                LocalServerServiceSituation localServerServiceSituation = UtilsDesktop.GetMainFormInstance().GetLocalServerSituation();

                // date is local time sent as a string in yyyy-MM-dd HH:mm:ss.fff format, not as a
                // DateTime. The three true flags are passed to GetIPAddressList as they stand.
                // localServerRunning is true only when Status equals LocalServerStatus.Running;
                // for any other status it is false, while localServerMessage still carries the
                // text.
                return new ClientInfoResponse
                {
                    success = true,
                    message = "OK",
                    version = UtilsDesktop.GetAppVersion(false),
                    date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    operationSystem = Environment.OSVersion.VersionString,
                    is64Bit = Environment.Is64BitOperatingSystem,
                    drivers = Environment.GetLogicalDrives(),
                    machineName = Environment.MachineName,
                    ipList = RalsaZo.Library.Net.Util.GetIPAddressList(true, true, true),
                    localServerEnabled = UtilsDesktop.LocalServerEnabled,
                    localServerIp = UtilsConfiguration.LocalServerIp,
                    localServerPort = UtilsConfiguration.LocalServerPort,
                    localServerRunning = localServerServiceSituation.Status == LocalServerStatus.Running,
                    localServerMessage = localServerServiceSituation.Message
                };
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new ClientInfoResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Opens SendForm modally for the request and returns the response that form produces. The
        /// other dialog endpoints follow the same steps: preflight guard, scan of open forms, log,
        /// store installation data, null check, then the dialog.
        /// </summary>
        public SendResponse Send(SendRequest request)
        {
            try
            {
                // The preflight reply here is a failed BaseResponse, so a caller that reads
                // success on an OPTIONS reply sees false.
                if (IsCORSRequest()) return new SendResponse(new BaseResponse(false, "CORS"));

                // Walks Application.OpenForms in collection order and stops at the first SendForm
                // or NeedUpdateForm. If both are open, whichever comes first in the collection
                // decides which refusal is returned.
                foreach (Form form in Application.OpenForms)
                {
                    if (form is SendForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        // A SendForm is already open, so this second call is refused instead of
                        // stacking another modal dialog. The dialog already on screen still
                        // answers the call that opened it.
                        return new SendResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        // While NeedUpdateForm is open no send starts. That form is restored and
                        // focused, and the caller gets a success=false reply saying the
                        // application must be updated.
                        return new SendResponse(GetResponseActionNeedUpdate());
                    }

                }
                // Logging and StoreRequestInstallationInfo run before the null check below. Both
                // accept null, so a missing body is still logged, as null.
                Log.WriteInformation("WCF Send()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                // With no body, the reply is a failure carrying the fixed parameter-error message
                // and no dialog is shown.
                if (request == null) return new SendResponse(GetResponseParamNull());

                SendResponse response = null;

                // SendForm.ShowDialog blocks this service call until the user closes the form. The
                // response filled by the form is returned only when the result is OK; for any
                // other result it is discarded.
                if (SendForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                // Closing the dialog without OK is reported as 'Operação cancelada' with
                // success=false.
                return new SendResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown inside the form, becomes a failed
                // SendResponse carrying the exception message.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SendResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps as Send, guarded by CancelForm and answered by CancelForm.ShowDialog.
        /// </summary>
        public CancelResponse Cancel(CancelRequest request)
        {
            try
            {
                // Unlike Send, the preflight reply here carries success=true.
                if (IsCORSRequest()) return new CancelResponse(new BaseResponse(true, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is CancelForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        // A CancelForm already on screen means a cancellation is still in
                        // progress. That form is brought to the front and this call is refused.
                        return new CancelResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new CancelResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF Cancel()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                // The null check runs after the request was logged and its installation data
                // stored, the same order as in Send.
                if (request == null) return new CancelResponse(GetResponseParamNull());

                CancelResponse response = null;

                // The form fills response, which is returned only when the dialog ends with OK.
                if (CancelForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new CancelResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new CancelResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps as Send for SkipNumberForm. The SkipNumberRequest is passed to the form
        /// unchanged.
        /// </summary>
        public SkipNumberResponse SkipNumber(SkipNumberRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SkipNumberResponse(new BaseResponse(true, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is SkipNumberForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        // A skip-number dialog is already open for an earlier call, so this one is
                        // refused.
                        return new SkipNumberResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SkipNumberResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF SkipNumber()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new SkipNumberResponse(GetResponseParamNull());

                SkipNumberResponse response = null;

                // The form builds the SkipNumberResponse; the caller receives it only on OK.
                if (SkipNumberForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new SkipNumberResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SkipNumberResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Opens NFeForm in correction mode. NFeForm also serves Inquire, so an inquiry in progress
        /// blocks a correction and the other way round.
        /// </summary>
        public BaseResponse Correction(BaseRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse(true, "CORS");

                foreach (Form form in Application.OpenForms)
                {
                    // The check is for NFeForm, which Inquire also uses, so an NFeForm opened by
                    // either method makes this call a duplicate.
                    if (form is NFeForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return GetResponseDuplicateCall();
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return GetResponseActionNeedUpdate();
                    }
                }

                Log.WriteInformation("WCF Correction()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return GetResponseParamNull();

                BaseResponse response = null;

                // RequestType is set on the caller's request object before the dialog opens, so
                // NFeForm learns its mode from the request itself. Any RequestType sent by the
                // client is overwritten.
                request.RequestType = RequestTypeEnum.Correction;

                // The same NFeForm.ShowDialog call as in Inquire; only the RequestType set above
                // tells the two modes apart.
                if (NFeForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return GetResponseActionCanceled();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BaseResponse(false, ex.Message);
            }
        }
        
        /// <summary>
        /// Mirrors Correction with RequestType set to Inquire, and uses the same NFeForm guard.
        /// </summary>
        public BaseResponse Inquire(BaseRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse(true, "CORS");

                foreach (Form form in Application.OpenForms)
                {
                    if (form is NFeForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        // An NFeForm open for a correction also blocks an inquiry.
                        return GetResponseDuplicateCall();
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return GetResponseActionNeedUpdate();
                    }
                }

                Log.WriteInformation("WCF Inquire()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return GetResponseParamNull();

                BaseResponse response = null;

                // Overwrites any incoming RequestType so NFeForm runs as an inquiry.
                request.RequestType = RequestTypeEnum.Inquire;

                if (NFeForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return GetResponseActionCanceled();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BaseResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Runs SignAndSendForm for the request and gives a dedicated reply for TLS/SSL failures
        /// that escape the form.
        /// </summary>
        public SignAndSendResponse SignAndSend(SignAndSendRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SignAndSendResponse(new BaseResponse(false, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    // A SignAndSendForm is already open, so a second sign-and-send is refused.
                    if (form is SignAndSendForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseActionNeedUpdate());
                    }

                }

                Log.WriteInformation("WCF SignAndSend()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new SignAndSendResponse(GetResponseParamNull());

                SignAndSendResponse response = null;

                // The form signs and sends, then fills response; a result other than OK gives the
                // cancelled reply.
                if (SignAndSendForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new SignAndSendResponse(GetResponseActionCanceled());
            }
            catch (WebException ex) when (
                ex.Message.IndexOf("handshake", StringComparison.OrdinalIgnoreCase) >= 0 ||
                ex.Message.IndexOf("SSL", StringComparison.OrdinalIgnoreCase) >= 0 ||
                ex.Message.IndexOf("TLS", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The filter above runs before the stack unwinds. It matches only a WebException
                // whose message contains handshake, SSL or TLS in any letter case. For example
                // 'Could not create SSL/TLS secure channel' matches, while a WebException about a
                // timeout goes on to the generic catch.
                Log.WriteError("Falha de handshake TLS/SSL ao comunicar com a SEFAZ: " + ex.Message, ex, MethodBase.GetCurrentMethod());
                // message carries user guidance about TLS 1.2 and the certificate, and
                // errorMessage keeps the raw exception text, so the caller gets both.
                return new SignAndSendResponse(new BaseResponse()
                {
                    success = false,
                    message = "Falha de comunicação segura com a SEFAZ. Verifique se o TLS 1.2 está habilitado nas Opções de Internet do Windows e se o certificado digital está válido e instalado corretamente.",
                    errorMessage = ex.Message
                });
            }
            catch (Exception ex)
            {
                // Covers every other exception, including a WebException whose message does not
                // match the filter.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SignAndSendResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps as SignAndSend for SignAndInquireForm, but with no TLS-specific catch: any
        /// failure, TLS included, returns the raw exception message.
        /// </summary>
        public SignAndSendResponse SignAndInquire(SignAndSendRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SignAndSendResponse(new BaseResponse(false, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is SignAndInquireForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseActionNeedUpdate());
                    }

                }

                Log.WriteInformation("WCF SignAndInquire()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new SignAndSendResponse(GetResponseParamNull());

                SignAndSendResponse response = null;

                // SignAndInquireForm produces a SignAndSendResponse, the same response type as the
                // other Sign* endpoints.
                if (SignAndInquireForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new SignAndSendResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SignAndSendResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps as SignAndSend for SignAndCancelForm, again returning a SignAndSendResponse.
        /// </summary>
        public SignAndSendResponse SignAndCancel(SignAndSendRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SignAndSendResponse(new BaseResponse(false, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    // The guard looks only for SignAndCancelForm, so a SignAndSendForm open at the
                    // same time does not block this call.
                    if (form is SignAndCancelForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseActionNeedUpdate());
                    }

                }

                Log.WriteInformation("WCF SignAndCancel()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new SignAndSendResponse(GetResponseParamNull());

                SignAndSendResponse response = null;

                // On OK the form's response is returned unchanged.
                if (SignAndCancelForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new SignAndSendResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SignAndSendResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps for SignAndSkipNumberForm, which is the only form that blocks a repeated call
        /// here.
        /// </summary>
        public SignAndSendResponse SignAndSkipNumber(SignAndSendRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SignAndSendResponse(new BaseResponse(false, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is SignAndSkipNumberForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseActionNeedUpdate());
                    }

                }

                Log.WriteInformation("WCF SignAndSkipNumber()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new SignAndSendResponse(GetResponseParamNull());

                SignAndSendResponse response = null;

                // The response exists only if the dialog closed with OK.
                if (SignAndSkipNumberForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new SignAndSendResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SignAndSendResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps for SignAndEventForm.
        /// </summary>
        public SignAndSendResponse SignAndEvent(SignAndSendRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SignAndSendResponse(new BaseResponse(false, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    // An open SignAndEventForm makes this call a duplicate.
                    if (form is SignAndEventForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new SignAndSendResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF SignAndEvent()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new SignAndSendResponse(GetResponseParamNull());

                SignAndSendResponse response = null;

                // The request goes to the form unchanged, and on OK the form's response is
                // returned.
                if (SignAndEventForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new SignAndSendResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SignAndSendResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Hands the request to GenerateContingencyNfceForm, which produces the response; guarded
        /// like Send.
        /// </summary>
        public GenerateContingencyNfceResponse GenerateContingencyNfce(GenerateContingencyNfceRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new GenerateContingencyNfceResponse(new BaseResponse(true, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is GenerateContingencyNfceForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new GenerateContingencyNfceResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new GenerateContingencyNfceResponse(GetResponseActionNeedUpdate());
                    }

                }

                Log.WriteInformation("WCF GenerateContingencyNfce()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new GenerateContingencyNfceResponse(GetResponseParamNull());

                GenerateContingencyNfceResponse response = null;

                // The form builds the contingency NFC-e response; it is returned only on OK.
                if (GenerateContingencyNfceForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new GenerateContingencyNfceResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new GenerateContingencyNfceResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Unlike the other dialog endpoints, this one prepares the form's input and reworks the
        /// form's result. RequestString is parsed into an InvoiceIssuer invoice and the form
        /// returns a ResponseInvoice. On success the cancel XML is URL-encoded and the whole
        /// invoice is returned as JSON.
        /// </summary>
        public GenerateContingencyNfceCancelResponse GenerateContingencyNfceCancel(GenerateContingencyNfceCancelRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new GenerateContingencyNfceCancelResponse(new BaseResponse(true, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is GenerateContingencyNfceCancelForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new GenerateContingencyNfceCancelResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new GenerateContingencyNfceCancelResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF GenerateContingencyNfceCancel()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new GenerateContingencyNfceCancelResponse(GetResponseParamNull());

                // response is created up front so the failure branch and the success branch fill
                // the same object. The cancelled path returns a new object instead.
                GenerateContingencyNfceCancelResponse response = new GenerateContingencyNfceCancelResponse();
                // Only the invoice field of parsedRequest is set before it is given to the form.
                RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice parsedRequest = new RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice();
                // RequestString must be invoice JSON whose dates are written as dd/MM/yyyy
                // HH:mm:ss, which the IsoDateTimeConverter parses. A date in another format, or a
                // null RequestString, throws here and the catch turns it into a failed response.
                parsedRequest.invoice = JsonConvert.DeserializeObject<RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice>(request.RequestString, new IsoDateTimeConverter() { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" });

                // O form assina o evento de cancelamento com o certificado da emissão offline
                if (GenerateContingencyNfceCancelForm.ShowDialog(null, parsedRequest, out RalsaZo.InvoiceIssuer.Models.Fiscal.ResponseInvoice generateContingencyCancelResponse) != DialogResult.OK)
                    return new GenerateContingencyNfceCancelResponse(GetResponseActionCanceled());

                // The form finished but reported failure. message carries its description, and
                // errorMessage joins every error message with ', ', so errors A and B give 'A, B'.
                // A null errors list throws and ends in the catch.
                if (!generateContingencyCancelResponse.success)
                {
                    response.success = false;
                    response.message = $"NFCe não cancelada em contingência no modo offline -- {generateContingencyCancelResponse.description}";
                    response.errorMessage = string.Join(", ", generateContingencyCancelResponse.errors.Select(errorMessage => errorMessage.message));
                    return response;
                }

                // The cancel XML is URL-encoded once and stored both on the response and back on
                // the invoice, so the InvoiceJson serialized next also carries the encoded text.
                // HttpUtility.UrlEncode turns '<' into '%3c' and a space into '+'.
                generateContingencyCancelResponse.invoice.CancelXml = response.CancelXml = HttpUtility.UrlEncode(generateContingencyCancelResponse.invoice.CancelXml);
                response.InvoiceJson = JsonConvert.SerializeObject(generateContingencyCancelResponse.invoice);

                // success is true at this point, because the false case already returned above.
                response.success = generateContingencyCancelResponse.success;
                // The message includes the invoice number and series, for example número=15,
                // série=1 for invoice 15 of series 1.
                response.message = $"NFCe cancelada em contingência no modo offline -- Invoice: (número={generateContingencyCancelResponse.invoice.InvoiceNumber}, série={generateContingencyCancelResponse.invoice.InvoiceSerie})";

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new GenerateContingencyNfceCancelResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Opens ConfigForm in Normal mode. The request is only logged, passed to
        /// StoreRequestInstallationInfo and checked for null; it is not given to the form.
        /// </summary>
        public ShowConfigResponse ShowConfig(ShowConfigRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new ShowConfigResponse(new BaseResponse(true, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is ConfigForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new ShowConfigResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new ShowConfigResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF ShowConfig()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new ShowConfigResponse(GetResponseParamNull());

                // The form returns only a DialogResult, so the OK reply is built here with a plain
                // 'OK' message.
                if (ConfigForm.ShowDialog(null, ConfigForm.Modes.Normal) == DialogResult.OK)
                    return new ShowConfigResponse() { success = true, message = "OK" };

                return new ShowConfigResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new ShowConfigResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Same steps as Send for ConfigLocalServerServiceForm, which fills a
        /// ConfigureLocalServerResponse.
        /// </summary>
        public ConfigureLocalServerResponse ConfigureLocalServer(ConfigureLocalServerRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new ConfigureLocalServerResponse(new BaseResponse(true, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    if (form is ConfigLocalServerServiceForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new ConfigureLocalServerResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new ConfigureLocalServerResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF ConfigureLocalServer()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new ConfigureLocalServerResponse(GetResponseParamNull());

                ConfigureLocalServerResponse response = null;

                // The form builds the reply; a result other than OK gives the cancelled reply.
                if (ConfigLocalServerServiceForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new ConfigureLocalServerResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new ConfigureLocalServerResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Turns off the local server through the main form with no dialog, so this method has no
        /// open-form guard.
        /// </summary>
        public RemoveLocalServerResponse RemoveLocalServer(RemoveLocalServerRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new RemoveLocalServerResponse(new BaseResponse(true, "CORS"));

                Log.WriteInformation("WCF RemoveLocalServer()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                if (request == null) return new RemoveLocalServerResponse(GetResponseParamNull());

                #region Desabiliar os Timers do LocalServer

                // DisableLocalServer(true) is called on the main form instance, with the flag
                // passed as it stands. If GetMainFormInstance or that call throws, the catch logs
                // it and returns failure.
                MainForm mainForm = UtilsDesktop.GetMainFormInstance();
                mainForm.DisableLocalServer(true);

                #endregion

                // Success is reported as soon as DisableLocalServer returns, with the fixed
                // message OK.
                return new RemoveLocalServerResponse() { success = true, message = "OK" };
            }
            catch (Exception ex)
            {
                // This catch adds the method name to the front of the log text, unlike most other
                // catches in the class.
                Log.WriteError(string.Format("Erro no método RemoveLocalServer -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
                return new RemoveLocalServerResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Saves a TEF configuration through the provider chosen by tefConfig.TefType and returns
        /// that provider's TEFResponse unchanged.
        /// </summary>
        public TEFResponse TEFSetConfig(TEFConfig tefConfig)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse(true, "CORS");

                // The log title reads ConfiguraTef rather than the method name, so a log search
                // for TEFSetConfig does not find this entry.
                Log.WriteInformation("WCF ConfiguraTef()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(tefConfig)));

                // A null or empty PinpadPort is set to string.Empty, so the log line below and the
                // provider always get a non-null port. A null tefConfig throws here, after the log
                // call, and returns failure.
                if (string.IsNullOrEmpty(tefConfig.PinpadPort))
                {
                    tefConfig.PinpadPort = string.Empty;
                }

                // Writes address, store, terminal and port by plain string concatenation; a null
                // value among them prints as empty text.
                Log.WriteInformation("Configuracao Endereco IP: " + tefConfig.ServerAddress + ", Loja: " + tefConfig.Store + ", Terminal: " + tefConfig.Terminal + ", Porta Pinpad: " + tefConfig.PinpadPort);

                // TEFProvider.Instance chooses the implementation by TefType, and its SetConfig
                // result is the reply.
                return TEFProvider.Instance(tefConfig.TefType).SetConfig(tefConfig);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Starts a TEF transaction through the provider for requestData.TefType and stamps it with
        /// the local DateTime.Now. The request and the response are both logged as JSON.
        /// </summary>
        public TEFResponse TEFStartTransaction(TEFRequest requestData)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse() { Success = true, Message = "CORS" };

                Log.WriteInformation("WCF TEFStartTransaction() - Request", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(requestData)));

                // A null requestData throws here, after the request log, and the catch returns
                // failure with the exception message.
                TEFResponse response = TEFProvider.Instance(requestData.TefType).StartTransaction(requestData, DateTime.Now);

                Log.WriteInformation("WCF TEFStartTransaction() - Response", MethodBase.GetCurrentMethod(), string.Format("Response: {0}", JsonConvert.SerializeObject(response)));

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Continues a TEF transaction. Only requestData.Value reaches the provider; TefType is
        /// used only to pick the provider instance.
        /// </summary>
        public TEFResponse TEFContinueTransaction(TEFRequest requestData)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse() { Success = true, Message = "CORS" };

                Log.WriteInformation("WCF TEFContinueTransaction() - Request", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(requestData)));

                // Any other fields of the request are not passed on, so the provider gets only the
                // value for this step.
                TEFResponse response = TEFProvider.Instance(requestData.TefType).ContinueTransaction(requestData.Value);

                Log.WriteInformation("WCF TEFContinueTransaction() - Response", MethodBase.GetCurrentMethod(), string.Format("Response: {0}", JsonConvert.SerializeObject(response)));

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Confirms a TEF transaction, passing the whole request and the current local time.
        /// </summary>
        public TEFResponse TEFConfirmTransaction(TEFRequest requestData)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse(true, "CORS");

                Log.WriteInformation("WCF TEFConfirmTransaction() - Request", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(requestData)));

                // The provider's response is logged and then returned unchanged.
                TEFResponse response = TEFProvider.Instance(requestData.TefType).ConfirmTransaction(requestData, DateTime.Now);

                Log.WriteInformation("WCF TEFConfirmTransaction() - Response", MethodBase.GetCurrentMethod(), string.Format("Response: {0}", JsonConvert.SerializeObject(response)));

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Cancels a TEF transaction through the provider, passing the request and the current
        /// local time, in the same shape as confirm.
        /// </summary>
        public TEFResponse TEFCancelTransaction(TEFRequest requestData)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse(true, "CORS");

                Log.WriteInformation("WCF TEFCancelTransaction() - Request", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(requestData)));

                TEFResponse response = TEFProvider.Instance(requestData.TefType).CancelTransaction(requestData, DateTime.Now);

                Log.WriteInformation("WCF TEFCancelTransaction() - Response", MethodBase.GetCurrentMethod(), string.Format("Response: {0}", JsonConvert.SerializeObject(response)));

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Asks the provider for pending transactions. No timestamp is passed, unlike start,
        /// confirm and cancel.
        /// </summary>
        public TEFResponse TEFGetPendentTransactions(TEFRequest requestData)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse() { Success = true, Message = "CORS" };

                Log.WriteInformation("WCF TEFGetPendentTransactions() - Request", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(requestData)));

                TEFResponse response = TEFProvider.Instance(requestData.TefType).GetPendentTransactions(requestData);

                Log.WriteInformation("WCF TEFGetPendentTransactions() - Response", MethodBase.GetCurrentMethod(), string.Format("Response: {0}", JsonConvert.SerializeObject(response)));

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Asks the provider for its management menu and returns the provider's response as it is.
        /// </summary>
        public TEFResponse TEFGetManagementMenu(TEFRequest requestData)
        {
            try
            {
                if (IsCORSRequest()) return new TEFResponse() { Success = true, Message = "CORS" };

                Log.WriteInformation("WCF TEFGetManagementMenu() - Request", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(requestData)));

                TEFResponse response = TEFProvider.Instance(requestData.TefType).GetManagementMenu(requestData);

                Log.WriteInformation("WCF TEFGetManagementMenu() - Response", MethodBase.GetCurrentMethod(), string.Format("Response: {0}", JsonConvert.SerializeObject(response)));

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new TEFResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Issues a SAT fiscal coupon for a sale. The inner request JSON is parsed, and ErpFactory
        /// business objects turn the sale into an ERP invoice. The invoice issuer then produces SAT
        /// XML, the SAT device processes it, and the issuer renders the receipt HTML. The result is
        /// stored in Session by operation ID, and every failure on the way becomes a success=false
        /// reply carrying the issuer's or device's message.
        /// </summary>
        [Obsolete("Dependência OmegaNF")]

        public SendSatResponse SendSat(SendSatRequest tempRequest)
        {
            try
            {
                if (IsCORSRequest()) return new SendSatResponse(new BaseResponse(true, "CORS"));

                Log.WriteInformation("WCF SendSat()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(tempRequest)));

                // Installation data is taken from the outer request; the business data lives in
                // the JSON carried inside it.
                StoreRequestInstallationInfo(tempRequest);

                // tempRequest.RequestString holds a whole SendSatRequest as JSON. From here on the
                // deserialized inner object is used, so fields set only on the outer object are
                // ignored.
                SendSatRequest request = JsonHelper.Deserialize<SendSatRequest>(tempRequest.RequestString);

                RalsaZo.Models.Sync.Operation operation = request.Operation;
                RalsaZo.Models.Sync.Pdv pdv = request.Pdv;

                // Registers the emission in Session under the PDV ID and operation ID before any
                // ERP or device work.
                Session.AddSatEmission(pdv.PdvID.ToString(), operation.ID);

                // requestMup is built from request.OmegaID and passed to every asynchronous ERP
                // call below.
                RalsaZo.Common.Models.RequestInfoMup requestMup = ErpFactory.CreateRequestInfo(request.OmegaID);

                // The SOAP client, provider service and invoice issuer are created in that order
                // because each one wraps the one before it.
                RalsaZo.InvoiceIssuer.Business.SoapClient erpSoapClient = ErpFactory.CreateSoapClient();

                RalsaZo.InvoiceIssuer.Business.ProviderService erpProviderService = ErpFactory.CreateProviderService(erpSoapClient);

                var invoiceIssuerClient = ErpFactory.CreateInvoiceIssuer(erpProviderService);

                // The same erpInvoiceBusiness instance does the coupon conversion, the list
                // conversions and the invoice build.
                RalsaZo.Business.Fiscal.InvoiceBusiness erpInvoiceBusiness = ErpFactory.CreateInvoiceBusiness();

                // Each asynchronous ERP call is waited on synchronously with
                // GetAwaiter().GetResult(), so an exception arrives as itself and not wrapped in
                // an AggregateException. The coupon is then cast to Order, which throws
                // InvalidCastException if the conversion returned another type.
                var erpCoupon = ErpFactory.CreateSyncBusiness(erpInvoiceBusiness).ConvertOperationToCouponAsync(requestMup, operation, pdv, request.Company.BillingAddressInvoice).GetAwaiter().GetResult();
                Order order = (Order)erpCoupon;

                // The provisional number is one more than the stored offline NFC-e counter: 41
                // when NfceOfflineNumber is 40. It is replaced later by the number read from the
                // SAT key, and the counter itself is not advanced here.
                long invoiceNumber = UtilsConfiguration.NfceOfflineNumber + 1;
                int invoiceSerie = UtilsConfiguration.NfceOfflineSerie;
                int emissionCode = request.EmissionCode;
                bool isProduction = request.IsProduction;

                // The five tax and CFOP lists are converted one after another into the ERP invoice
                // types; each finishes before the next one starts.
                var listTaxCalc = erpInvoiceBusiness.CastITaxCalculationInvoiceAsync(requestMup, request.ListTaxCalc).GetAwaiter().GetResult();
                var listTransactionNature = erpInvoiceBusiness.CastITransactionNatureInvoiceAsync(requestMup, request.ListTransactionNature).GetAwaiter().GetResult();
                var listCastITransactionNatureTaxCfopInvoice = erpInvoiceBusiness.CastITransactionNatureTaxCfopInvoiceAsync(requestMup, request.ListTransactionNatureTaxCFOP).GetAwaiter().GetResult();
                var listCastITransactionNatureTaxCfopItemInvoice = erpInvoiceBusiness.CastITransactionNatureTaxCfopItemInvoiceAsync(requestMup, request.ListTransactionNatureTaxCFOPItem).GetAwaiter().GetResult();
                var listTaxIBPTInvoice = erpInvoiceBusiness.CastITaxIBPTInvoiceAsync(requestMup, request.ListTaxIBPT).GetAwaiter().GetResult();


                // Fixed build parameters: contingency generation mode, SAT model and ItemQuantity
                // origin.
                InvoiceGenerationModeEnum generationMode = InvoiceGenerationModeEnum.Contingency;
                InvoiceModelEnum invoiceModel = InvoiceModelEnum.SAT;
                InvoiceOriginEnum invoiceOrigin = InvoiceOriginEnum.ItemQuantity;

                // Builds the invoice from the order, the provisional number, the series as text,
                // the client, the company and the converted lists. The null at that argument
                // position and AdditionalInformation are passed through unchanged.
                var erpInvoice = erpInvoiceBusiness.BuildInvoiceAutonomusAsync(requestMup, generationMode, invoiceModel, invoiceOrigin, order, invoiceNumber, invoiceSerie.ToString(), operation.Client, request.Company, listTaxCalc, listCastITransactionNatureTaxCfopInvoice, listTransactionNature, listCastITransactionNatureTaxCfopItemInvoice, listTaxIBPTInvoice, emissionCode, null, request.AdditionalInformation).GetAwaiter().GetResult();

                // The issue date is set to the date of the sale operation, not the moment the
                // invoice was built.
                erpInvoice.IssueDate = operation.Date;

                SendSatResponse response = new SendSatResponse();

                // Serial number and activation code must both be configured, and a missing one
                // throws InvalidOperationException, which the catch returns as a failed reply.
                // These checks run after the ERP work above, so those calls are still made when
                // SAT is not configured.
                if (string.IsNullOrEmpty(UtilsConfiguration.SatSerialNumber))
                {
                    throw (new InvalidOperationException($"O número de série do SAT não está configurado corretamente no Desktop. Faça a configuração e tente emitir novamente."));
                }

                if (string.IsNullOrEmpty(UtilsConfiguration.SatActivationCode))
                {
                    throw (new InvalidOperationException($"Código de ativação do SAT não está configurado corretamente no Desktop. Faça a configuração e tente emitir novamente."));
                }

                // If Session reports a coupon already sent for this operation ID, its stored
                // response is returned and the device is not contacted again.
                if (Session.ExistsSentSatCoupon(operation.ID))
                {
                    return Session.GetSendSatResponse(operation.ID);
                }

                // SatBase.Create picks the device implementation from the activation code, brand
                // and version. A null result becomes an ArgumentOutOfRangeException that the catch
                // reports.
                SatBase instance = SatBase.Create(UtilsConfiguration.SatActivationCode, UtilsConfiguration.SatBrandEnum, UtilsConfiguration.SatVersion);

                if (instance == null) throw new ArgumentOutOfRangeException("Não foi possível encontrar um emissor de SAT com base nas configurações salvas.");

                // Serializing the ERP invoice and deserializing it into the InvoiceIssuer Invoice
                // copies properties by JSON name; anything without a matching name is dropped. The
                // tax list is converted to TaxMatrix the same way.
                var invoice = JsonConvert.DeserializeObject<RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice>(JsonConvert.SerializeObject(erpInvoice));

                var taxMatrix = JsonConvert.DeserializeObject<List<RalsaZo.InvoiceIssuer.Models.Fiscal.TaxMatrix>>(JsonConvert.SerializeObject(listTaxCalc));

                // IsProduction true selects Producao; false selects Homologacao.
                var environment = isProduction ? RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration.EnumEnvironment.Producao : RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration.EnumEnvironment.Homologacao;

                // The XML request combines the invoice with SAT identifiers from configuration and
                // from the device instance, the company's CfeSignature, and the PDV ID as the
                // cashier number.
                var invoiceIssuerGenerateXmlRequest = new RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice();

                invoiceIssuerGenerateXmlRequest.invoice = invoice;

                invoiceIssuerGenerateXmlRequest.invoice.taxMatrix = taxMatrix;
                invoiceIssuerGenerateXmlRequest.invoice.Environment = environment;
                invoiceIssuerGenerateXmlRequest.satBrand = UtilsConfiguration.SatBrand;
                invoiceIssuerGenerateXmlRequest.satSerialNumber = UtilsConfiguration.SatSerialNumber;
                invoiceIssuerGenerateXmlRequest.satActivationCode = UtilsConfiguration.SatActivationCode;
                invoiceIssuerGenerateXmlRequest.satIssuerCNPJ = instance.IssuerCNPJ;
                invoiceIssuerGenerateXmlRequest.satIssuerIE = instance.IssuerIE;
                invoiceIssuerGenerateXmlRequest.satSoftwareHouseCNPJ = instance.SoftwareHouseCNPJ;
                invoiceIssuerGenerateXmlRequest.satLayoutVersion = instance.LayoutVersion;
                invoiceIssuerGenerateXmlRequest.satSignature = request.Company.CfeSignature;
                invoiceIssuerGenerateXmlRequest.satCashierNumber = pdv.PdvID;

                // GenerateSatXml is called synchronously. On failure its error messages are joined
                // with ', ' into message, and the method returns before the device is used.
                var invoiceIssuerGenerateXmlResponse = invoiceIssuerClient.GenerateSatXml(invoiceIssuerGenerateXmlRequest);
                if (!invoiceIssuerGenerateXmlResponse.success)
                {
                    response.success = false;
                    response.message = string.Join(", ", invoiceIssuerGenerateXmlResponse.errors.Select(errorMessage => errorMessage.message));
                    return response;
                }

                // The generated XML is sent to the SAT device. Only an ErrorCode equal to '06000'
                // counts as success; any other code returns the device's ErrorMessage.
                var satResponse = instance.Send(invoiceIssuerGenerateXmlResponse.file.request.xml);

                var success = satResponse.ErrorCode == "06000";

                if (!success)
                {
                    response.success = false;
                    response.message = satResponse.ErrorMessage;
                    return response;
                }

                // The key returned by the device becomes Danfe on both the ERP invoice and the
                // issuer invoice, and the session code becomes the protocol.
                erpInvoice.Danfe = invoice.Danfe = satResponse.InvoiceKey;
                invoice.Protocol = satResponse.SessionCode.ToString();
                // The invoice number is parsed from the six characters that start at zero-based
                // index 31 of the key, replacing the provisional number. A key shorter than 37
                // characters, or non-digits in that range, throws and the catch reports it.
                invoice.InvoiceNumber = long.Parse(erpInvoice.Danfe.Substring(31, 6));

                // invoiceIssuerGenerateDanfeRequest.invoice is the same object as
                // invoiceIssuerGenerateXmlRequest.invoice, so the Xml, QRCode and SourceID set
                // below are also visible through the XML request.
                var invoiceIssuerGenerateDanfeRequest = new RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice();

                invoiceIssuerGenerateDanfeRequest.invoice = invoice;

                invoiceIssuerGenerateDanfeRequest.invoice.taxMatrix = taxMatrix;
                invoiceIssuerGenerateDanfeRequest.invoice.Environment = environment;
                invoiceIssuerGenerateDanfeRequest.invoice.Xml = satResponse.Xml;
                invoiceIssuerGenerateDanfeRequest.invoice.QRCode = satResponse.QRCode;
                // SourceID comes from the instance field read when this Message was created.
                invoiceIssuerGenerateDanfeRequest.invoice.Company.SourceID = appGlobalConfiguration.SOURCE_ID;

                // Task.Run runs the await on a pool thread while GetResult blocks here until the
                // receipt is rendered, so no continuation needs the calling thread.
                var invoiceIssuerGenerateDanfeResponse = Task.Run(async () => await invoiceIssuerClient.GenerateDanfe(invoiceIssuerGenerateXmlRequest)).GetAwaiter().GetResult();

                // A rendering failure returns the joined issuer errors. The device has already
                // accepted the coupon by then, and Session is not updated on this path.
                if (!invoiceIssuerGenerateDanfeResponse.success)
                {
                    response.success = false;
                    response.message = string.Join(", ", invoiceIssuerGenerateDanfeResponse.errors.Select(errorMessage => errorMessage.message));
                    return response;
                }

                // success is true here. InvoiceID 0 and InvoiceModelID 2 are fixed values,
                // GetValueOrDefault gives 0 for a null number, and Html holds the rendered
                // receipt.
                response.success = success;
                response.InvoiceID = 0;
                response.InvoiceModelID = 2;
                response.InvoiceSerie = invoice.InvoiceSerie;
                response.InvoiceNumber = invoice.InvoiceNumber.GetValueOrDefault();
                response.InvoiceJson = JsonConvert.SerializeObject(invoice);
                response.Html = invoiceIssuerGenerateDanfeResponse.danfe;

                // Stores the final response under the operation ID, so CheckCouponSentSat and a
                // repeated SendSat can return it.
                Session.UpdateSatEmission(operation.ID, response);

                return response;
            }
            catch (Exception ex)
            {
                // tempRequest may be null here, and the conditional logs 'null' instead of
                // throwing inside the catch.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod(), string.Format("RequestString: {0}", tempRequest != null ? tempRequest.RequestString : "null"));
                return new SendSatResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Cancels a SAT coupon. The issuer generates the cancellation XML from the invoice
        /// supplied in the request, and the SAT device processes it. The reply carries the updated
        /// invoice JSON and a short JSON summary of the device's answer.
        /// </summary>
        public BaseResponse CancelSat(CancelSatRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse(true, "CORS");

                // A fresh configuration is read into a local variable that hides the instance
                // field for the rest of this method.
                AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

                #region Set cancellation parameters and create objects

                // NfseNumber and InvoiceModel are overwritten before logging, so the logged
                // request shows 0 and 2 whatever the client sent. A null request throws here and
                // the catch reports it.
                request.NfseNumber = 0;
                request.InvoiceModel = 2;

                // appTitle starts with 'Servidor do ' when the request says a remote desktop is in
                // use, so a title X becomes 'Servidor do X' in the error text.
                string appTitle = (request.UseRemoteDesktop ? "Servidor do " : string.Empty) + appGlobalConfiguration.APPLICATION_TITLE;

                Log.WriteInformation("WCF CancelSat()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                // Installation data is stored after the preflight check and the logging, and
                // before the SAT checks.
                StoreRequestInstallationInfo(request);

                // Serial number and activation code are required, and copied into the request,
                // only when the request carries a SatSignature. Without a signature these checks
                // are skipped.
                if (!string.IsNullOrEmpty(request.SatSignature))
                {
                    if (string.IsNullOrEmpty(UtilsConfiguration.SatSerialNumber))
                    {
                        return new BaseResponse(false, $"O número de série do SAT não está configurado corretamente. Faça a configuração no {appTitle} e tente emitir novamente.");
                    }
                    else
                    {
                        request.SatSerialNumber = UtilsConfiguration.SatSerialNumber;
                    }

                    if (string.IsNullOrEmpty(UtilsConfiguration.SatActivationCode))
                    {
                        return new BaseResponse(false, $"Código de ativação do SAT não está configurado corretamente. Faça a configuração no {appTitle} e tente emitir novamente.");
                    }
                    else
                    {
                        request.SatActivationCode = UtilsConfiguration.SatActivationCode;
                    }
                }

                // Same three-step client chain as in SendSat: SOAP client, provider service,
                // invoice issuer.
                RalsaZo.InvoiceIssuer.Business.SoapClient erpSoapClient = ErpFactory.CreateSoapClient();

                RalsaZo.InvoiceIssuer.Business.ProviderService erpProviderService = ErpFactory.CreateProviderService(erpSoapClient);

                var invoiceIssuerClient = ErpFactory.CreateInvoiceIssuer(erpProviderService);

                // The reply is a CancelResponse that starts as a failure with an empty message;
                // the method returns it through its BaseResponse return type.
                CancelResponse response = new CancelResponse(new BaseResponse(false, string.Empty));

                // The device instance supplies the issuer CNPJ, issuer IE, software-house CNPJ and
                // layout version; without it no XML is generated.
                var instance = SatBase.Create(UtilsConfiguration.SatActivationCode, UtilsConfiguration.SatBrandEnum, UtilsConfiguration.SatVersion);

                if (instance == null)
                {
                    return new BaseResponse(false, $"Não foi possível encontrar um emissor de SAT com as configurações salvas.");
                }

                // The invoice comes straight from the request, with no SAT emission lookup in
                // Session.
                var invoiceFactoryResponse = request.Invoice;

                // ServiceContext 1 means production; any other value, 0 and 2 included, selects
                // Homologacao.
                var isProduction = request.ServiceContext == 1;

                // Trick para converter o Invoice para o InvoiceIssuer
                var invoice = JsonConvert.DeserializeObject<RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice>(JsonConvert.SerializeObject(invoiceFactoryResponse));

                // The environment is computed here, but only the cancellation request fields set
                // below are sent to the issuer.
                var environment = isProduction ? RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration.EnumEnvironment.Producao : RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration.EnumEnvironment.Homologacao;

                var invoiceIssuerGenerateCancelXmlRequest = new RalsaZo.InvoiceIssuer.Models.Fiscal.RequestInvoice();

                invoiceIssuerGenerateCancelXmlRequest.invoice = invoice;

                // Activation code and serial number are read from configuration here whether or
                // not the signature checks above ran.
                invoiceIssuerGenerateCancelXmlRequest.satActivationCode = UtilsConfiguration.SatActivationCode;
                invoiceIssuerGenerateCancelXmlRequest.satSerialNumber = UtilsConfiguration.SatSerialNumber;
                invoiceIssuerGenerateCancelXmlRequest.satSignature = request.SatSignature;
                invoiceIssuerGenerateCancelXmlRequest.satIssuerCNPJ = instance.IssuerCNPJ;
                invoiceIssuerGenerateCancelXmlRequest.satIssuerIE = instance.IssuerIE;
                invoiceIssuerGenerateCancelXmlRequest.satSoftwareHouseCNPJ = instance.SoftwareHouseCNPJ;
                invoiceIssuerGenerateCancelXmlRequest.satLayoutVersion = instance.LayoutVersion;

                // If the cancellation XML cannot be generated, the joined issuer errors are
                // returned before the device is contacted.
                var invoiceIssuerGenerateCancelXmlResponse = invoiceIssuerClient.GenerateSatXmlCancel(invoiceIssuerGenerateCancelXmlRequest);

                if (!invoiceIssuerGenerateCancelXmlResponse.success)
                {
                    response.success = false;
                    response.message = string.Join(", ", invoiceIssuerGenerateCancelXmlResponse.errors.Select(errorMessage => errorMessage.message));
                    return response;
                }

                // The device receives the coupon key with 'CFe' in front of it, plus the generated
                // cancellation XML. The ?. chain passes null if the issuer response has no file,
                // request or xml.
                var satCancelResponse = instance.Cancel($"CFe{invoice.Danfe}", invoiceIssuerGenerateCancelXmlResponse?.file?.request?.xml);

                // A cancellation counts as successful only when ErrorCode equals '07000'.
                var success = satCancelResponse.ErrorCode == "07000";

                // On failure errorMessage keeps the device message. message is set again below in
                // both outcomes, so a failed reply still carries that text.
                if (!success)
                {
                    response.success = false;
                    response.message = response.errorMessage = satCancelResponse.ErrorMessage;
                }

                // The invoice is updated whether or not the device accepted. CancelXml holds the
                // generated request XML, CancelProtocolXml the device's reply XML, and
                // CancelProtocol its session code.
                invoice.CancelXml = invoiceIssuerGenerateCancelXmlResponse?.file?.request?.xml;
                invoice.CancelProtocolXml = satCancelResponse.Xml;
                invoice.CancelProtocol = satCancelResponse.SessionCode.ToString();

                response.success = success;
                response.message = satCancelResponse.ErrorMessage;
                response.InvoiceJson = JsonConvert.SerializeObject(invoice);
                // OmegaNFCancelResponse is a JSON object holding cancelXml set to the device reply
                // XML, the session code, and an empty cancelProtocolXml.
                response.OmegaNFCancelResponse = JsonConvert.SerializeObject(new
                {
                    cancelXml = satCancelResponse.Xml,
                    cancelProtocol = satCancelResponse.SessionCode.ToString(),
                    cancelProtocolXml = string.Empty
                });

                return response;

                #endregion
            }
            catch (Exception ex)
            {
                // The request is serialized into the log, which prints 'null' when it is null.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod(), string.Format("RequestString: {0}", JsonConvert.SerializeObject(request)));
                return new BaseResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Reads the SAT device status. The response object and the configuration are prepared
        /// before the try, so a failure in GetAppGlobalConfiguration is not caught here.
        /// </summary>
        public SatStatusResponse CheckSatStatus()
        {
            SatStatusResponse response = new SatStatusResponse();

            AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

            try
            {
                // The preflight reply is a new object; the response built before the try is not
                // used on this path.
                if (IsCORSRequest()) return new SatStatusResponse() { success = true, message = "CORS" };

                SatBase instance = SatBase.Create(UtilsConfiguration.SatActivationCode, UtilsConfiguration.SatBrandEnum, UtilsConfiguration.SatVersion);

                // A null device means no usable brand. The message is logged as an error with no
                // exception and returned as both message and errorMessage.
                if (instance == null)
                {
                    string message = "Não foi possível verificar status do SAT porque a marca não está configurada. Acesse as configurações do " + appGlobalConfiguration.APPLICATION_TITLE + " e selecione corretamente a marca do equipamento SAT.";
                    Log.WriteError(message, null, MethodBase.GetCurrentMethod());

                    return new SatStatusResponse
                    {
                        success = false,
                        message = message,
                        errorMessage = message
                    };
                }

                // ConteudoRetorno receives whatever GetStatus returns, and success is set only
                // after that call completes.
                response.ConteudoRetorno = instance.GetStatus();

                response.success = true;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Any ArgumentOutOfRangeException from the try, whether from SatBase.Create or
                // from GetStatus, is reported as an unconfigured brand.
                string message = "Marca do SAT não configurada. Acesse as configurações do " + appGlobalConfiguration.APPLICATION_TITLE + " e selecione corretamente a marca do equipamento SAT.";
                Log.WriteError(message, ex, MethodBase.GetCurrentMethod());

                return new SatStatusResponse
                {
                    success = false,
                    message = message,
                    errorMessage = message
                };
            }
            catch (Exception ex)
            {
                // Other exceptions return only message, leaving errorMessage empty, unlike the two
                // brand-related replies.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new SatStatusResponse
                {
                    success = false,
                    message = ex.Message
                };
            }

            // Reached only when the try completes, and returns the response built before the try
            // with the device status filled in.
            return response;
        }

        /// <summary>
        /// Tells a caller whether SendSat already produced a coupon for an ID. It returns the
        /// stored SendSatResponse if Session has one, otherwise a success=true reply saying none
        /// was found.
        /// </summary>
        public SendSatResponse CheckCouponSentSat(CheckCouponSentSatRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SendSatResponse(new BaseResponse(true, "CORS"));

                // CouponID is looked up with the same Session calls SendSat uses for operation
                // IDs.
                if (Session.ExistsSentSatCoupon(request.CouponID))
                {
                    return Session.GetSendSatResponse(request.CouponID);
                }

                // Not finding a coupon is not an error. success is true and only the message tells
                // the caller that nothing was sent.
                SendSatResponse response = new SendSatResponse();
                response.success = true;
                response.message = "Não foi encontrado SAT para o cupom.";
                return response;
            }
            catch (Exception ex)
            {
                // A null request throws at request.CouponID above, and the conditional here logs
                // 'null' instead of throwing again.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod(), string.Format("Request: {0}", request != null ? request.CouponID : "null"));
                return new SendSatResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Passes a log callback on to Log.WriteInformation together with the method supplied by
        /// the caller.
        /// </summary>
        private void OnLog(MethodBase method, string message, string details)
        {
            Log.WriteInformation(message, method, details);
        }

        /// <summary>
        /// elapsedTime is not written, and the method recorded is OnLogEvent itself rather than the
        /// code that raised the event.
        /// </summary>
        private void OnLogEvent(string message, string details, long elapsedTime)
        {
            Log.WriteInformation(message, MethodBase.GetCurrentMethod(), details);
        }

        private void WebserviceCommunicationProblemEvent(string url, X509Certificate2 certificate)
        {
            string sourceAlternativeRelativePath = IO.GetFullPathFromRelative(Assembly.GetExecutingAssembly(), @"ResourcesOmegaNF\CertificatesCA", false);
        }

        /// <summary>
        /// Runs a desktop sync against the database described by the request and copies the
        /// result's HttpStatusCode into the HTTP response. The bar-tab endpoints below follow the
        /// same steps.
        /// </summary>
        public SyncDesktopResponse SyncDesktop(SyncDesktopRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new SyncDesktopResponse() { success = true, message = "CORS" };

                // The request is logged before validation, so rejected requests also appear in the
                // log.
                Log.WriteInformation("WCF SyncDesktop()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                // ValidateBaseRequest decides whether any work is done. A request that fails it
                // gets HTTP 400 both on the wire and in the HttpStatusCode field, with the
                // configured required-parameters message.
                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new SyncDesktopResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                // Unlike the dialog endpoints, installation data is stored only after the request
                // has passed validation.
                StoreRequestInstallationInfo(request);

                // Each call builds its own DatabaseConfig from the request and a new Sync object,
                // so this class keeps no database state between calls.
                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                SyncDesktopResponse response = new Sync(databaseConfig).ExecuteSync(request);

                // The HTTP status follows the status the sync reported, so a business failure can
                // go out with a code other than 200.
                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                // Unexpected errors set HTTP 500 and return the exception message with
                // HttpStatusCode left unset in the body.
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new SyncDesktopResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Authenticates through Security using a DatabaseConfig built from the request, following
        /// the SyncDesktop steps.
        /// </summary>
        public CyraRel.Models.LogInResponse LogIn(CyraRel.Models.LogInRequest request)
        {
            try
            {
                // The preflight reply here says 'OK' rather than 'CORS'.
                if (IsCORSRequest()) return new Models.LogInResponse() { success = true, message = "OK" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new Models.LogInResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // Security produces both the login result and the status code copied to the HTTP
                // response on the next line.
                Models.LogInResponse response = new Security(databaseConfig).LogIn(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new Models.LogInResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Returns bar-tab data from BarTab. Validation, installation data, database config and
        /// status copying work as in SyncDesktop.
        /// </summary>
        public CyraRel.Models.GetBarTabDataResponse GetBarTabData(CyraRel.Models.GetBarTabDataRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.GetBarTabDataResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.GetBarTabDataResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // BusinessDesktop.BarTab is created for each call with the request's database
                // settings, and its response sets both the body and the HTTP status.
                Models.GetBarTabDataResponse response = new BusinessDesktop.BarTab(databaseConfig).GetBarTabData(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.GetBarTabDataResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Reads a single bar tab through BarTab.GetBarTab, using the same validation and status
        /// steps.
        /// </summary>
        public CyraRel.Models.GetBarTabResponse GetBarTab(CyraRel.Models.GetBarTabRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.GetBarTabResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.GetBarTabResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The BarTab response is returned as it is after its status is copied to the HTTP
                // response.
                Models.GetBarTabResponse response = new BusinessDesktop.BarTab(databaseConfig).GetBarTab(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.GetBarTabResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Checks an attendant's short password through BarTab. A rejected password comes back as
        /// whatever response and status BarTab returns, not through the catch.
        /// </summary>
        public CyraRel.Models.CheckAttendantShortPasswordResponse CheckAttendantShortPassword(CyraRel.Models.CheckAttendantShortPasswordRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.CheckAttendantShortPasswordResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.CheckAttendantShortPasswordResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // Validation here covers only the base request fields; any check of the password
                // itself is done inside BarTab.
                Models.CheckAttendantShortPasswordResponse response = new BusinessDesktop.BarTab(databaseConfig).CheckAttendantShortPassword(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.CheckAttendantShortPasswordResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Checks a bar-tab number together with an attendant user number through BarTab, using the
        /// standard validation and status steps.
        /// </summary>
        public CyraRel.Models.CheckBarTabNumberAndAttendantUserNumberResponse CheckBarTabNumberAndAttendantUserNumber(CyraRel.Models.CheckBarTabNumberAndAttendantUserNumberRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.CheckBarTabNumberAndAttendantUserNumberResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.CheckBarTabNumberAndAttendantUserNumberResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // Both numbers travel in the request and are checked together by a single BarTab
                // call.
                Models.CheckBarTabNumberAndAttendantUserNumberResponse response = new BusinessDesktop.BarTab(databaseConfig).CheckBarTabNumberAndAttendantUserNumber(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.CheckBarTabNumberAndAttendantUserNumberResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Reads consumption data through BarTab.GetConsumption.
        /// </summary>
        public CyraRel.Models.GetConsumptionResponse GetConsumption(CyraRel.Models.GetConsumptionRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.GetConsumptionResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.GetConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The HTTP status of this call is whatever status BarTab placed in the response.
                Models.GetConsumptionResponse response = new BusinessDesktop.BarTab(databaseConfig).GetConsumption(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.GetConsumptionResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Looks up consumption by operation ID and returns the same GetConsumptionResponse type as
        /// GetConsumption.
        /// </summary>
        public CyraRel.Models.GetConsumptionResponse GetConsumptionByOperationID(CyraRel.Models.GetConsumptionByOperationIDRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.GetConsumptionResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.GetConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // Only the BarTab method differs from GetConsumption; the steps around it are the
                // same.
                Models.GetConsumptionResponse response = new BusinessDesktop.BarTab(databaseConfig).GetConsumptionByOperationID(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.GetConsumptionResponse() { success = false, message = ex.Message };
            }
        }


        /// <summary>
        /// Lists bar tabs through BarTab.ListBarTab.
        /// </summary>
        public Models.ListBarTabResponse ListBarTab(Models.ListBarTabRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.ListBarTabResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.ListBarTabResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // A new BarTab is built from this request's database settings, as in the other
                // bar-tab calls.
                Models.ListBarTabResponse response = new BusinessDesktop.BarTab(databaseConfig).ListBarTab(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.ListBarTabResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Sends consumption items to a bar tab through BarTab. The preflight reply here reports
        /// success=false.
        /// </summary>
        public Models.SendConsumptionResponse SendConsumption(Models.SendConsumptionRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.SendConsumptionResponse() { success = false, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.SendConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The BarTab result is returned after its status is copied to the HTTP response.
                Models.SendConsumptionResponse response = new BusinessDesktop.BarTab(databaseConfig).SendConsumption(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.SendConsumptionResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Moves consumption items between tabs through BarTab; the preflight reply reports
        /// success=false.
        /// </summary>
        public Models.TransferConsumptionItemsResponse TransferConsumptionItems(Models.TransferConsumptionItemsRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.TransferConsumptionItemsResponse() { success = false, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.TransferConsumptionItemsResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The transfer is done entirely by BarTab.TransferConsumptionItems, and only its
                // response is passed back.
                Models.TransferConsumptionItemsResponse response = new BusinessDesktop.BarTab(databaseConfig).TransferConsumptionItems(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.TransferConsumptionItemsResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Moves a whole consumption through BarTab, with a success=false preflight reply like the
        /// item transfer.
        /// </summary>
        public Models.TransferConsumptionResponse TransferConsumption(Models.TransferConsumptionRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.TransferConsumptionResponse() { success = false, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.TransferConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // BarTab.TransferConsumption handles the whole transfer; this method only
                // validates, builds the config and copies the status.
                Models.TransferConsumptionResponse response = new BusinessDesktop.BarTab(databaseConfig).TransferConsumption(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.TransferConsumptionResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Cancels a consumption through BarTab, using the standard validation and status steps.
        /// </summary>
        public Models.CancelConsumptionResponse CancelConsumption(Models.CancelConsumptionRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.CancelConsumptionResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.CancelConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // Any refusal of the cancellation comes back as BarTab's response with its own
                // status code.
                Models.CancelConsumptionResponse response = new BusinessDesktop.BarTab(databaseConfig).CancelConsumption(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.CancelConsumptionResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Requests the bill for a consumption through BarTab.
        /// </summary>
        public Models.RequestConsumptionBillResponse RequestConsumptionBill(Models.RequestConsumptionBillRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.RequestConsumptionBillResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.RequestConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // BarTab produces the bill response, including the status that becomes the HTTP
                // code.
                Models.RequestConsumptionBillResponse response = new BusinessDesktop.BarTab(databaseConfig).RequestConsumptionBill(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.RequestConsumptionBillResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Reopens a consumption bill through BarTab.
        /// </summary>
        public Models.ReopenConsumptionBillResponse ReopenConsumptionBill(Models.ReopenConsumptionBillRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.ReopenConsumptionBillResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new CyraRel.Models.ReopenConsumptionBillResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The reopen result and its status come from BarTab.
                Models.ReopenConsumptionBillResponse response = new BusinessDesktop.BarTab(databaseConfig).ReopenConsumptionBill(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new CyraRel.Models.ReopenConsumptionBillResponse() { success = false, message = ex.Message };
            }
        }


        /// <summary>
        /// Marks a consumption as in payment through BarTab. ClearConsumptionStatusInPayment below
        /// removes that status.
        /// </summary>
        public Models.SetConsumptionStatusInPaymentResponse SetConsumptionStatusInPayment(Models.SetConsumptionStatusInPaymentRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.SetConsumptionStatusInPaymentResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new Models.SetConsumptionStatusInPaymentResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The mark is set by BarTab; this method adds no checks of its own.
                Models.SetConsumptionStatusInPaymentResponse response = new BusinessDesktop.BarTab(databaseConfig).SetConsumptionStatusInPayment(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new Models.SetConsumptionStatusInPaymentResponse() { success = false, message = ex.Message };
            }
        }


        /// <summary>
        /// Clears the in-payment status set by SetConsumptionStatusInPayment, through BarTab.
        /// </summary>
        public Models.ClearConsumptionStatusInPaymentResponse ClearConsumptionStatusInPayment(Models.ClearConsumptionStatusInPaymentRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.ClearConsumptionStatusInPaymentResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new Models.ClearConsumptionStatusInPaymentResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // BarTab performs the clear and supplies the status code.
                Models.ClearConsumptionStatusInPaymentResponse response = new BusinessDesktop.BarTab(databaseConfig).ClearConsumptionStatusInPayment(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new Models.ClearConsumptionStatusInPaymentResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Changes the dates of a consumption bill through BarTab, with validation and status
        /// copying as in SyncDesktop.
        /// </summary>
        public Models.ChangeConsumptionBillDatesResponse ChangeConsumptionBillDates(Models.ChangeConsumptionBillDatesRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.ChangeConsumptionBillDatesResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new Models.ChangeConsumptionBillDatesResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The dates to change travel in the request and are applied by BarTab.
                Models.ChangeConsumptionBillDatesResponse response = new BusinessDesktop.BarTab(databaseConfig).ChangeConsumptionBillDates(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new Models.ChangeConsumptionBillDatesResponse() { success = false, message = ex.Message };
            }
        }


        /// <summary>
        /// Closes a consumption through BarTab; it is the last of the bar-tab endpoints built on
        /// the SyncDesktop steps.
        /// </summary>
        public Models.CloseConsumptionResponse CloseConsumption(Models.CloseConsumptionRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new Models.CloseConsumptionResponse() { success = true, message = "CORS" };

                if (!UtilsDesktop.ValidateBaseRequest(request))
                {
                    SetHttpStatus(HttpStatusCode.BadRequest);
                    return new Models.CloseConsumptionResponse()
                    {
                        success = false,
                        HttpStatusCode = HttpStatusCode.BadRequest,
                        message = appGlobalConfiguration.ERROR_REQUEST_BASE_PARAMETERS_REQUIRED
                    };
                }

                StoreRequestInstallationInfo(request);

                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The close result and its HTTP status come from BarTab.
                Models.CloseConsumptionResponse response = new BusinessDesktop.BarTab(databaseConfig).CloseConsumption(request);

                SetHttpStatus(response.HttpStatusCode);

                return response;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                SetHttpStatus(HttpStatusCode.InternalServerError);
                return new Models.CloseConsumptionResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Serves the payment page as a stream from a new BarTabPayment. There is no preflight
        /// guard, no try and no logging here, so an exception goes straight to WCF.
        /// </summary>
        public Stream PaymentRequest()
        {
            return new BarTabPayment().GetPaymentPage();
        }

        /// <summary>
        /// Serves the payment-cancel page the same way, from a new BarTabPayment instance.
        /// </summary>
        public Stream PaymentCancelRequest()
        {
            return new BarTabPayment().GetPaymentCancelPage();
        }

        /// <summary>
        /// Serves the payment-return page the same way, with no error handling in this method.
        /// </summary>
        public Stream PaymentReturnRequest()
        {
            return new BarTabPayment().GetPaymentReturnPage();
        }

        #region Auxiliares

        /// <summary>
        /// Retorna o resultado se a requisição atual é da Origin http://localhost:8500 chamada pelo CPIV
        /// </summary>
        /// <returns></returns>
        private bool IsCORSRequest()
        {
            // Reads the HTTP request property of the current WCF message. This needs a current
            // OperationContext with a request context, so it works only inside a service
            // operation.
            HttpRequestMessageProperty httpRequest = (HttpRequestMessageProperty)OperationContext.Current.RequestContext.RequestMessage.Properties[HttpRequestMessageProperty.Name];

            // Only the HTTP method is checked: any OPTIONS request counts, from any origin,
            // compared without regard to letter case.
            return httpRequest.Method.Equals("OPTIONS", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// A principio armazena os dados de instalação recebido nas requisições
        /// </summary>
        /// <param name="request"></param>
        private void StoreRequestInstallationInfo(BaseRequest request)
        {
            // A null request is ignored, which lets callers run this before their own null check.
            if (request == null) return;

            // Each value overwrites stored configuration only when present. An empty domain or an
            // installId of 0 keeps the value stored earlier, so a request without installation
            // data never clears it.
            if (!string.IsNullOrEmpty(request.installationDomain))
                UtilsConfiguration.InstallationDomain = request.installationDomain;

            if (!string.IsNullOrEmpty(request.fullInstallationDomain))
                UtilsConfiguration.FullInstallationDomain = request.fullInstallationDomain;

            if (request.installId != 0)
                UtilsConfiguration.InstallID = request.installId;

            // Every request with a non-empty authorization replaces the stored one, sets
            // AuthorizationDate to the local time and, when a main form exists, calls
            // SaveEventApplicationStarted. Two Pings in a row that carry an authorization raise it
            // twice.
            if (!string.IsNullOrEmpty(request.authorization))
            {
                UtilsConfiguration.Authorization = request.authorization;

                // Data em que recebeu a autorização
                UtilsConfiguration.AuthorizationDate = DateTime.Now;

                // The main form may be null here, so it is checked before use.
                var mainFormInstance = UtilsDesktop.GetMainFormInstance();
                if (mainFormInstance != null)
                {
                    // Notifica o erpDesktop que foi iniciada a aplicação
                    mainFormInstance.SaveEventApplicationStarted();
                }
            }
        }

        /// <summary>
        /// The GetResponse* helpers each return success=false with a fixed Portuguese message, and
        /// the dialog endpoints wrap that in their own response types.
        /// </summary>
        private BaseResponse GetResponseParamNull()
        {
            return new BaseResponse(false, "Erro no envio dos parâmetros para o aplicativo");
        }

        /// <summary>
        /// Builds the outdated-version text from the application title and the version returned by
        /// GetAppVersion(false).
        /// </summary>
        private BaseResponse GetResponseInvalidVersion()
        {
            return new BaseResponse(false, $"Você está utilizando uma versão desatualizada do {appGlobalConfiguration.APPLICATION_TITLE}. Por favor, instale a versão {UtilsDesktop.GetAppVersion(false)}");
        }

        /// <summary>
        /// Returned when a dialog closes with any result other than OK.
        /// </summary>
        private BaseResponse GetResponseActionCanceled()
        {
            return new BaseResponse(false, "Operação cancelada");
        }

        /// <summary>
        /// Uses the application title from the instance field.
        /// </summary>
        private BaseResponse GetResponseActionNeedUpdate()
        {
            return new BaseResponse(false, $"{appGlobalConfiguration.APPLICATION_TITLE} precisa ser atualizado");
        }

        /// <summary>
        /// Returned when the form for the requested operation is already open.
        /// </summary>
        private BaseResponse GetResponseDuplicateCall()
        {
            return new BaseResponse(false, "Por favor aguarde, essa operação já foi solicitada");
        }

        /// <summary>
        /// Seta os códigos HTTP referente as respostas daquele service
        /// </summary>
        private void SetHttpStatus(HttpStatusCode httpStatusCode)
        {
            // https://docs.microsoft.com/pt-br/dotnet/api/system.servicemodel.web.webmessageformat?view=netframework-4.7.2
            WebOperationContext.Current.OutgoingResponse.StatusCode = httpStatusCode;
        }

        /// <summary>
        /// Opens the certificate information form. The form class is written as
        /// CyraRel.GetCertificateInfo because inside Message the plain name GetCertificateInfo
        /// would refer to this method.
        /// </summary>
        public BaseResponse GetCertificateInfo(BaseRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new BaseResponse(true, "CORS");

                foreach (Form form in Application.OpenForms)
                {
                    // A certificate form already on screen makes this call a duplicate.
                    if (form is CyraRel.GetCertificateInfo)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return GetResponseDuplicateCall();
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return GetResponseActionNeedUpdate();
                    }
                }

                Log.WriteInformation("WCF GetCertificateInfo()", MethodBase.GetCurrentMethod(), string.Format("Request: {0}", JsonConvert.SerializeObject(request)));

                StoreRequestInstallationInfo(request);

                // There is no null check before the dialog, so a null request is passed to the
                // form as it is.
                BaseResponse response = null;

                // On OK the response produced by the form is returned unchanged.
                if (CyraRel.GetCertificateInfo.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return GetResponseActionCanceled();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BaseResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Prints item tickets from a JSON list of OperationItem. The preflight check sits before
        /// the try, so an exception from IsCORSRequest is not caught here.
        /// </summary>
        public PrintItemTickectsResponse PrintItemTickects(PrintItemTickectsRequest request)
        {
            if (IsCORSRequest()) return new PrintItemTickectsResponse() { success = true, message = "CORS" };

            try
            {
                // ItemList is itself a JSON string. A null request throws here and is returned as
                // a failure.
                var itemsToPrint = JsonHelper.Deserialize<List<OperationItem>>(request.ItemList);
                // Company name and column count are passed to PrinterBusiness unchanged.
                new PrinterBusiness().PrintItemTickets(itemsToPrint, request.CompanyName, request.Columns);

                // Success carries an empty message.
                return new PrintItemTickectsResponse(new BaseResponse(true, string.Empty));
            }
            catch (Exception ex)
            {
                Log.WriteError($"Erro no método PrintItemTickects -- {ex.Message}", ex, MethodBase.GetCurrentMethod());
                return new PrintItemTickectsResponse(new BaseResponse(false, ex.Message));
            }
        }

        /// <summary>
        /// Prints delivery kitchen changes through Delivery, without ValidateBaseRequest or
        /// StoreRequestInstallationInfo; the preflight check is again outside the try.
        /// </summary>
        public PrintDeliveryConsumptionKitchenChangesResponse PrintDeliveryConsumptionKitchenChanges(CyraRel.Models.PrintDeliveryConsumptionKitchenChangesRequest request)
        {
            if (IsCORSRequest()) return new PrintDeliveryConsumptionKitchenChangesResponse() { success = true, message = "CORS" };

            try
            {
                // The database settings are built from the request with no prior validation.
                DatabaseConfig databaseConfig = DatabaseConfig.CreateFromBaseRequest(request);

                // The current and total printer counts are passed through unchanged with the
                // consumption and its items.
                new Delivery(databaseConfig).PrintConsumptionItems(request.DeliveryConsumption, request.ConsumptionItems, request.CurrentPrinterCount, request.TotalPrinterCount);
                return new PrintDeliveryConsumptionKitchenChangesResponse() { success = true, message = string.Empty };
            }
            catch (Exception ex)
            {
                // The log text names Print rather than the method, and the reply carries the
                // exception message.
                Log.WriteError($"Erro no método Print -- {ex.Message}", ex, MethodBase.GetCurrentMethod());
                return new PrintDeliveryConsumptionKitchenChangesResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Reads a weight from the configured scale and returns it inside a BasePeripheralResponse.
        /// </summary>
        public BasePeripheralResponse<ScaleReadWeightResponse> ScaleReadWeight()
        {
            try
            {
                if (IsCORSRequest()) return new BasePeripheralResponse<ScaleReadWeightResponse>(true, "CORS");

                Log.WriteInformation("WCF ReadWeight()", MethodBase.GetCurrentMethod());

                // ScaleModelsEnum.Empty means no scale is set up, so the call fails without
                // touching any device.
                if (UtilsConfiguration.ScaleModel == ScaleModelsEnum.Empty)
                    return new BasePeripheralResponse<ScaleReadWeightResponse>(false, "Balança não configurada!");

                // Create picks the implementation for the model, and Configure applies the saved
                // settings before ReadWeight is called.
                var scaleImplementation = BaseScale.Create(UtilsConfiguration.ScaleModel);

                scaleImplementation.Configure(UtilsConfiguration.ScaleConfiguration);

                var readWeightResponse = scaleImplementation.ReadWeight();

                // Success has a null message and carries the reading as the payload.
                return new BasePeripheralResponse<ScaleReadWeightResponse>(true, null, readWeightResponse);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return new BasePeripheralResponse<ScaleReadWeightResponse>(false, ex.Message);
            }
        }

        /// <summary>
        /// Opens LoadCertificateInfoForm. This endpoint neither stores installation data nor checks
        /// the request for null, and its preflight reply reports success=false.
        /// </summary>
        public CyraRel.Models.LoadCertificateInfoResponse LoadCertificateInfo(CyraRel.Models.BaseRequest request)
        {
            try
            {
                if (IsCORSRequest()) return new CyraRel.Models.LoadCertificateInfoResponse(new Models.BaseResponse(false, "CORS"));

                foreach (Form form in Application.OpenForms)
                {
                    // An open LoadCertificateInfoForm makes this call a duplicate.
                    if (form is LoadCertificateInfoForm)
                    {
                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new CyraRel.Models.LoadCertificateInfoResponse(GetResponseDuplicateCall());
                    }
                    else if (form is NeedUpdateForm)
                    {
                        // Faz o form ser mostrado, independente se está minimizado ou escondido
                        if (form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;

                        // Faz o form ser destacado, será mostrado por cima das outras janelas
                        form.Focus();

                        return new CyraRel.Models.LoadCertificateInfoResponse(GetResponseActionNeedUpdate());
                    }
                }

                Log.WriteInformation("WCF LoadCertificateInfo()", MethodBase.GetCurrentMethod());

                CyraRel.Models.LoadCertificateInfoResponse response = null;

                // The form fills a LoadCertificateInfoResponse, which is returned only on OK.
                if (LoadCertificateInfoForm.ShowDialog(null, request, out response) == DialogResult.OK)
                    return response;

                return new CyraRel.Models.LoadCertificateInfoResponse(GetResponseActionCanceled());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                // Exceptions are returned as a failed LoadCertificateInfoResponse with the
                // message, without any HTTP status change.
                return new Models.LoadCertificateInfoResponse(new Models.BaseResponse(false, ex.Message));
            }
        }

        #endregion
    }
}
