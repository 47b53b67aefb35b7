/*
 * Declares the WCF web service contract that clients call over HTTP. Every member is an
 * OperationContract with WebInvoke and no UriTemplate, so each operation is addressed by its
 * method name, and renaming one changes its path and breaks existing callers. Each operation takes
 * at most one parameter, which with the default bare body style is read from the whole request
 * body. The request and response types group the operations into tests and ping, NFC-e signing and
 * sending, SAT, local server setup, TEF, desktop sync and login, bar tab consumption,
 * certificates, payment streams, printing and the scale.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using RalsaZo.Library.Peripherals.Models.Responses;
using RalsaZo.Library.TEF.Models;
using CyraRel.Models;

namespace CyraRel.Service
{
    [ServiceContract]
    public interface IMessage
    {

        /// <summary>
        /// Method "*" lets the operation match any HTTP verb. Formats and body style fall back to
        /// the endpoint's defaults.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        TestResponse Test();

        [OperationContract]
        [WebInvoke(Method = "*")]
        BaseResponse TestPost(TestRequest request);

        /// <summary>
        /// TestError400 is the only operation limited to GET, and the only one that fixes JSON for
        /// both request and response with a bare body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare)]
        BaseResponse TestError400();

        /// <summary>
        /// Ping reuses BaseRequest, the common request type also taken by ClientInfo, Correction,
        /// Inquire and the certificate operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        BaseResponse Ping(BaseRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ClientInfoResponse ClientInfo(BaseRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SendResponse Send(SendRequest request);

        /// <summary>
        /// SignAndSend, SignAndInquire, SignAndCancel, SignAndSkipNumber and SignAndEvent share one
        /// request type and one response type, so only the operation name tells the actions apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        SignAndSendResponse SignAndSend(SignAndSendRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SignAndSendResponse SignAndInquire(SignAndSendRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SignAndSendResponse SignAndCancel(SignAndSendRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SignAndSendResponse SignAndSkipNumber(SignAndSendRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SignAndSendResponse SignAndEvent(SignAndSendRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        GenerateContingencyNfceResponse GenerateContingencyNfce(GenerateContingencyNfceRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        GenerateContingencyNfceCancelResponse GenerateContingencyNfceCancel(GenerateContingencyNfceCancelRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ShowConfigResponse ShowConfig(ShowConfigRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        CancelResponse Cancel(CancelRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SkipNumberResponse SkipNumber(SkipNumberRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        BaseResponse Correction(BaseRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        BaseResponse Inquire(BaseRequest request);



        [OperationContract]
        [WebInvoke(Method = "*")]
        SendSatResponse SendSat(SendSatRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        BaseResponse CancelSat(CancelSatRequest request);

        /// <summary>
        /// With no parameter, no request body is read.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        SatStatusResponse CheckSatStatus();

        [OperationContract]
        [WebInvoke(Method = "*")]
        SendSatResponse CheckCouponSentSat(CheckCouponSentSatRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ConfigureLocalServerResponse ConfigureLocalServer(ConfigureLocalServerRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        RemoveLocalServerResponse RemoveLocalServer(RemoveLocalServerRequest request);



        /// <summary>
        /// TEFSetConfig takes a TEFConfig, while the other TEF operations take a TEFRequest, and
        /// all of them return TEFResponse.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFSetConfig(TEFConfig requestData);


        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFStartTransaction(TEFRequest requestData);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFContinueTransaction(TEFRequest requestData);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFConfirmTransaction(TEFRequest requestData);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFCancelTransaction(TEFRequest requestData);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFGetPendentTransactions(TEFRequest requestData);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TEFResponse TEFGetManagementMenu(TEFRequest requestData);



        /// <summary>
        /// Carries the same SyncDesktopRequest and SyncDesktopResponse types that Sync.ExecuteSync
        /// uses, so installId, fullInstallationDomain, SyncData and IsSyncFull arrive in the
        /// request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        SyncDesktopResponse SyncDesktop(SyncDesktopRequest request);

        /// <summary>
        /// Uses the LogInRequest and LogInResponse types that Security.LogIn takes and returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        LogInResponse LogIn(LogInRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        GetBarTabDataResponse GetBarTabData(GetBarTabDataRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        GetBarTabResponse GetBarTab(GetBarTabRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        CheckBarTabNumberAndAttendantUserNumberResponse CheckBarTabNumberAndAttendantUserNumber(CheckBarTabNumberAndAttendantUserNumberRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        CheckAttendantShortPasswordResponse CheckAttendantShortPassword(CheckAttendantShortPasswordRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        GetConsumptionResponse GetConsumption(GetConsumptionRequest request);

        /// <summary>
        /// Returns the same GetConsumptionResponse as GetConsumption; only the lookup request
        /// differs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        GetConsumptionResponse GetConsumptionByOperationID(GetConsumptionByOperationIDRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ListBarTabResponse ListBarTab(ListBarTabRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SendConsumptionResponse SendConsumption(SendConsumptionRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TransferConsumptionItemsResponse TransferConsumptionItems(TransferConsumptionItemsRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        TransferConsumptionResponse TransferConsumption(TransferConsumptionRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        CancelConsumptionResponse CancelConsumption(CancelConsumptionRequest request);


        [OperationContract]
        [WebInvoke(Method = "*")]
        RequestConsumptionBillResponse RequestConsumptionBill(RequestConsumptionBillRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ReopenConsumptionBillResponse ReopenConsumptionBill(ReopenConsumptionBillRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        SetConsumptionStatusInPaymentResponse SetConsumptionStatusInPayment(SetConsumptionStatusInPaymentRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ClearConsumptionStatusInPaymentResponse ClearConsumptionStatusInPayment(ClearConsumptionStatusInPaymentRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        ChangeConsumptionBillDatesResponse ChangeConsumptionBillDates(ChangeConsumptionBillDatesRequest request);

        [OperationContract]
        [WebInvoke(Method = "*")]
        CloseConsumptionResponse CloseConsumption(CloseConsumptionRequest request);


        [OperationContract]
        [WebInvoke(Method = "*")]
        BaseResponse GetCertificateInfo(BaseRequest request);

        /// <summary>
        /// A Stream return makes WCF write the stream as the raw response body without serializing
        /// it. With no parameter, these three payment operations declare no body to read.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        Stream PaymentRequest();

        [OperationContract]
        [WebInvoke(Method = "*")]
        Stream PaymentCancelRequest();

        [OperationContract]
        [WebInvoke(Method = "*")]
        Stream PaymentReturnRequest();

        /// <summary>
        /// The spelling PrintItemTickects is part of the default URI path, so it must stay as it is
        /// for existing callers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        PrintItemTickectsResponse PrintItemTickects(PrintItemTickectsRequest request);


        [OperationContract]
        [WebInvoke(Method = "*")]
        PrintDeliveryConsumptionKitchenChangesResponse PrintDeliveryConsumptionKitchenChanges(PrintDeliveryConsumptionKitchenChangesRequest request);

        /// <summary>
        /// The result is wrapped in the generic BasePeripheralResponse, with
        /// ScaleReadWeightResponse as its payload type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        BasePeripheralResponse<ScaleReadWeightResponse> ScaleReadWeight();

        /// <summary>
        /// LoadCertificateInfo and GetCertificateInfo both take BaseRequest, but only
        /// LoadCertificateInfo has its own response type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "*")]
        LoadCertificateInfoResponse LoadCertificateInfo(BaseRequest request);

    }
}
