/*
 * Pins or unpins a pipeline; an omitted IsPin binds as false.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto
{
    public class pinDto
    {
        [Required(ErrorMessage = "This  field is required.")]
        public Guid PipelineId { get; set; }

        public bool IsPin { get; set; }

    }
}
