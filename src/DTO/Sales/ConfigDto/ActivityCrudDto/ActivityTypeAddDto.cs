/*
 * Request body for adding an activity type, carrying only a required name.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ConfigDto.ActivityCrudDto;

public class ActivityTypeAddDto
{
    [Required]
    [DisplayName("name")]
    public string Name { get; set; }

}
