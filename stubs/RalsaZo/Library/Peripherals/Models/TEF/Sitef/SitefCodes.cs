namespace RalsaZo.Library.Peripherals.Models.TEF.Sitef
{
    /// <summary>Commands ContinuaFuncaoSiTefInterativo hands to the automation.</summary>
    public static class SitefCommand
    {
        public const int StoreField = 0;
        public const int ShowOperator = 1;
        public const int ShowCustomer = 2;
        public const int ShowBoth = 3;
        public const int MenuTitle = 4;
        public const int ClearOperator = 11;
        public const int ClearCustomer = 12;
        public const int ClearBoth = 13;
        public const int ClearTitle = 14;
        public const int YesNo = 20;
        public const int Menu = 21;
        public const int WaitKey = 22;
        public const int CheckAbort = 23;
        public const int ReadField = 30;
        public const int ReadAmount = 34;
    }

    /// <summary>Field types (TipoCampo) the dialogue uses.</summary>
    public static class SitefFieldType
    {
        public const long CustomerReceipt = 121;
        public const long MerchantReceipt = 122;
        public const long Nsu = 134;
        public const long AuthorizationCode = 135;
        public const long PendentCount = 210;
        public const long PendentFiscalDocument = 160;
        public const long PendentFiscalDate = 163;
        public const long PendentFiscalTime = 164;
        public const long PendentAmount = 1002;
        public const long Instalments = 505;
        public const long CardNumber = 512;
        public const long CancelNsu = 516;
    }

    /// <summary>Functions of IniciaFuncaoSiTefInterativo.</summary>
    public static class SitefFunction
    {
        public const int Payment = 0;
        public const int Debit = 2;
        public const int Credit = 3;
        public const int Management = 110;
        public const int PendentList = 130;
    }
}
