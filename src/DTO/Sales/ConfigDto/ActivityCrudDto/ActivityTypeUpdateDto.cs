/*
 * Request body for updating an activity type. It has only a required name and no id field.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ConfigDto.ActivityCrudDto;

public class ActivityTypeUpdateDto
{
    [Required]
    [DisplayName("name")]
    public string Name { get; set; }
}
