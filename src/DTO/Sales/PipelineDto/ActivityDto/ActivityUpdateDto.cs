/*
 * Positional record carrying the fields of an activity update request, with validation attributes
 * on the times, name, deal, status and type identifiers checked during model validation.
 */
using syreren.Filters;
using System.ComponentModel.DataAnnotations;
using syreren.Utils.Enums;

namespace syreren.DTO.Sales.PipelineDto.ActivityDto
{
    /// <summary>
    /// Both time attributes receive the string "setTimeAndDuration", the name of the final
    /// parameter, which defaults to false; it stays last because C# requires optional parameters
    /// after all required ones.
    /// </summary>
    public record ActivityUpdateDto(
        DateTime date,
        [ConditionalTimeValidation("setTimeAndDuration")]
        string? startTime,
        [ConditionalTimeValidation("setTimeAndDuration")]
        string? endTime,
        [Required]
        string? name,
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
        string? DealId,
        ActivityPriority priority,
        string? expectedOutcome,
        string? actualOutcome,
        [ActivityStatusExist]
        string? activityStatusId,
        [Required][ValidGuid][ActivityTypeExist]
        string? activityTypeId,
        List<CreateActivityTaskDto>? Tasks,
        bool setTimeAndDuration = false);
}
