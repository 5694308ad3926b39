/*
 * Request carrying a single pipeline id, marked [Required], and nothing else.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace syreren.DTO.Sales
{
    public class DealImportDealListRequest
    {
        [Required]
        public Guid PipelineId { get; set; }
      
    }
}
