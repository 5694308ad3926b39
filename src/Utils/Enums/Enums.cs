namespace syreren.Utils.Enums
{
    public enum ActivityFilter { Standard, Priority, Today, Tomorrow, Yesterday, CurrentWeek, PastWeek, PastTwoWeeks, PastOneMonth, Overdue }
    public enum ActivityPriority { Low, Medium, High }
    public enum ActivityRepeat { Everyday, EveryWeek, EveryMonth, EveryYear }
    public enum ActivityStatusType { Active, InComplete, Closed }
    public enum BoardType { Other, Draggable, CompleteBoard, FailedBoard }
    public enum DealFilterBy { All, Overall, Today, Week, Month, Mine, MyDeals, ClosingThisMonth, ClosingNextMonth, MyDealsClosingNextMonth }
    public enum DocTypeEnum { Csv, Xls, Xlsx }
    public enum EmailAccessType { Personal, Shared }
    public enum OrganizationFilterBy { AllOrganizations, NewThisWeek, NewLastWeek, RecentlyCreatedOrganizations, RecentlyModifiedOrganizations }
    public enum GlobalSearchFilter { }
    public enum LogoutTimeoutTypeEnum { }
    public enum TimeoutTypeEnum { }
    public enum OtpTargetType { Email, Phone }
    public enum OtpType { Login, Verification }
    public enum ProductStatus { Active, Inactive }
    public enum ReasonType { Won, Lost }
}
