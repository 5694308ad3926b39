/*
 * Data shapes for sale custom fields: create and update requests, list and detail responses, and a
 * reindexing request. Requests take the field type, subtype and target as enums, while the read
 * models CustomFieldDto and GetSaleCustomFieldResponseDto carry FieldType as a string.
 * GetSaleCustomFieldResponseDtoMain wraps the field list with used and total counts.
 * UpdateCustomFieldIndexingDto reorders fields by id and index.
 */
using System.ComponentModel.DataAnnotations;
using syreren.Utils.Enums;
using syreren.Utils.Enums.CustomFields;

namespace syreren.DTO.Sales.ConfigDto.SaleCustomFieldDto
{
    /// <summary>
    /// Full read model of one field. SubType, PhoneCharacterLength, FieldMultiValue and
    /// DefaultValue are nullable, so readers must handle them being absent.
    /// </summary>
    public class CustomFieldDto
    {
        public Guid Id { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public string? SubType { get; set; }
        public bool IsEncrypted { get; set; }
        public int? PhoneCharacterLength { get; set; }
        public string[]? FieldMultiValue { get; set; }
        public string? DefaultValue { get; set; }
        public bool IsRequired { get; set; }
        public int Index { get; set; }
        public bool IsUsed { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty object.
    /// </summary>
    public class DeleteSaleCustomFieldResponse
    {

    }

    public class GetSaleCustomFieldResponseDto
    {
        public Guid Id { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public bool IsRequired { get; set; }
        public bool IsCustomFieldUsed { get; set; }
        public int Index { get; set; }
    }
    public class CustomFieldIdsRequest
    {
        public List<Guid> Ids { get; set; }
    }

    /// <summary>
    /// The counts sit beside the list. customFieldIds is a list of CustomFieldIdsRequest, and each
    /// of those holds its own Ids list.
    /// </summary>
    public class GetSaleCustomFieldResponseDtoMain
    {
        public int UsedCustomFields { get; set; }
        public int TotalCustomFields { get; set; }
        public List<GetSaleCustomFieldResponseDto> salesCustomFieldsList { get; set; }
        public List<CustomFieldIdsRequest> customFieldIds { get; set; }
    }

    /// <summary>
    /// Create request. UpdateSaleCustomFieldRequest below has the identical member set, so the two
    /// must be edited together to stay aligned.
    /// </summary>
    public class SaleCustomFieldStoreDto
    {
        [Required]
        public string fieldName { get; set; }
        [Required]
        public CustomFieldType fieldType { get; set; }
        public SubType? subType { get; set; }
        public int? phoneCharacterLength { get; set; }
        public string? defaultValue { get; set; }
        public bool isEncrypted { get; set; }
        [Required]
        public CustomFieldFor fieldFor { get; set; }
        public string[]? fieldMultiValue { get; set; }
        [Required]
        public bool isRequired { get; set; }
    }

	/// <summary>
	/// Used and unused fields arrive in separate lists with the same id-and-index shape. Both lists
	/// are nullable, so either may be omitted.
	/// </summary>
	public class UpdateCustomFieldIndexingDto
	{
		public CustomFieldFor FieldFor { get; set; }
		public List<UsedCustomField>? UsedCustomFields { get; set; }
		public List<UnUsedCustomField>? UnUsedCustomFields { get; set; }
	}

	public class UsedCustomField
	{
		public Guid Id { get; set; }
		public int Index { get; set; }
	}

	public class UnUsedCustomField
	{
		public Guid Id { get; set; }
		public int Index { get; set; }
	}

	public class UpdateSaleCustomFieldRequest
	{
		[Required]
		public string fieldName { get; set; }
		[Required]
		public CustomFieldType fieldType { get; set; }
		public SubType? subType { get; set; }
		public int? phoneCharacterLength { get; set; }
		public string? defaultValue { get; set; }
		public bool isEncrypted { get; set; }
		[Required]
		public CustomFieldFor fieldFor { get; set; }
		public string[]? fieldMultiValue { get; set; }
		[Required]
		public bool isRequired { get; set; }
	}
}
