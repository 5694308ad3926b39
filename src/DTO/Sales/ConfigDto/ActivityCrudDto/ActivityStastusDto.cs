/*
 * Request body for creating or editing an activity status. It has a required name and color, plus
 * an ActivityStatusType that has no Required attribute.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using syreren.Utils.Enums;

namespace syreren.DTO.Sales.ConfigDto.ActivityCrudDto;

public class ActivityStastusDto
{
    [Required]
    [DisplayName("name")]
    public string Name { get; set; }
    
    [Required]
    [DisplayName("color")]
    public string Color { get; set; }
    
    public ActivityStatusType StatusType { get; set; }
        
}
