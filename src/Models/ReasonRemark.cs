namespace syreren.Models
{
    public class ReasonRemark : BaseModel
    {
        public string Remarks { get; set; }
    }
}
