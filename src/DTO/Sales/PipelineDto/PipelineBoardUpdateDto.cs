/*
 * Carries a board id and a name, both marked [Required], for an update.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto
{
    public class PipelineBoardUpdateDto
    {
        [Required]
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }
    }
}
