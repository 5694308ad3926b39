/*
 * Attaches a free-text remark to the reason identified by ReasonId.
 */
using System;

namespace syreren.DTO.Sales.ConfigDto.ReasonDto
{
    public class AddRemarkDto
    {
        public Guid ReasonId { get; set; }
        public string Remark {  get; set; } 
    }
}
