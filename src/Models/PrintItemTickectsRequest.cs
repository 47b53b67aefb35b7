namespace CyraRel.Models
{
    /// <summary>ItemList is the JSON of a list of OperationItem; one ticket is printed per unit.</summary>
    public class PrintItemTickectsRequest : BaseRequest
    {
        public string ItemList { get; set; }
        public string CompanyName { get; set; }
        public string Columns { get; set; }
    }
}
