/*
 * Reads and links sales deals and contacts, scoping every query to the parent account id that
 * ExtractParentId resolves from the current user's token, so users under the same parent see the
 * same records. GetContactDropdownData lists that parent's contacts not yet attached to a given
 * deal, optionally narrowed to one organization. AddContactWithDealAsync checks, in order, that
 * the deal and contact belong to the parent and are not already linked, and only then inserts a
 * ContactDeal row. GetAll loads one pipeline's deals with their board, teams, contacts,
 * organizations and type and maps them to response DTOs. Each method turns a caught exception into
 * a 500 response carrying the inner exception's message, or the exception's own message when there
 * is no inner one.
 */
using syreren.Configurations;
using Microsoft.EntityFrameworkCore;
using syreren.DTO;
using syreren.DTO.Sales.PipelineDto.DealDto;
using Microsoft.Extensions.Logging;
using GetDealResponseDto = syreren.DTO.Sales.PipelineDto.DealDto.Response.GetDealResponseDto;
using DealTypeViewResponseDto = syreren.DTO.Sales.PipelineDto.DealDto.Response.DealTypeViewResponseDto;
using BoardDealViewResponseDto = syreren.DTO.Sales.PipelineDto.DealDto.Response.BoardDealViewResponseDto;
using GetDealTeamResponseDto = syreren.DTO.Sales.PipelineDto.DealDto.Response.GetDealTeamResponseDto;
using GetDealContactResponseDto = syreren.DTO.Sales.PipelineDto.DealDto.Response.GetDealContactResponseDto;
using GetDealContactOrganizationResponseDto =
    syreren.DTO.Sales.PipelineDto.DealDto.Response.GetDealContactOrganizationResponseDto;
using DealDto = syreren.DTO.Sales.PipelineDto.DealDto;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class DealRepo : IDealRepo
    {
        /// <summary>
        /// The single stored reference for each injected dependency; every alias property below
        /// returns one of these fields, so all names share the same instance.
        /// </summary>
        private readonly DatabaseContext _db;
        private readonly IJwtToken _jwtToken;
        private readonly IDealLogRepo _dealLogRepository;
        private readonly ITimezoneHelper _timezone;
        private readonly IDealReasonRepo _dealReasonRepository;
        private readonly ILogger<DealRepo> _logger;
        // The other pieces name these dependencies differently.
        private DatabaseContext _lorrafenContext => _db;
        private DatabaseContext _context => _db;
        private DatabaseContext _dbContext => _db;
        private DatabaseContext dB => _db;
        private IJwtToken _lorrafenHelper => _jwtToken;
        private IJwtToken _jwt => _jwtToken;
        private IJwtToken _jwtAuth => _jwtToken;
        private ITimezoneHelper _lorrafenTimezoneHelper => _timezone;
        private IDealLogRepo _lorrafenLogService => _dealLogRepository;
        private IDealLogRepo _dealLogRepo => _dealLogRepository;
        private IDealLogRepo _logService => _dealLogRepository;
        private IDealReasonRepo _lorrafenDealReasonRepo => _dealReasonRepository;
        private IDealReasonRepo _dealReasonRepo => _dealReasonRepository;

        /// <summary>
        /// Parameter names such as _context, _jwt, _dealLogRepo and _dealReasonRepo match alias
        /// properties of this class, so inside this constructor those names mean the parameters,
        /// not the properties.
        /// </summary>
        public DealRepo(ILogger<DealRepo> logger, DatabaseContext _context, IJwtToken _jwt, IDealLogRepo _dealLogRepo,
            ITimezoneHelper _timezoneHelper, IDealReasonRepo _dealReasonRepo)
        {
            _db = _context;
            _jwtToken = _jwt;
            _dealLogRepository = _dealLogRepo;
            _timezone = _timezoneHelper;
            _dealReasonRepository = _dealReasonRepo;
            _logger = logger;
        }

        /// <summary>
        /// Returns the parent's contacts that have no ContactDeal row for dto.DealId, as Id, "First
        /// Last" name, email, phone and country code. A null or empty OrganizationId returns
        /// contacts from all organizations; any other value must parse as a Guid, and a malformed
        /// one throws and ends in the 500 branch.
        /// </summary>
        public async Task<ResponseType> GetContactDropdownData(GetContactListDto dto)
        {
            var response = new ResponseType();

            try
            {
                // The user id from the token is mapped to its parent id, and only rows whose
                // UserId equals that parent id are returned.
                var currentUserId = _jwtToken.ExtractUserId();
                var parent = new ExtractParentId(_db);
                var parentId = await parent.GetParentIdAsync(currentUserId);
                // AsNoTracking is used because the rows are only projected for reading, never
                // updated.
                var query = _db.Contacts.AsNoTracking().Include(c => c.ContactDeals);
                if (string.IsNullOrEmpty(dto.OrganizationId))
                {
                    // The negated Any keeps only contacts that are not yet linked to this deal, so
                    // the dropdown never offers a contact that AddContactWithDealAsync would
                    // reject with 409.
                    var unsortedQueryResponse = await query.Where(query => query.UserId == parentId
                                                                               && !query.ContactDeals.Any(cd =>
                                                                                   cd.DealId == dto.DealId)).Select(
                        query => new ContactListDropdownResponse
                        {
                            Id = query.Id,
                            Name = query.FirstName + " " + query.LastName,
                            Email = query.Email,
                            PhoneNumber = query.Phone,
                            CountryCode = query.CountryCode,
                        }).ToListAsync();
                    // No OrderBy is applied, so contacts come back in whatever order the database
                    // returns them.
                    var queryResponse = unsortedQueryResponse;

                    response.StatusCode = 200;
                    response.Message = "Contacts fetched successfully!";
                    response.Data = queryResponse;
                    return response;
                }

                // Same filter and projection as the branch above, plus an exact match on the
                // parsed organization id.
                var withOrgQueryResponse = await query.Where(query => query.UserId == parentId
                                                                      && query.OrganizationId ==
                                                                      Guid.Parse(dto.OrganizationId)
                                                                      && !query.ContactDeals.Any(cd =>
                                                                          cd.DealId == dto.DealId)
                ).Select(query => new ContactListDropdownResponse
                {
                    Id = query.Id,
                    Name = query.FirstName + " " + query.LastName,
                    Email = query.Email,
                    PhoneNumber = query.Phone,
                    CountryCode = query.CountryCode,
                }).ToListAsync();
                var queryResponseWithOrg = withOrgQueryResponse;
                response.StatusCode = 200;
                response.Message = "Contacts fetched successfully!";
                response.Data = queryResponseWithOrg;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                // When an exception wraps another, for example a database error inside an update
                // exception, the inner message is sent back instead of the outer one.
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        /// <summary>
        /// Links an existing contact to an existing deal. Deal ownership is checked first, then
        /// contact ownership, then an existing link, and each failure returns early: 404, 404, then
        /// 409. Both ids are strings parsed with Guid.Parse, so a malformed id throws and comes
        /// back as 500.
        /// </summary>
        public async Task<ResponseType> AddContactWithDealAsync(ContactSetDto dto)
        {
            var response = new ResponseType();

            try
            {
                var currentUserId = _jwtToken.ExtractUserId();
                var parent = new ExtractParentId(_db);
                var parentId = await parent.GetParentIdAsync(currentUserId);

                // The deal must match both the id and the parent id, so a deal that belongs to
                // another account gets the same 404 as one that does not exist.
                var dealValidation = await _db.Deals
                    .Where(query => query.Id == Guid.Parse(dto.DealId) && query.UserId == parentId)
                    .FirstOrDefaultAsync();

                if (dealValidation == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No such deal found against the provided id!";
                    return response;
                }

                // The contact gets the same ownership check, so a deal cannot be linked to another
                // account's contact.
                var contactExists = await _db.Contacts
                    .AnyAsync(c => c.Id == Guid.Parse(dto.ContactId) && c.UserId == parentId);

                if (!contactExists)
                {
                    response.StatusCode = 404;
                    response.Message = "No such contact found against the provided id!";
                    return response;
                }

                // A second link between the same deal and contact is refused here with 409 and is
                // never inserted.
                var isLinked = await _db.ContactDeals
                    .AnyAsync(cd => cd.DealId == Guid.Parse(dto.DealId) && cd.ContactId == Guid.Parse(dto.ContactId));

                if (isLinked)
                {
                    response.StatusCode = 409; // Conflict
                    response.Message = "This contact is already linked with the specified deal.";
                    return response;
                }

                // Only the two foreign keys are set; the row exists solely to join the deal and
                // the contact.
                var newRecord = new Models.ContactDeal()
                {
                    DealId = Guid.Parse(dto.DealId),
                    ContactId = Guid.Parse(dto.ContactId)
                };


                _db.ContactDeals.Add(newRecord);
                // The insert is written only here; a database error during save reaches the catch
                // block and returns 500.
                await _db.SaveChangesAsync();

                response.StatusCode = 200;
                response.Message = "Contact has been linked with the deal successfully!";
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        /// <summary>
        /// Loads every deal of the parent account whose board belongs to pipelineId and maps each
        /// one to a GetDealResponseDto. An empty result gives 404 with Data left unset.
        /// </summary>
        public async Task<DynamicResponseType<IEnumerable<GetDealResponseDto>>> GetAll(Guid pipelineId)
        {
            var response = new DynamicResponseType<IEnumerable<GetDealResponseDto>>();
            try
            {
                var currentUserId = _jwtToken.ExtractUserId();
                var parent = new ExtractParentId(_db);
                var parentId = await parent.GetParentIdAsync(currentUserId);
                var parentCurrencyToken = _jwtToken.ExtractCurrency();
                var parentTimezone = _jwtToken.ExtractTimezone();
                // The user's date format from the token is the custom format string used for
                // ClosingDate in the mapping below.
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // Eager loading brings in the board with its pipeline, teams, contacts with their
                // organizations, the deal's organization and its type, because the mapping below
                // reads all of them after the query has run.
                var deals = await _db.Deals
                    .Include(d => d.DealType)
                    .Include(d => d.Board)
                    .ThenInclude(b => b.Pipeline)
                    .Include(d => d.DealTeams)
                    .ThenInclude(d => d.Team)
                    .Include(d => d.ContactDeals)
                    .ThenInclude(dc => dc.Contact)
                    .ThenInclude(c => c.Organization)
                    .Include(d => d.Organization)
                    .Where(deal => deal.UserId == parentId && deal.Board.PipelineId == pipelineId)
                    .ToListAsync();

                // The 404 covers both a pipeline with no deals and a pipeline id the parent does
                // not own, since both give an empty list.
                if (!deals.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "No such deals found against the provided pipeline id.";
                    return response;
                }

                // Select here is not followed by ToList, so the mapping runs each time Data is
                // enumerated, such as when the response is serialized after this method has
                // returned, and not inside this try block.
                var dealResponse = deals.Select(deal =>
                {
                    // Amount uses its default ToString, while ClosingDate is formatted with the
                    // user's date format.
                    var dealType = new GetDealResponseDto()
                    {
                        Id = deal.Id,
                        Name = deal.Name,
                        BoardId = deal.BoardId,
                        Amount = deal.Amount.ToString(),
                        Description = deal.Description,
                        ClosingDate = deal.ClosingDate.ToString(userDateFormat),
                        Index = deal.Index,
                        Board = new BoardDealViewResponseDto()
                        {
                            Id = deal.Board.Id,
                            Name = deal.Board.Name,
                            Color = deal.Board.Color
                        },
                        Teams = deal.DealTeams.Select(dt => new GetDealTeamResponseDto()
                        {
                            Id = dt.Team.Id,
                            Name = dt.Team.Name
                        }).ToList(),
                        Contacts = deal.ContactDeals.Select(dc => new GetDealContactResponseDto()
                        {
                            Id = dc.Contact.Id,
                            FirstName = dc.Contact.FirstName,
                            LastName = dc.Contact.LastName,
                            Organization = dc.Contact?.Organization == null ? null : new
                                GetDealContactOrganizationResponseDto()
                                {
                                    Id = dc.Contact.Organization.Id,
                                    Name = dc.Contact.Organization.Name,
                                }
                        }).ToList(),
                        Organization = deal.Organization == null
                            ? null
                            : new GetDealContactOrganizationResponseDto()
                            {
                                Id = deal.Organization.Id,
                                Name = deal.Organization.Name,
                                PhoneNumber = deal.Organization.PhoneNumber,
                                Website = deal.Organization.Website,
                                Description = deal.Organization.Description,
                                Address = deal.Organization.Address,
                            },
                        DealType = deal.DealType == null
                            ? null
                            : new DealTypeViewResponseDto()
                            {
                                Id = deal.DealTypeId.Value,
                                Name = deal.DealType.Name
                            }
                    };
                    // Each contact's organization carries only Id and Name, while the deal's own
                    // organization also carries phone, website, description and address; either
                    // one is null when none is linked. DealType is null when none is loaded, and
                    // otherwise its id is read from DealTypeId.Value.
                    return dealType;
                });
                response.StatusCode = 200;
                response.Data = dealResponse;
                response.Message = "All deals retrieved successfully!";
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
            }

            // Success and the 500 branch both fall through to this single return; only the 404
            // path returns early.
            return response;
        }
    }
}
