namespace syreren.DTO.Sales.PipelineDto.DealDto
{
    /// <summary>
    /// One contact in the picker of contacts to link to a deal.
    /// </summary>
    public class ContactListDropdownResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string? Email { get; set; }
        public string? PhoneNumber { get; set; }
        public string CountryCode { get; set; }
    }
}
