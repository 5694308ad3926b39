namespace syreren.DTO.Sales.PipelineDto.Response
{
    /// <summary>
    /// One team a pipeline is shared with, for a drop-down.
    /// </summary>
    public class PipelineTeamDropDown
    {
        public Guid TeamId { get; set; }
        public string TeamName { get; set; }
    }
}
