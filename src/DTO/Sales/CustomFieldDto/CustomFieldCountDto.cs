/*
 * Pair of counts for custom fields: how many are defined in total and how many are used.
 */
namespace syreren.DTO.Sales.CustomFieldDto;

public class CustomFieldCountDto
{
    public int TotalCustomFields { get; set; }
    public int UsedCustomFields { get; set; }
}
