namespace syreren.DTO.Sales.PipelineDto.BoardsDto.Request
{
    /// <summary>
    /// The board to copy and the ids of its deals to copy along with it.
    /// </summary>
    public class CloneBoardDto
    {
        public Guid boardId { get; set; }
        public List<Guid>? dealIds { get; set; }
    }
}
