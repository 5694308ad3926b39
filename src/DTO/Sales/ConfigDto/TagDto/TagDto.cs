/*
 * Request bodies for creating a tag by name and for updating a tag by id and name.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ConfigDto.TagDto;

public class TagDto
{
    [Required]
    public string Name { get; set; }
}
public class UpdateTagDto
{
    [Required]
    public Guid Id { get; set; }
    [Required]
    public string Name { get; set; }
}
