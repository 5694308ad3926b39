/*
 * Team id wrappers. TeamList also applies the custom [TeamExists] attribute, while UpdateTeamList
 * has only [Required].
 */
using syreren.Filters;
using System;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto
{
    public class TeamList
    {
        
        [Required]
        [TeamExists]
        public Guid TeamId{ get; set; }
    }

    public class UpdateTeamList
    {
        [Required]
        public Guid TeamId { get; set; }
    }
}
