/*
 * Lists the connected Outlook email accounts the caller may use, returning each account's Id and
 * UserEmail inside a ResponseType. The user id comes from the JWT, and the parent account id is
 * looked up from it through the database. Personal accounts are matched against the caller's id
 * and Shared accounts against the parent's id. An empty result gives 404, a failure gives 500, and
 * a non-empty list gives 200.
 */
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text.Json;
using syreren.Models;
using syreren.Responses.emails;
using Pathoschild.Http.Client;
using System.Net.Mail;
using System.IO.Compression;
using System;
using syreren.Utils.Enums;
using syreren.Utils.Helper;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public partial class EmailAnalyticRepo : IEmailAnalyticRepo
    {


        /// <summary>
        /// Errors are reported through StatusCode and Message instead of being thrown, so callers
        /// must check the status before reading Data.
        /// </summary>
        public async Task<ResponseType> EmailAccountCounterAsync(CounterEmailAnalyticDto dto)
        {
            var response = new ResponseType();

            try
            {

                var timezone = _jwtToken.ExtractTimezone();
                var authUserId = _jwtToken.ExtractUserId();

                var extractParentId = new ExtractParentId(_dbContext);

                // The parent id is what Shared accounts are owned by, so this lookup must finish
                // before the query runs.
                Guid parentId = await extractParentId.GetParentIdAsync(authUserId);

                var (startDate, endDate) = GetTimeRange(dto.FilterBy!, timezone);


                var isoStartDate = dto.StartDate != null && dto.EndDate != null
                        ? new DateTimeOffset(dto.StartDate.Value).ToString("o")
                        : new DateTimeOffset(startDate).ToString("o");
                var isoEndDate = dto.StartDate != null && dto.EndDate != null
                        ? new DateTimeOffset(dto.EndDate.Value).ToString("o")
                        : new DateTimeOffset(endDate).ToString("o");


                // Only connected Outlook rows with a non-empty access token count. Personal rows must
                // belong to the caller, and Shared rows must belong to the parent account. Any other AccessType never matches.
                var count = await _dbContext.Emails.AsNoTracking()
                .Where(query => query.EmailServiceProvider.ToLower() == "outlook" && query.IsConnected == true
                && query.AccessToken != "" &&
                ((query.AccessType == EmailAccessType.Personal && query.UserId == authUserId) || (query.AccessType == EmailAccessType.Shared && query.UserId == parentId)))
                .Select(query => new
                {
                    Id = query.Id,
                    UserEmail = query.UserEmail
                }).ToListAsync();

                // An empty list gives a 404 rather than a 200 with an empty list.
                if (count.Count == 0)
                {
                    response.StatusCode = 404;
                    response.Message = "No emails found on the server!";

                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Associated accounts fetched successfully!";
                // Data holds the list of Id and UserEmail pairs, not a number.
                response.Data = count;

            }
            catch (Exception e)
            {
                // Any exception, including from token extraction or the parent lookup, ends here,
                // and its message is passed straight to the caller.
                response.StatusCode = 500;
                response.Message = e.Message;
            }



            return response;
        }


    }
}
