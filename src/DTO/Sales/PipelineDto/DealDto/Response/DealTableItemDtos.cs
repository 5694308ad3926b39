namespace syreren.DTO.Sales.PipelineDto.DealDto.Response
{
    public class BoardDealViewResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public class DealContactResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class GetDealTeamResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class GetDealUserResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Latest activity of a deal card.
    /// </summary>
    public class LatestActivityDto
    {
        public string? Name { get; set; }
        public DateTime? StartDate { get; set; }
        public TimeOnly? StartTime { get; set; }
        public string Status { get; set; }
        public string TimeRemaining { get; set; }
    }
}
