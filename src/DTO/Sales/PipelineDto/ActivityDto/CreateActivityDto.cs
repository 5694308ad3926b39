/*
 * Request and response shapes for activities. CreateActivityDto is a positional record, and its
 * constructor parameters carry the validation attributes, including existence checks for the deal,
 * status and type ids. Its Tasks list holds items with a name and a checked flag. The other
 * classes are a global search hit, a note update body, and a deal activity row that carries both
 * raw and preformatted timestamps.
 */
using syreren.Filters;
using syreren.Utils.Enums;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto.ActivityDto
{
    /// <summary>
    /// Ids arrive as strings, and only activityTypeId is both required and checked by ValidGuid.
    /// startTime and endTime pass the name of the setTimeAndDuration parameter to their validator,
    /// and that flag defaults to false when omitted.
    /// </summary>
    public record CreateActivityDto(

        DateTime date,
       
        [ConditionalTimeValidation("setTimeAndDuration")] string? startTime,
        [ConditionalTimeValidation("setTimeAndDuration")] string? endTime,

        [Required] string name,
     
        string? description,
      
        List<string>? UserIds,
    
        List<string>? TeamIds,
      
        bool? IsRepeat,
        ActivityRepeat? RepeatType,
        DateTime? RepeatUntil,
 
        bool? IsReminder,
        int? reminderType,
        string? ReminderTime,
      
        [DealExists]
        string? dealId,
        string? contactId,
        string? organizationId,
        ActivityPriority priority,
        string? expectedOutcome,
        string? actualOutcome,
        [ActivityStatusExist]
        string? activityStatusId,
        [Required, ValidGuid,ActivityTypeExist]
        string activityTypeId,
        List<CreateActivityTaskDto>? Tasks,
        bool setTimeAndDuration=false );

    public class CreateActivityTaskDto
    {
        public string? Name { get; set; }
        public bool IsChecked { get; set; }
        public string? ActivityId { get; set; }
    }

    public class GlobalSearchActivityDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Note is nullable in its type but still marked Required.
    /// </summary>
    public class UpdateActivityNoteDto
    {
        [Required]
        public  string? Note { get; set; }
    }

    /// <summary>
    /// ClosingDate is a preformatted string. FormattedCreatedAt and FormattedUpdatedAt sit beside
    /// the raw DateTime values.
    /// </summary>
    public class ViewActivitiesInDealDto
    {
        public string UserName { get; set; }
        public string Type { get; set; }
        public string? AssignedTo { get; set; }
        public string Name { get; set; }
        public string ClosingDate { get; set; }
        public string Status { get; set; }
        public string? StatusColor { get; set; }
        public  DateTime CreatedAt {  get; set; }
        public DateTime UpdatedAt {  get; set; }
        public string? FormattedCreatedAt { get; set; }
        public string?  FormattedUpdatedAt { get; set; }
        
    }
}
