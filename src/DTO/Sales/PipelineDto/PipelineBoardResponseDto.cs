namespace syreren.DTO.Sales.PipelineDto
{
    /// <summary>
    /// One board of the grid view, with the number of deals the caller sees on it.
    /// </summary>
    public class PipelineBoardResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Index { get; set; }
        public Guid PipelineId { get; set; }
        public int? DealCount { get; set; }
    }
}
