namespace syreren.Utils.Enums.ContactEnums
{
    public enum ContactsFilterBy { AllContacts, NewThisWeek, NewLastWeek, RecentlyCreatedContacts, RecentlyModifiedContacts }
}
