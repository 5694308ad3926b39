/*
 * Deal summary: a name, an optional amount, the closing date as text and the creation time.
 */
using syreren.DTO.Global.ListDto.ContactDtos;
using System;

namespace syreren.DTO
{
    public class GetDealDto
    {
        public string Name { get; set; }
        public double? Amount { get; set; }
        public string ClosingDate { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
