using System;

namespace CyraRel.Models
{
    /// <summary>
    /// Objeto que será utilizado ao enviar um email de erro caso ocorra alguma exceção capturada nos serviços do client app.
    /// </summary>
    public class ErrorReportInfo
    {
        /// <summary>
        /// Mensagem informativa do objeto Exception capturado no serviço do client.
        /// </summary>
        public string SystemMessage { get; set; }

        /// <summary>
        /// Mensagem informativa do objeto Exception capturado no serviço do client.
        /// </summary>
        public string UserMessage { get; set; }

        /// <summary>
        /// Email de conta em que o usuário informou em caso de erro para entrar em contato.
        /// </summary>
        public string ContactEmail { get; set; }

        /// <summary>
        /// Domínio de conexão do client que gerou o erro.
        /// </summary>
        public string ContactDomain { get; set; }

        /// <summary>
        /// Log do erro em formato de string que será enviado por email em caso de erro.
        /// </summary>
        public string Log { get; set; }
    }
}
