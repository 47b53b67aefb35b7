using System;

namespace CyraRel.OmegaNFHelper
{
    /// <summary>
    /// Enum que representa a forma de pagamento da NFC-e
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// Nenhuma forma de pagamento
        /// </summary>
        None = 0,
        /// <summary>
        /// Dinheiro
        /// </summary>
        Money = 1,
        /// <summary>
        /// Cheque
        /// </summary>
        Check = 2,
        /// <summary>
        /// Cartão de Crédito
        /// </summary>
        CreditCard = 3,
        /// <summary>
        /// Cartão de Débito
        /// </summary>
        DebitCard = 4,
        /// <summary>
        /// Crédito de Loja
        /// </summary>
        StoreCredit = 5,
        /// <summary>
        /// Vale Alimentação
        /// </summary>
        ValeAlimentacao = 10,
        /// <summary>
        /// Vale Refeição
        /// </summary>
        ValeRefeicao = 11,
        /// <summary>
        /// Vale Presente
        /// </summary>
        ValePresente = 12,
        /// <summary>
        /// Vale Presente (Deprecated)
        /// </summary>
        Vale = 12,
        /// <summary>
        /// Vale combustível
        /// </summary>
        ValeCombustivel = 13,
        /// <summary>
        /// Boleto bancário
        /// </summary>
        BankBillet = 15,
        /// <summary>
        /// Outros
        /// </summary>
        Other = 99
    }
}
