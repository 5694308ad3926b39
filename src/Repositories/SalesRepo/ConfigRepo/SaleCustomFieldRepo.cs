/*
 * Returns one sale custom field for the caller of the current request, wrapped in a dynamic
 * response. It reads the caller's company, location and admin flag from the HTTP context and
 * passes them with the requested id to CustomSaleFieldById. It then checks the resolved field's
 * deleted state through the data context and projects the row into the response DTO with
 * AutoMapper. Each error path returns a response carrying an empty DTO, and any exception is
 * logged and returned as a 500 response.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using syreren.DTO.Sales.ConfigDto.SaleCustomFieldDto;
using syreren.Models;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ConfigRepo
{
    public partial class SaleCustomFieldRepo : ISaleCustomFieldRepo
    {
        public async Task<DynamicResponseType<GetSaleCustomFieldResponseDto?>> GetSaleCustomFieldAsync(Guid customFieldId)
        {
            try
            {
                // The null-forgiving operator means this method expects to run inside an HTTP
                // request; outside one, the calls below would receive null.
                HttpContext httpContext = HttpContextAccessor.CurrentHttpContext!;
                User? user = await httpContext.GetUserAsync();
                Guid companyId = await httpContext.GetUserCompanyIdAsync();
                var tuple = await httpContext.GetUserCompanyLocationIdAndIsAdminAsync();
                // The lookup yields a nullable id. Null is treated as not found for this caller's
                // company, location and admin combination, and ends with a 400 FieldNotFound
                // error.
                var relatedFieldId = await CustomSaleFieldById(customFieldId,
                                                  companyId,
                                                  tuple.userLocationId,
                                                  tuple.isUserAdmin);
                if (relatedFieldId == null)
                    return ResponseTypeResult.CreateDynamicErrorResponse<GetSaleCustomFieldResponseDto?>(new GetSaleCustomFieldResponseDto(),
                                                                                                     GeneralMessage.GetCustomFieldFailed,
                                                                                                     [GeneralMessage.FieldNotFound(nameof(CustomSaleFields))],
                                                                                                     400);
                var checkIfCustomFieldIsDisable = await _context.IsCustomSaleFieldDeletedAsync(relatedFieldId.Value);
                // Data is read only when the check succeeded, so a failed check cannot be mistaken
                // for a deleted field. A successful check reporting true ends with a 400
                // DeletedField error.
                if (checkIfCustomFieldIsDisable.isSuccess && checkIfCustomFieldIsDisable.Data)
                    return ResponseTypeResult.CreateDynamicErrorResponse<GetSaleCustomFieldResponseDto?>(new GetSaleCustomFieldResponseDto(),
                                                                                                     GeneralMessage.GetCustomFieldFailed,
                                                                                                     [GeneralMessage.DeletedField(nameof(CustomSaleFields))],
                                                                                                     400);
                // A failed deleted check passes its own message, errors and status code through
                // unchanged. StatusCode is forced with the null-forgiving operator, so a failed
                // result is expected to carry one.
                if (!checkIfCustomFieldIsDisable.isSuccess)
                    return ResponseTypeResult.CreateDynamicErrorResponse<GetSaleCustomFieldResponseDto?>(new GetSaleCustomFieldResponseDto(),
                                                                                                     checkIfCustomFieldIsDisable.Message,
                                                                                                     checkIfCustomFieldIsDisable.Errors,
                                                                                                     checkIfCustomFieldIsDisable.StatusCode!.Value);
                // ProjectTo turns the mapping into the query, so only the DTO's columns are
                // selected, and AsNoTracking skips change tracking for this read. If no row
                // matches, the result is null and is still returned as a success below.
                GetSaleCustomFieldResponseDto? responseDtoResult = await _context.CustomSaleFields.Where(x => x.Id == relatedFieldId.Value)
                                                                               .ProjectTo<GetSaleCustomFieldResponseDto>(Mapper.ConfigurationProvider)
                                                                               .AsNoTracking()
                                                                               .FirstOrDefaultAsync();

                return ResponseTypeResult.CreateDynamicSuccessResponse<GetSaleCustomFieldResponseDto?>(responseDtoResult,
                                                                                                     GeneralMessage.GetCustomFieldSucceeded,
                                                                                                     []);
            }
            catch (Exception ex)
            {
                // The log entry is keyed by the requested id and the DTO name. JustLogContent is
                // given the same id to build the error list returned with the 500 status.
                var logDetails = new LogDetailsDto(customFieldId, [nameof(GetSaleCustomFieldResponseDto)], ex, TypeOfLogMessage.ErrorMessage);
                await Logger.LogAction(logDetails: logDetails);
                return ResponseTypeResult.CreateDynamicErrorResponse<GetSaleCustomFieldResponseDto?>(new GetSaleCustomFieldResponseDto(),
                                                                                                   GeneralMessage.GetCustomFieldFailed,
                                                                                                   [.. logDetails.JustLogContent([customFieldId])],
                                                                                                   500);
            }
        }
    }
}
