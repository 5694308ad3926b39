/*
 * Carries one row of the deal table. Most display fields are preformatted strings: contacts,
 * teams, users and tags joined with commas, the amount with a currency prefix, and dates as local
 * text. ContactsList, TeamsList and UsersList keep id and name pairs, and DealReason holds the
 * latest reason or null.
 */
using syreren.Models;

namespace syreren.DTO.Sales.PipelineDto.DealDto.Response;

public class GetDealTableResponseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Contacts { get; set; }
    public string Organization { get; set; }
    public string ClosingDate { get; set; }
    public string DateString { get; set; }
    public string Teams { get; set; }
    public string Users { get; set; }
    public string Tags { get; set; }
    /// <summary>
    /// Holds the first character of the currency, a space, then the number. Amount sorting splits
    /// this text on that space.
    /// </summary>
    public string Amount { get; set; }
    public string Description { get; set; }
    public Guid BoardId { get; set; }
    public BoardDealViewResponseDto Board { get; set; }
    public List<DealContactResponseDto> ContactsList { get; set; }
    public List<GetDealTeamResponseDto> TeamsList { get; set; }
    public List<GetDealUserResponseDto> UsersList { get; set; }
    
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string FormattedCreatedAt { get; set; }
   
    public string FormattedUpdatedAt { get; set; }
    public int Index { get; set; }
    
    public GetDealReasonDto? DealReason  { get; set; }
}
