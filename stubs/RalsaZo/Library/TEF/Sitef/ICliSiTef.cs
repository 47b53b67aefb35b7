namespace RalsaZo.Library.TEF.Sitef
{
    /// <summary>
    /// The CliSiTef client library functions (interactive mode) the SiTef provider calls.
    /// </summary>
    public interface ICliSiTef
    {
        int ConfiguraIntSiTefInterativo(string ip, string store, string terminal, short reserved, string additionalParams);
        int IniciaFuncaoSiTefInterativo(int function, string amount, string fiscalDocument, string fiscalDate, string fiscalTime, string operatorName, string additionalParams);
        int ContinuaFuncaoSiTefInterativo(ref int command, ref long fieldType, ref short minLength, ref short maxLength, byte[] buffer, int bufferSize, int continueFlag);
        void FinalizaFuncaoSiTefInterativo(short confirm, string fiscalDocument, string fiscalDate, string fiscalTime, string additionalParams);
        int ObtemQuantidadeTransacoesPendentes(string fiscalDate, string fiscalDocument);
    }
}
