namespace RalsaZo.Library.SAT
{
    /// <summary>
    /// The functions every SAT vendor library exports (the SAT specification's "DLL" interface). Each answers
    /// a '|' separated string.
    /// </summary>
    public interface ISatLibrary
    {
        string EnviarDadosVenda(int sessionNumber, string activationCode, string saleData);
        string CancelarUltimaVenda(int sessionNumber, string activationCode, string key, string cancelData);
        string ConsultarStatusOperacional(int sessionNumber, string activationCode);
    }
}
