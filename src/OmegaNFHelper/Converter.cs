/*
 * Translates between the issuer library's ResponseInvoice and RequestInvoice models and the local
 * NFResponse family, in both directions. Outgoing results start in ResponseInvoiceToNFResponse.
 * CastResponse then turns them into SendResponse, InquireResponse or CancelResponse by a JSON
 * round trip, and each conversion adds the fields its type needs. Every incoming response goes
 * back through NFResponseToResponseInvoiceIssuer. Requests take the other path:
 * SendRequestToRequestInvoice parses a nested JSON invoice, and CastFromOmegaNFInvoice copies it
 * field by field, passing items, their taxes, duplicates and payments to smaller cast methods. The
 * class keeps no state between calls.
 */
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Response;
using InvoicePayment = RalsaZo.Models.Fiscal.InvoicePayment;
using InvoiceDuplicate = RalsaZo.Models.Fiscal.InvoiceDuplicate;
using InvoiceItemTax = RalsaZo.Models.Fiscal.InvoiceItemTax;

using CyraRel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;


namespace CyraRel.OmegaNFHelper
{
    public static class Converter
    {

        /// <summary>
        /// Builds the issuer-side result from any NFResponse, including the SendResponse,
        /// InquireResponse and CancelResponse that the conversions below pass straight in. Only the
        /// status fields and the certificate are copied; the XML properties and subtype fields are
        /// not read here.
        /// </summary>
        public static ResponseInvoice NFResponseToResponseInvoiceIssuer(NFResponse response)
        {
            // Created with BadRequest and an empty string whatever the response says; success and
            // the other fields are assigned afterwards.
            ResponseInvoice responseInvoice = new ResponseInvoice(System.Net.HttpStatusCode.BadRequest,string.Empty);
            // NFResponse's constructor always creates a certificate object, so this is skipped
            // only when the property was set to null, for example by JSON carrying a null
            // certificate. A missing ValidityDate becomes DateTime.MinValue through
            // GetValueOrDefault.
            if (response.CertificateInformation != null)
                responseInvoice.certificateInformation = new RalsaZo.InvoiceIssuer.Models.Fiscal.Response.CertificateInformation
                {
                    issuer = response.CertificateInformation.Issuer,
                    subject = response.CertificateInformation.Subject,
                    type = response.CertificateInformation.Type,
                    validityDate = response.CertificateInformation.ValidityDate.GetValueOrDefault()
                };

            responseInvoice.success = response.Success;
            responseInvoice.description = response.Message;
            responseInvoice.invoiceNumber = response.InvoiceNumber;
            // The int code becomes its decimal string, so 100 becomes "100"; GetIntResponseCode
            // does the reverse.
            responseInvoice.code = response.Code.ToString();
            responseInvoice.protocol = response.Protocol;
            return responseInvoice;
        }

        /// <summary>
        /// Maps an issuer result onto a plain NFResponse; the send, inquire and cancel conversions
        /// all start here and then cast the result to their own type.
        /// </summary>
        public static NFResponse ResponseInvoiceToNFResponse(ResponseInvoice responseInvoice)
        {
            NFResponse response = new NFResponse();
            // The constructor already supplied an empty CertificateInformation, so the result
            // carries one even when the source has none. Certificates copied this way are always
            // marked UsedDesktop, a flag the reverse mapping never reads.
            if (responseInvoice.certificateInformation != null)
                response.CertificateInformation = new OmegaNFHelper.CertificateInformation
                {
                    Issuer = responseInvoice.certificateInformation.issuer,
                    Subject = responseInvoice.certificateInformation.subject,
                    Type = responseInvoice.certificateInformation.type,
                    ValidityDate = responseInvoice.certificateInformation.validityDate,
                    UsedDesktop = true
                };

            response.Success = responseInvoice.success;
            response.Message = responseInvoice.description;
            // An empty or unparsable code gives 0, as GetIntResponseCode shows.
            response.Code = GetIntResponseCode(responseInvoice.code);
            // When invoiceNumber is null the property keeps its default 0. Otherwise the value
            // passes through an int cast before it is stored in the long InvoiceNumber.
            if (responseInvoice.invoiceNumber != null)
                response.InvoiceNumber = (int)responseInvoice.invoiceNumber.Value;
            response.Protocol = responseInvoice.protocol;
            // A null file, request or response anywhere in the chain yields null XML instead of an
            // exception.
            response.SentXml = responseInvoice?.file?.request?.xml;
            response.ReceivedXml = responseInvoice?.file?.response?.xml;
            return response;
        }


        /// <summary>
        /// Converts an NFResponse into a subtype such as SendResponse by serializing it to JSON and
        /// reading it back as T. Properties are matched by name. The shared base fields therefore
        /// carry over, properties only T has start from T's parameterless constructor, and
        /// properties the runtime object has but T lacks are dropped. Reading goes through
        /// Deserialize, so its date formats and retry apply.
        /// </summary>
        public static T CastResponse<T>(NFResponse nfResponse)
        {
            return Deserialize<T>(JsonConvert.SerializeObject(nfResponse));
        }


        public static SendResponse ResponseInvoiceToSendResponse(ResponseInvoice responseInvoice)
        {
            // The cast yields a SendResponse whose constructor already created an empty
            // InquireResponse; the base fields come from the shared mapping.
            SendResponse response = CastResponse<SendResponse>(ResponseInvoiceToNFResponse(responseInvoice));
            response.QRCode = responseInvoice.qrcode;
            // The invoice key is the invoice's Danfe, or null when there is no invoice.
            response.InvoiceKey = responseInvoice?.invoice?.Danfe;
            // Only a successful send gets an inquire result. That result is built from the same
            // issuer result, so it repeats the send's code, message and protocol. A failed send
            // keeps the empty instance.
            if (response.Success)
            {
                // ResponseInvoiceToInquireResponse already returns an InquireResponse, so this
                // cast is a second JSON round trip that produces a copy of it.
                response.InquireResponse = CastResponse<InquireResponse>(ResponseInvoiceToInquireResponse(responseInvoice));
            }
            return response;
        }

        /// <summary>
        /// Adds nothing to the shared mapping, so InquireResponse's own XML property stays unset.
        /// </summary>
        public static InquireResponse ResponseInvoiceToInquireResponse(ResponseInvoice responseInvoice)
        {
            return CastResponse<InquireResponse>(ResponseInvoiceToNFResponse(responseInvoice));
        }

        /// <summary>
        /// Cancel results also carry the issuer's danfe text in Html.
        /// </summary>
        public static CancelResponse ResponseInvoiceToCancelResponse(ResponseInvoice responseInvoice)
        {
            CancelResponse response = CastResponse<CancelResponse>(ResponseInvoiceToNFResponse(responseInvoice));
            response.Html = responseInvoice.danfe;
            return response;
        }

        public static ResponseInvoice SendResponseToResponseInvoiceIssuer(SendResponse response)
        {
            ResponseInvoice responseInvoice = NFResponseToResponseInvoiceIssuer(response);
            // When the send succeeded and an inquire result is present, it replaces the one built
            // from the send fields entirely. Only danfe and qrcode are then taken from the outer
            // response. On failure the inquire result is the constructor's empty instance, so the
            // send fields are kept.
            if (response.Success && response.InquireResponse != null)
                responseInvoice = InquireResponseToResponseInvoiceIssuer(response.InquireResponse);
            // Runs after the possible replacement above, so danfe and qrcode come from the outer
            // send response on both paths. danfe receives InvoiceKey, which
            // ResponseInvoiceToSendResponse fills from invoice.Danfe.
            responseInvoice.danfe = response.InvoiceKey;
            responseInvoice.qrcode = response.QRCode;
            return responseInvoice;
        }

        /// <summary>
        /// InquireResponse adds nothing the base mapping reads, so it reuses that mapping
        /// unchanged.
        /// </summary>
        public static ResponseInvoice InquireResponseToResponseInvoiceIssuer(InquireResponse response)
        {
            return NFResponseToResponseInvoiceIssuer(response);
        }

        /// <summary>
        /// Html is not carried back; only the base fields are mapped.
        /// </summary>
        public static ResponseInvoice CancelResponseToResponseInvoiceIssuer(CancelResponse response)
        {
            return NFResponseToResponseInvoiceIssuer(response);
        }



        /// <summary>
        /// Turns the issuer's string code into the int used by NFResponse.Code. The text is passed
        /// through Text.GetNumericCharacters and then parsed. Null or empty input, a failed parse
        /// and a value beyond int's range all return 0, because TryParse writes 0 to its out value
        /// when it fails.
        /// </summary>
        public static int GetIntResponseCode(string strResponseCode)
        {
            int responseCode = 0;
            if (!string.IsNullOrEmpty(strResponseCode))
                int.TryParse(RalsaZo.Library.Text.GetNumericCharacters(strResponseCode), out responseCode);
            return responseCode;
        }

        /// <summary>
        /// Reads JSON with dates written day first and separated by slashes, the same form
        /// Serialize writes. If that attempt throws for any reason, the whole content is parsed
        /// again with dashes as separators. An exception from the second attempt is not caught and
        /// reaches the caller.
        /// </summary>
        public static T Deserialize<T>(string content)
        {
            T obj = default(T);
            try
            {
                obj = JsonConvert.DeserializeObject<T>(content, new IsoDateTimeConverter() { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" });
            }
            catch
            {
                obj = JsonConvert.DeserializeObject<T>(content, new IsoDateTimeConverter() { DateTimeFormat = "dd-MM-yyyy HH:mm:ss" });
            }
            return obj;
        }

        /// <summary>
        /// Writes dates in the slash form that Deserialize tries first: day 3 of month 7 comes out
        /// as 03/07, then the year and a 24-hour time with seconds.
        /// </summary>
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, new IsoDateTimeConverter() { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" });
        }


        /// <summary>
        /// The incoming request holds the real request as a JSON string in OmegaNFSendRequest. That
        /// string is parsed into a second SendRequest with Newtonsoft's default settings rather
        /// than Deserialize, so the custom date formats do not apply here. Only its Invoice is
        /// used, and the RequestInvoice receives nothing but the converted invoice.
        /// </summary>
        public static RequestInvoice SendRequestToRequestInvoice(SendRequest sendRequest)
        {
            SendRequest sendRequestOmegaNF = JsonConvert.DeserializeObject<SendRequest>(sendRequest.OmegaNFSendRequest);
            RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice ret = CastFromOmegaNFInvoice(sendRequestOmegaNF.Invoice);
            RequestInvoice requestInvoice = new RequestInvoice
            {
                invoice = ret
            };
            return requestInvoice;
        }

        /// <summary>
        /// Copies the flat, column-style invoice into the issuer's nested model in this order:
        /// company and its address, client and billing address, carrier, delivery address, header
        /// values and totals, then the child lists. Most nullable numbers fall back to 0, and
        /// numeric document and phone values become strings through ToString.
        /// </summary>
        public static RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice CastFromOmegaNFInvoice(RalsaZo.Models.Fiscal.Invoice ret)
        {
            RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice invoiceIssuer = new RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice();
            invoiceIssuer.InvoiceID = ret.id_invoice;
            invoiceIssuer.Company = new CompanyConfiguration();
            invoiceIssuer.Company.Cnpj = ret.nl_company_cnpj_cpf.ToString();
            invoiceIssuer.Company.OfficialName = ret.ds_company_issuer_name;
            invoiceIssuer.Company.Phone = ret.nl_company_phone_number.ToString();
            // A missing IE becomes an empty string.
            invoiceIssuer.Company.Ie = ret.nl_company_ie.HasValue ? ret.nl_company_ie.ToString() : "";
            invoiceIssuer.Company.Im = ret.ds_company_im;
            invoiceIssuer.CompanyCrt = ret.nu_company_crt;
            invoiceIssuer.CompanyFatAddress = new RalsaZo.InvoiceIssuer.Models.Fiscal.CompanyAddress();
            invoiceIssuer.CompanyFatAddress.StreetName = ret.ds_company_address;
            invoiceIssuer.CompanyFatAddress.StreetNumber = ret.ds_company_number;
            invoiceIssuer.CompanyFatAddress.AddressComplement = ret.ds_company_complement;
            invoiceIssuer.CompanyFatAddress.Quarter = ret.ds_company_neighborhood;
            invoiceIssuer.CompanyFatAddress.CityIbgeCode = ret.nu_company_city_code;
            invoiceIssuer.CompanyFatAddress.CitySiafiCode = ret.nu_company_city_code_siafi;
            invoiceIssuer.CompanyFatAddress.City = ret.ds_company_city_name;
            invoiceIssuer.CompanyFatAddress.StateUF = ret.ds_company_uf;
            invoiceIssuer.CompanyFatAddress.ZipCode = ret.nu_company_cep.ToString();
            invoiceIssuer.CompanyFatAddress.CountryBacenCode = ret.nu_company_country_code.HasValue ? ret.nu_company_country_code.Value : 0;
            invoiceIssuer.CompanyFatAddress.StateIbgeCode = ret.nu_company_state_code;


            invoiceIssuer.PersonInvoice = new PersonInvoice();
            invoiceIssuer.PersonInvoice.OfficialName = ret.ds_client_receiver_name;
            invoiceIssuer.PersonInvoice.Phone = ret.nl_client_phone_number.ToString();
            invoiceIssuer.PersonInvoice.Ie = ret.ds_client_ie;
            invoiceIssuer.PersonInvoice.Suframa = ret.nl_client_isuf;
            invoiceIssuer.PersonInvoice.Im = ret.ds_client_im;
            invoiceIssuer.PersonInvoice.Email = ret.ds_client_email;
            // Withholding is true only when the flag is exactly 1; 0, 2 or any other value gives
            // false.
            invoiceIssuer.PersonInvoice.WithHoldingISS = ret.nu_iss_retido == 1;
            // A missing contributor type defaults to 3.
            invoiceIssuer.PersonInvoice.IcmsContributorTypeID = ret.id_icms_contributor_type.GetValueOrDefault(3);
            // Physic maps to Physic, and any other person type value maps to Legal.
            invoiceIssuer.PersonInvoice.PersonEntityType = ret.ClientPersonType == RalsaZo.Models.Fiscal.PersonType.Physic ? EnumPersonEntityType.Physic : EnumPersonEntityType.Legal;

            invoiceIssuer.BillingAddress = new PersonInvoiceAddress();
            invoiceIssuer.BillingAddress.Address = ret.ds_client_address;
            invoiceIssuer.BillingAddress.Number = ret.ds_client_number;
            invoiceIssuer.BillingAddress.Complement = ret.ds_client_complement;
            invoiceIssuer.BillingAddress.District = ret.ds_client_neighborhood;
            invoiceIssuer.BillingAddress.CityIbgeCode = ret.nu_client_city_code.HasValue ? ret.nu_client_city_code.Value : 0;
            invoiceIssuer.BillingAddress.CitySiafiCode = ret.nu_client_city_code_siafi.HasValue ? ret.nu_client_city_code_siafi.Value : 0;
            invoiceIssuer.BillingAddress.City = ret.ds_client_city_name;
            invoiceIssuer.BillingAddress.State = ret.ds_client_uf;
            invoiceIssuer.BillingAddress.Zipcode = ret.nu_client_cep.ToString();
            invoiceIssuer.BillingAddress.CountryBacenCode = ret.nu_client_country_code.HasValue ? ret.nu_client_country_code.Value : 0;

            invoiceIssuer.InvoiceCarrier = new InvoiceCarrier();
            invoiceIssuer.InvoiceCarrier.VehiclePlate = ret.ds_transport_vehicle_plate;
            invoiceIssuer.InvoiceCarrier.VehicleState = ret.ds_transport_vehicle_uf;
            invoiceIssuer.InvoiceCarrier.AnttCode = ret.ds_transport_rntc;
            invoiceIssuer.InvoiceCarrier.VolumeType = ret.ds_transport_type_volumes_transported;
            invoiceIssuer.InvoiceCarrier.VolumeNumber = ret.ds_transport_number_volumes_transported;
            invoiceIssuer.InvoiceCarrier.VolumeMark = ret.ds_transport_mark_volumes_transported;
            // The volume amount stays null when absent instead of defaulting to 0, unlike most
            // nullable numbers here.
            invoiceIssuer.InvoiceCarrier.VolumeAmount = ret.nu_transport_amount_transported_volumes.HasValue ? (double?)ret.nu_transport_amount_transported_volumes.Value : null;
            invoiceIssuer.InvoiceCarrier.NetWeight = ret.vl_transport_net_weight;
            invoiceIssuer.InvoiceCarrier.GrossWeight = ret.vl_transport_gross_weight;

            invoiceIssuer.InvoiceCarrier.ShippingTypeID = ret.id_transport_shipping_type;
            invoiceIssuer.InvoiceCarrier.ShippingTypeCode = ret.ds_transport_code_shipping_type;
            invoiceIssuer.InvoiceCarrier.CnpjCpf = ret.nl_transport_cnpj_cpf.ToString();
            invoiceIssuer.InvoiceCarrier.Name = ret.ds_transport_carrier_name;
            invoiceIssuer.InvoiceCarrier.Ie = ret.ds_transport_ie;
            invoiceIssuer.InvoiceCarrier.Address = ret.ds_transport_address;
            invoiceIssuer.InvoiceCarrier.City = ret.ds_transport_city;
            invoiceIssuer.InvoiceCarrier.State = ret.ds_transport_uf;

            // The delivery document goes on the invoice itself and the address into its own
            // object. In that address only the IBGE city code is defaulted, to 0 when absent.
            invoiceIssuer.DeliveryCnpjCpf = ret.nl_delivery_cnpj_cpf.ToString();
            invoiceIssuer.DeliveryAddress = new RalsaZo.InvoiceIssuer.Models.Fiscal.PersonInvoiceAddress();
            invoiceIssuer.DeliveryAddress.Address = ret.ds_delivery_address;
            invoiceIssuer.DeliveryAddress.Number = ret.ds_delivery_number;
            invoiceIssuer.DeliveryAddress.Complement = ret.ds_delivery_complement;
            invoiceIssuer.DeliveryAddress.District = ret.ds_delivery_neighborhood;
            invoiceIssuer.DeliveryAddress.CityIbgeCode = ret.nu_delivery_city_code.HasValue ? ret.nu_delivery_city_code.Value : 0;
            invoiceIssuer.DeliveryAddress.City = ret.ds_delivery_city_name;
            invoiceIssuer.DeliveryAddress.State = ret.ds_delivery_uf;

            invoiceIssuer.PaymentType = ret.id_nf_payment_type;
            invoiceIssuer.OperationTypeID = ret.id_operation_type;
            // A null or empty operation code gives 0. Any other text must parse as an int, or
            // int.Parse throws and the whole conversion stops.
            invoiceIssuer.OperationTypeCode = !string.IsNullOrEmpty(ret.ds_code_operation_type) ? int.Parse(ret.ds_code_operation_type) : 0;
            // The numeric model id is cast straight to the enum, so a number with no matching
            // member is kept as it is rather than rejected.
            invoiceIssuer.InvoiceModel = (EnumInvoiceModel)ret.id_invoice_model;
            invoiceIssuer.TransactionNature = new TransactionNature();
            invoiceIssuer.TransactionNature.Name = ret._ds_transaction_nature;
            invoiceIssuer.PrintOrientationID = ret.id_invoice_nf_print_orientation;
            invoiceIssuer.TargetIssueCode = ret.ds_code_target_issue;
            invoiceIssuer.InvoiceSerie = ret.ds_invoice_serie;
            invoiceIssuer.InvoiceNumber = ret.nl_invoice;
            invoiceIssuer.IssueDate = ret.dt_invoice_issue;
            invoiceIssuer.InputOutputDate = ret.dt_input_output;
            invoiceIssuer.BillNumber = ret.ds_bill;
            invoiceIssuer.BillValue = ret.vl_bill.HasValue ? ret.vl_bill.Value : 0;
            invoiceIssuer.BillOriginalValue = ret.vl_bill_original.HasValue ? ret.vl_bill_original.Value : 0;
            invoiceIssuer.Total = ret.vl_total;
            invoiceIssuer.ProductTotal = ret.vl_total_prod;
            invoiceIssuer.ServiceTotal = ret.vl_total_serv;
            invoiceIssuer.Discount = ret.vl_discount;
            invoiceIssuer.Shipping = ret.vl_shipping;
            invoiceIssuer.Insurance = ret.vl_insurance;
            invoiceIssuer.GeneralTaxes = ret.vl_other_expense;
            invoiceIssuer.Deduction = ret.vl_deduction;
            // A missing key gives 0; a present one goes through an int cast.
            invoiceIssuer.OriginKey = ret.nu_key.HasValue ? (int)ret.nu_key.Value : 0;
            invoiceIssuer.Danfe = ret.ds_danfe;
            invoiceIssuer.QRCode = ret.ds_qr_code;
            invoiceIssuer.InstallID = ret.id_omega;
            invoiceIssuer.ContingencyDate = ret.dt_contingency;
            invoiceIssuer.ContingencyReason = ret.ds_contingency_reason;
            invoiceIssuer.Xml = ret._ds_xml;
            invoiceIssuer.CancelXml = ret._ds_xml_cancel;
            invoiceIssuer.AdditionalInformation = ret.ds_additional_information;
            invoiceIssuer.ProtocolXml = ret.ds_xml_protocol;
            invoiceIssuer.Protocol = ret.ds_protocol;
            invoiceIssuer.CancelProtocol = ret.ds_protocol_cancel;
            invoiceIssuer.ReturnAccessKey = ret.ds_return_access_key;
            invoiceIssuer.FederalTax = ret.vl_federal_tax;
            invoiceIssuer.ImportTax = ret.vl_import_tax;
            invoiceIssuer.StateTax = ret.vl_state_tax;
            invoiceIssuer.MunicipalTax = ret.vl_municipal_tax;
            invoiceIssuer.IbptSource = ret.ds_ibpt_source;


            // Items
            invoiceIssuer.Items = new List<RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItem>();
            // Payments
            invoiceIssuer.Payments = new List<RalsaZo.InvoiceIssuer.Models.Fiscal.InvoicePayment>();

            // Duplicates
            invoiceIssuer.Duplicates = new List<RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceDuplicate>();

            // All three lists are created before these loops, so a null source list leaves an
            // empty list rather than null. Items, duplicates and payments keep their source order.
            if (ret.ls_invoice_item != null)
            {
                foreach (var i in ret.ls_invoice_item)
                    invoiceIssuer.Items.Add(CastFromOmegaNFInvoiceItem(i));
            }
       
            if (ret.ls_invoice_duplicate!=null)
            {
                foreach (var i in ret.ls_invoice_duplicate)
                    invoiceIssuer.Duplicates.Add(CastFromOmegaNFInvoiceDuplicate(i));
            }

            if (ret.ls_invoice_payment!=null)
            {
                foreach (var i in ret.ls_invoice_payment)
                    invoiceIssuer.Payments.Add(CastFromOmegaNFInvoicePayment(i));
            }


            return invoiceIssuer;
        }

        /// <summary>
        /// Copies one invoice item. Name and bar code go into a nested Item and the unit code into
        /// an ItemUnit, both created first so the assignments below have a target. The internal
        /// code and GTIN stay on the invoice item itself.
        /// </summary>
        public static RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItem CastFromOmegaNFInvoiceItem(RalsaZo.Models.Fiscal.InvoiceItem ret)
        {
            RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItem invoiceItem = new RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItem();
            invoiceItem.Item = new Item();
            invoiceItem.ItemUnit = new ItemUnit();
            invoiceItem.InvoiceItemID = ret.id_invoice_item;
            invoiceItem.InvoiceID = ret.id_invoice;
            invoiceItem.ItemID = ret.id_item;
            invoiceItem.Amount = ret.vl_amount;
            invoiceItem.Value = ret.vl_unit;
            invoiceItem.Total = ret.vl_total;
            invoiceItem.Discount = ret.vl_discount;
            invoiceItem.Shipping = ret.vl_shipping;
            invoiceItem.GeneralTaxes = ret.vl_other_expense;
            invoiceItem.Insurance = ret.vl_insurance;
            invoiceItem.Item.Name = ret.ds_item;
            invoiceItem.InternalCode = ret.ds_code;
            invoiceItem.Item.BarCode = ret.ds_codebar;
            invoiceItem.GTIN = ret.ds_gtin;
            // A missing NCM id, total tax or item type id falls back to 0 or its type's default.
            invoiceItem.NcmID = ret.id_tax_ncm_code.HasValue ? ret.id_tax_ncm_code.Value : 0;
            invoiceItem.NcmCode = ret.ds_code_tax_ncm;
            invoiceItem.NcmExCode = ret.nu_tax_ncm_code_ex;
            invoiceItem.TaxCfopCode = ret.ds_code_tax_cfop;
            invoiceItem.ItemUnit.Code = ret.ds_item_unit;
            invoiceItem.TotalTax = ret.vl_total_tax.GetValueOrDefault();
            invoiceItem.CstDigit = ret.nu_cst_digit;
            invoiceItem.CestCode = ret.ds_cest_code;
            invoiceItem.FederalTax = ret.vl_federal_tax;
            invoiceItem.ImportTax = ret.vl_import_tax;
            invoiceItem.StateTax = ret.vl_state_tax;
            invoiceItem.MunicipalTax = ret.vl_municipal_tax;
            invoiceItem.PurchaseOrderNumber = ret.ds_purchase_order_number;
            invoiceItem.PurchaseOrderItemNumber = ret.nu_purchase_order_item;
            invoiceItem.IsReturnCFOP = ret.in_cfop_devolution;
            invoiceItem.TaxItemTypeID = ret.id_item_type.GetValueOrDefault();
            invoiceItem.TaxItemTypeName = ret.ds_item_type;
            invoiceItem.IPIDev = ret.IPIDev;
            invoiceItem.QtditemIpiDev = ret.QtditemIpiDev;
            invoiceItem.InvoiceItemTaxList = new List<RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItemTax>();

            // The tax list is always created, so an item without taxes carries an empty list.
            if (ret.ls_invoice_item_tax!=null)
            {
                foreach (var i in ret.ls_invoice_item_tax)
                    invoiceItem.InvoiceItemTaxList.Add(CastFromOmegaNFInvoiceItemTax(i));
            }

            return invoiceItem;
        }

        /// <summary>
        /// Copies the four payment fields one to one, with no defaults or checks.
        /// </summary>
        public static RalsaZo.InvoiceIssuer.Models.Fiscal.InvoicePayment CastFromOmegaNFInvoicePayment(InvoicePayment ret)
        {
            RalsaZo.InvoiceIssuer.Models.Fiscal.InvoicePayment invoicePayment = new RalsaZo.InvoiceIssuer.Models.Fiscal.InvoicePayment();
            invoicePayment.InvoicePaymentID = ret.id_invoice_payment;
            invoicePayment.InvoiceID = ret.id_invoice;
            invoicePayment.PaymentTypeID = ret.id_payment_type;
            invoicePayment.Value = ret.vl_payment;
            return invoicePayment;
        }

        /// <summary>
        /// Copies the duplicate fields one to one, including the expiration date as given.
        /// </summary>
        public static RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceDuplicate CastFromOmegaNFInvoiceDuplicate(InvoiceDuplicate ret)
        {
            RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceDuplicate invoiceDuplicate = new RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceDuplicate();
            invoiceDuplicate.InvoiceDuplicateID = ret.id_invoice_duplicate;
            invoiceDuplicate.Description = ret.ds_invoice_duplicate;
            invoiceDuplicate.InvoiceID = ret.id_invoice;
            invoiceDuplicate.ExpireDate = ret.dt_expiration;
            invoiceDuplicate.Value = ret.vl_duplicate;
            return invoiceDuplicate;
        }

        /// <summary>
        /// Copies one item tax row. Only the tribute id gets a default when missing; every other
        /// value is copied as it stands.
        /// </summary>
        public static RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItemTax CastFromOmegaNFInvoiceItemTax(InvoiceItemTax ret)
        {
            RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItemTax invoiceItemTax = new RalsaZo.InvoiceIssuer.Models.Fiscal.InvoiceItemTax();
            invoiceItemTax.InvoiceItemTaxID = ret.id_invoice_item_tax;
            invoiceItemTax.InvoiceItemID = ret.id_invoice_item;
            invoiceItemTax.Name = ret.ds_invoice_item_tax;
            invoiceItemTax.Cst = ret.nu_cst;
            invoiceItemTax.IcmsSTTaxModeID = ret.id_nf_tax_icms_st_mode;
            invoiceItemTax.Bc = ret.vl_bc;
            invoiceItemTax.Aliq = ret.vl_aliq;
            invoiceItemTax.Tax = ret.vl_tax;
            invoiceItemTax.TaxTributeID = ret.id_tax_tribute.GetValueOrDefault();
            invoiceItemTax.AliqCred = ret.vl_cred_aliq;
            invoiceItemTax.IcmsCred = ret.vl_cred_icms;
            invoiceItemTax.ActivityCode = ret.ds_activity_code;
            invoiceItemTax.TaxationCode = ret.ds_taxation_code;
            invoiceItemTax.StateAliquote = ret.vl_aliquote_uf;
            invoiceItemTax.FcpAliquote = ret.vl_fcp_aliquote;
            invoiceItemTax.InterStateAliquote = ret.vl_aliquote_interstate;
            invoiceItemTax.InterStatePercentage = ret.vl_percentage_interstate;
            invoiceItemTax.BasisDestinationCalculation = ret.vl_calculation_basis_destination;
            invoiceItemTax.Fcp = ret.vl_fcp;
            invoiceItemTax.ReductionPercentual = ret.vl_reduction_percentual;
            invoiceItemTax.AliquotModality = ret.vl_mode_aliquote;
            invoiceItemTax.SenderIcms = ret.vl_icms_sender;
            invoiceItemTax.ReceiverIcms = ret.vl_icms_receiver;            
            return invoiceItemTax;
        }
    }
}
