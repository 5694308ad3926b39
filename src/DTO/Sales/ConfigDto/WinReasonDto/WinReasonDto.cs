/*
 * Request bodies for reasons. Adding takes a title and a ReasonType, while updating takes an id, a
 * title and optional remarks but no type.
 */
using System.ComponentModel.DataAnnotations;
using syreren.Utils.Enums;

namespace syreren.DTO.Sales.ConfigDto.WinReasonDto;
public class AddReasonDto
{
	[Required]
	public string Title { get; set; }
	public ReasonType ReasonType { get; set; }
}

public class UpdateReasonDto
{
	[Required]
	public Guid Id { get; set; }
	[Required]
	public string Title { get; set; }
	public string? Remarks { get; set; }
}
