using syreren.Utils.Enums.Dashboard;

namespace syreren.DTO.Dashboard
{
    /// <summary>
    /// A preset period (FilterBy) or a custom StartDate/EndDate range; the user/team ids narrow a chart.
    /// </summary>
    public class DashboardFilteringDto
    {
        public DashboardFilterBy? FilterBy { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string? RevenueUserTeamId { get; set; }
        public string? DealsUserTeamId { get; set; }
    }

    public class RevenueResponseDto
    {
        public string Date { get; set; }
        public double TotalAmount { get; set; }
    }

    /// <summary>
    /// Deals of one day: all assigned, still open, won and lost.
    /// </summary>
    public class DealsCountResponseDto
    {
        public string Date { get; set; }
        public int Assigned { get; set; }
        public int Open { get; set; }
        public int Won { get; set; }
        public int Loss { get; set; }
    }
}
