using System.Globalization;
using RalsaZo.Library.Peripherals.Models.TEF.Sitef;

namespace RalsaZo.Library.TEF.Extensions.Sitef
{
    public static class SitefExtensions
    {
        /// <summary>SiTef amounts are text with a comma and two decimals ("10,50").</summary>
        public static string ToSitefAmount(this decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        /// <summary>True for the commands that wait for the operator's answer.</summary>
        public static bool IsInputCommand(this int command)
        {
            return command == SitefCommand.YesNo || command == SitefCommand.Menu || command == SitefCommand.WaitKey
                || command == SitefCommand.ReadField || command == SitefCommand.ReadAmount;
        }

        public static string ConfigurationErrorMessage(this int code)
        {
            switch (code)
            {
                case 0: return "OK";
                case 1: return "Endereço IP inválido ou não resolvido.";
                case 2: return "Código da loja inválido.";
                case 3: return "Código de terminal inválido.";
                case 6: return "Erro na inicialização do TCP/IP.";
                case 7: return "Falta de memória.";
                case 8: return "Não encontrou a CliSiTef ou ela está com problemas.";
                case 11: return "Dados inválidos passados pela automação.";
                default: return "Erro " + code + " ao configurar o SiTef.";
            }
        }

        public static string TransactionErrorMessage(this int code)
        {
            switch (code)
            {
                case -1: return "Módulo não inicializado. Configure o TEF.";
                case -2: return "Operação cancelada pelo operador.";
                case -3: return "Função inválida.";
                case -4: return "Falta de memória.";
                case -5: return "Sem comunicação com o SiTef.";
                case -6: return "Operação cancelada pelo usuário.";
                default: return code > 0 ? "Transação negada (" + code + ")." : "Erro " + code + " no SiTef.";
            }
        }
    }
}
