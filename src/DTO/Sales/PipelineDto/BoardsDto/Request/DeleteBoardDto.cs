namespace syreren.DTO.Sales.PipelineDto.BoardsDto.Request
{
    /// <summary>
    /// The board to delete, the board its deals move to (null when it holds none) and an optional
    /// reason recorded on each moved deal.
    /// </summary>
    public class DeleteBoardDto
    {
        public Guid deleteBoardId { get; set; }
        public string? moveToBoardId { get; set; }
        public Guid? ReasonId { get; set; }
    }
}
