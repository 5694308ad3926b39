namespace syreren.DTO.Sales.PipelineDto.BoardsDto.Request
{
    /// <summary>
    /// The new index of each listed board of one pipeline.
    /// </summary>
    public class UpdatePipelineBoardPositionRequestDto
    {
        public List<BoardPositionDto> Boards { get; set; }
    }

    public class BoardPositionDto
    {
        public Guid BoardId { get; set; }
        public int BoardIndex { get; set; }
    }
}
