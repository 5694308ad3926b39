namespace syreren.DTO.Sales.PipelineDto.BoardsDto.Response
{
    /// <summary>
    /// Reply of a board reorder; it carries no data.
    /// </summary>
    public class UpdatePipelineBoardPositionResponse
    {
    }
}
