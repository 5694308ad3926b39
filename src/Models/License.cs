namespace syreren.Models
{
    public class License : BaseModel
    {
        public double Amount { get; set; }
        public Guid? AppModuleId { get; set; }
        public double TotalUser { get; set; }
        public AppModule? AppModule { get; set; }
        public ICollection<AssignLicense>? AssignLicenses { get; set; }
    }
}
