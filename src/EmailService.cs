/// <summary>
/// Represents the email service implementation.
/// </summary>
public partial class EmailService
{
}
