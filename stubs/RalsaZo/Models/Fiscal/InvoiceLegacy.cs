using System;
using System.Collections.Generic;

namespace RalsaZo.Models.Fiscal
{
    /// <summary>
    /// The ERP's invoice as its database columns name it (id_*, ds_*, vl_*...): the form in which older ERP
    /// pages send it (CyraRel.OmegaNFHelper.Converter maps it onto the issuer's invoice).
    /// </summary>
    public partial class Invoice
    {
        public int id_invoice { get; set; }
        public long nl_company_cnpj_cpf { get; set; }
        public string ds_company_issuer_name { get; set; }
        public long? nl_company_phone_number { get; set; }
        public long? nl_company_ie { get; set; }
        public string ds_company_im { get; set; }
        public int nu_company_crt { get; set; }
        public string ds_company_address { get; set; }
        public string ds_company_number { get; set; }
        public string ds_company_complement { get; set; }
        public string ds_company_neighborhood { get; set; }
        public int nu_company_city_code { get; set; }
        public int? nu_company_city_code_siafi { get; set; }
        public string ds_company_city_name { get; set; }
        public string ds_company_uf { get; set; }
        public long? nu_company_cep { get; set; }
        public int? nu_company_country_code { get; set; }
        public int nu_company_state_code { get; set; }
        public string ds_client_receiver_name { get; set; }
        public long? nl_client_phone_number { get; set; }
        public string ds_client_ie { get; set; }
        public string nl_client_isuf { get; set; }
        public string ds_client_im { get; set; }
        public string ds_client_email { get; set; }
        public int? nu_iss_retido { get; set; }
        public int? id_icms_contributor_type { get; set; }
        public PersonType ClientPersonType { get; set; }
        public string ds_client_address { get; set; }
        public string ds_client_number { get; set; }
        public string ds_client_complement { get; set; }
        public string ds_client_neighborhood { get; set; }
        public int? nu_client_city_code { get; set; }
        public int? nu_client_city_code_siafi { get; set; }
        public string ds_client_city_name { get; set; }
        public string ds_client_uf { get; set; }
        public long? nu_client_cep { get; set; }
        public int? nu_client_country_code { get; set; }
        public string ds_transport_vehicle_plate { get; set; }
        public string ds_transport_vehicle_uf { get; set; }
        public string ds_transport_rntc { get; set; }
        public string ds_transport_type_volumes_transported { get; set; }
        public string ds_transport_number_volumes_transported { get; set; }
        public string ds_transport_mark_volumes_transported { get; set; }
        public int? nu_transport_amount_transported_volumes { get; set; }
        public decimal? vl_transport_net_weight { get; set; }
        public decimal? vl_transport_gross_weight { get; set; }
        public int? id_transport_shipping_type { get; set; }
        public string ds_transport_code_shipping_type { get; set; }
        public long? nl_transport_cnpj_cpf { get; set; }
        public string ds_transport_carrier_name { get; set; }
        public string ds_transport_ie { get; set; }
        public string ds_transport_address { get; set; }
        public string ds_transport_city { get; set; }
        public string ds_transport_uf { get; set; }
        public long? nl_delivery_cnpj_cpf { get; set; }
        public string ds_delivery_address { get; set; }
        public string ds_delivery_number { get; set; }
        public string ds_delivery_complement { get; set; }
        public string ds_delivery_neighborhood { get; set; }
        public int? nu_delivery_city_code { get; set; }
        public string ds_delivery_city_name { get; set; }
        public string ds_delivery_uf { get; set; }
        public int id_nf_payment_type { get; set; }
        public int id_operation_type { get; set; }
        public string ds_code_operation_type { get; set; }
        public int id_invoice_model { get; set; }
        public string _ds_transaction_nature { get; set; }
        public int id_invoice_nf_print_orientation { get; set; }
        public string ds_code_target_issue { get; set; }
        public string ds_invoice_serie { get; set; }
        public long? nl_invoice { get; set; }
        public DateTime? dt_invoice_issue { get; set; }
        public DateTime? dt_input_output { get; set; }
        public string ds_bill { get; set; }
        public decimal? vl_bill { get; set; }
        public decimal? vl_bill_original { get; set; }
        public decimal vl_total { get; set; }
        public decimal vl_total_prod { get; set; }
        public decimal vl_total_serv { get; set; }
        public decimal vl_discount { get; set; }
        public decimal vl_shipping { get; set; }
        public decimal vl_insurance { get; set; }
        public decimal vl_other_expense { get; set; }
        public decimal vl_deduction { get; set; }
        public long? nu_key { get; set; }
        public string ds_danfe { get; set; }
        public string ds_qr_code { get; set; }
        public int id_omega { get; set; }
        public DateTime? dt_contingency { get; set; }
        public string ds_contingency_reason { get; set; }
        public string _ds_xml { get; set; }
        public string _ds_xml_cancel { get; set; }
        public string ds_additional_information { get; set; }
        public string ds_xml_protocol { get; set; }
        public string ds_protocol { get; set; }
        public string ds_protocol_cancel { get; set; }
        public string ds_return_access_key { get; set; }
        public decimal? vl_federal_tax { get; set; }
        public decimal? vl_import_tax { get; set; }
        public decimal? vl_state_tax { get; set; }
        public decimal? vl_municipal_tax { get; set; }
        public string ds_ibpt_source { get; set; }
        public List<InvoiceItem> ls_invoice_item { get; set; }
        public List<InvoiceDuplicate> ls_invoice_duplicate { get; set; }
        public List<InvoicePayment> ls_invoice_payment { get; set; }
    }

    public partial class InvoiceItem
    {
        public int id_invoice_item { get; set; }
        public int id_invoice { get; set; }
        public int id_item { get; set; }
        public decimal vl_amount { get; set; }
        public decimal vl_unit { get; set; }
        public decimal vl_total { get; set; }
        public decimal vl_discount { get; set; }
        public decimal vl_shipping { get; set; }
        public decimal vl_other_expense { get; set; }
        public decimal vl_insurance { get; set; }
        public string ds_item { get; set; }
        public string ds_code { get; set; }
        public string ds_codebar { get; set; }
        public string ds_gtin { get; set; }
        public int? id_tax_ncm_code { get; set; }
        public string ds_code_tax_ncm { get; set; }
        public string nu_tax_ncm_code_ex { get; set; }
        public string ds_code_tax_cfop { get; set; }
        public string ds_item_unit { get; set; }
        public decimal? vl_total_tax { get; set; }
        public int? nu_cst_digit { get; set; }
        public string ds_cest_code { get; set; }
        public decimal? vl_federal_tax { get; set; }
        public decimal? vl_import_tax { get; set; }
        public decimal? vl_state_tax { get; set; }
        public decimal? vl_municipal_tax { get; set; }
        public string ds_purchase_order_number { get; set; }
        public int? nu_purchase_order_item { get; set; }
        public bool in_cfop_devolution { get; set; }
        public int? id_item_type { get; set; }
        public string ds_item_type { get; set; }
        public decimal? IPIDev { get; set; }
        public decimal? QtditemIpiDev { get; set; }
        public List<InvoiceItemTax> ls_invoice_item_tax { get; set; }
    }

    public class InvoicePayment
    {
        public int id_invoice_payment { get; set; }
        public int id_invoice { get; set; }
        public int id_payment_type { get; set; }
        public decimal vl_payment { get; set; }
    }

    public class InvoiceDuplicate
    {
        public int id_invoice_duplicate { get; set; }
        public string ds_invoice_duplicate { get; set; }
        public int id_invoice { get; set; }
        public DateTime? dt_expiration { get; set; }
        public decimal vl_duplicate { get; set; }
    }

    public class InvoiceItemTax
    {
        public int id_invoice_item_tax { get; set; }
        public int id_invoice_item { get; set; }
        public string ds_invoice_item_tax { get; set; }
        public string nu_cst { get; set; }
        public int? id_nf_tax_icms_st_mode { get; set; }
        public decimal? vl_bc { get; set; }
        public decimal? vl_aliq { get; set; }
        public decimal? vl_tax { get; set; }
        public int? id_tax_tribute { get; set; }
        public decimal? vl_cred_aliq { get; set; }
        public decimal? vl_cred_icms { get; set; }
        public string ds_activity_code { get; set; }
        public string ds_taxation_code { get; set; }
        public decimal? vl_aliquote_uf { get; set; }
        public decimal? vl_fcp_aliquote { get; set; }
        public decimal? vl_aliquote_interstate { get; set; }
        public decimal? vl_percentage_interstate { get; set; }
        public decimal? vl_calculation_basis_destination { get; set; }
        public decimal? vl_fcp { get; set; }
        public decimal? vl_reduction_percentual { get; set; }
        public decimal? vl_mode_aliquote { get; set; }
        public decimal? vl_icms_sender { get; set; }
        public decimal? vl_icms_receiver { get; set; }
    }
}
