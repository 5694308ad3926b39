namespace syreren.DTO.Sales.PipelineDto.DealLogDto
{
    public class ViewDealLogDto
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string? Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
    }
}
