/*
 * Organization read model. It holds identity and creator, contact details, raw and preformatted
 * timestamps, a contact list, team and user ids, custom fields and pipeline entries. OrgContact is
 * the slim contact entry with a nullable name, email and phone.
 */
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.Utils.Enums;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System;
using System.Collections.Generic;

namespace syreren.DTO
{
    public class GetOrganizationDto
    {
        public Guid? Id { get; set; }
        public Guid? UserId { get; set; }
        /// <summary>
        /// Non-nullable, unlike Id and UserId, so it always holds a value, which is Guid.Empty when
        /// unset.
        /// </summary>
        public Guid CreatedById { get; set; }
        public string CreatedByName { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Website { get; set; }

        public string PhoneNo { get; set; }
        public string CountryCode { get; set; }

        public string Address { get; set; }

        public string Description { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt { get; set; }

        public string FormattedCreatedAt { get; set; }

        public string FormattedUpdatedAt { get; set; }
        /// <summary>
        /// Uses the OrgContact type below rather than the contact DTOs.
        /// </summary>
        public List<OrgContact> Contacts { get; set; }
        public IList<Guid>? teamIds { get; set; }

        public IList<Guid>? userIds { get; set; }
        public List<CustomFieldOrganizationDto> CustomFields { get; set; }

        public List<PipeLineDto> pipelines { get; set; }
    }
    public class OrgContact
    {
        public string? Name { get; set; }
        public string? Email { get; set; }
        public string? PhoneNo { get; set; }
    }
}
