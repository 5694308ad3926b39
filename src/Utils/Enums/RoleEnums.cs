namespace syreren.Utils.Enums.RoleEnums
{
    public enum VisibilityLevel { All, Organization, Team, Private }
}
