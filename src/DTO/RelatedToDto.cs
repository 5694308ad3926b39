/*
 * Deal reference with its pipeline id; the closing date, amount and stage are carried as strings.
 */
using System;

namespace syreren.DTO
{
    public class RelatedToDto
    {
        public Guid PipelineId { get; set; }
        public Guid DealId { get; set; }
        public string DealName { get; set; }
        public string ClosingDate { get; set; }
        public string Amount { get; set; }
        public string Stage { get; set; }
    }
}
