namespace syreren.DTO.Sales.PipelineDto.BoardsDto.Request
{
    /// <summary>
    /// Renames and recolours one board of a pipeline.
    /// </summary>
    public class UpdateBoardDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }
}
