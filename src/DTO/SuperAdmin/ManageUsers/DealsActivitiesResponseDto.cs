namespace syreren.DTO.SuperAdmin.ManageUsers
{
    public class DealsActivitiesResponseDto
    {
        public int TotalDeals { get; set; }
        public int OpenDeals { get; set; }
        public int WonDeals { get; set; }
        public int LostDeals { get; set; }
        public int TotalActivities { get; set; }
        public int DealsWithoutActivities { get; set; }
        public int OverdueActivities { get; set; }
        public int CompletedActivities { get; set; }
    }
}
