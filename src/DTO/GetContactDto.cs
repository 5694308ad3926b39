/*
 * Contact read models. GetContactDto carries a contact's own fields and its organization's
 * details, both flattened and as a nested object, along with team and user ids, custom fields,
 * pipeline entries, and raw and preformatted timestamps. GetContactListDto and ContactSetDto carry
 * deal, contact and organization identifiers; ContactSetDto takes all three as nullable strings
 * rather than Guids.
 */
using syreren.DTO.Global.ListDto;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using System;
using System.Collections.Generic;

namespace syreren.DTO
{
    public class GetContactDto
    {
        public Guid Id { get; set; }
        public string? firstName { get; set; }
        public string? lastName { get; set; }
        public string? contactName { get; set; }
        public string? email { get; set; }
        public string? phoneNo { get; set; }
        public string? countryCode { get; set; }

        public bool isActive { get; set; }
        public string? orgName { get; set; }
        public string? orgPhoneNumber { get; set; }
        public string? orgCountryCode { get; set; }
        public string? Title { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Text form kept beside the raw CreatedAt value; nothing in this type keeps the two in
        /// step, and the same holds for FormattedUpdatedAt.
        /// </summary>
        public string FormattedCreatedAt { get; set; }

        public string FormattedUpdatedAt { get; set; }

        public string? address { get; set; }
        public string? orgWebsite { get; set; }
        public string? orgDescription { get; set; }
        public IList<Guid>? teamIds { get; set; }

        public IList<Guid>? userIds { get; set; }
        public OrganizationMiniDto Organization { get; set; }
        public List<CustomFieldOrganizationDto> CustomFields { get; set; }

        public List<PipeLineDto> pipelines { get; set; }
    }
    public class GetContactListDto
    {
        public Guid DealId { get; set; }
        /// <summary>
        /// A nullable string, unlike the Guid DealId, so any text or null can arrive here.
        /// </summary>
        public string? OrganizationId { get; set; }
    }
    public class ContactSetDto
    {
        public string? DealId { get; set; }
        public string? ContactId { get; set; }
        public string? OrganizationId { get; set; }
    }

}
