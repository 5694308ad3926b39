/*
 * Attachment sort choice; members implicitly take 0 (Min) and 1 (Max).
 */
namespace syreren.DTO.Global.ListDto.ContactDtos
{
    public enum AttachmentSortBy
    {
        Min,
        Max
    }
}
