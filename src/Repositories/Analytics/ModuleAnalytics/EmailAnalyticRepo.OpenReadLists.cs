/*
 * Builds two dashboard lists from the authenticated user's inbox and sent emails inside a date
 * window. One list holds emails whose HTML yields an opened-mail result, and the other holds
 * matches that are marked not opened. Both methods follow the same path. They resolve the window
 * from the request's start, end and timezone, then load matching emails and run
 * StaticUtils.IsOpenedMailFormat on each email's HTML. They keep results tied to the user or to a
 * user under the same parent, and return them as EmailsDetailResponse items in an OK ResponseType.
 */
using AutoMapper;
using syreren.Data;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.DTO.Response.Common;
using syreren.Enums;
using syreren.Mapper.Response.EmailResponse;
using syreren.Models;
using syreren.Pagination.request.Email;
using syreren.Pagination.Response.Email;
using syreren.Repositories.Folders;
using syreren.Repositories.Services;
using syreren.Repositories.Services.MicrosoftService;
using syreren.RequestDTO.Email.ChainMails;
using syreren.Responses.emails.Dashboard;
using syreren.Utils;
using syreren.Utils.ResponseTypes;
using syreren.Utils.ResponseTypes.Payload;
using syreren.Utils.Statics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Delta;
using Microsoft.Graph.Users.Item.Messages.Delta;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public partial class EmailAnalyticRepo : IEmailAnalyticRepo

    {
        /// <summary>
        /// Returns OK with an empty list when no email qualifies; no error status is set here.
        /// </summary>
        public async Task<ResponseType> CallDashboardOpenReadList(CounterEmailAnalyticDto dto)
        {
            // Folder names are compared after lowercasing, so these entries must stay lowercase
            // for a stored name such as "Inbox" to match.
            string[] includeFolders = { "inbox", "sentitems" };
            var response = new ResponseType();
            var (startDate, endDate) = StaticUtils.GetStartAndEndDate(dto.Start, dto.End, dto.Timezone);
            var emailList = new List<EmailsDetailResponse>();

            // This is the authenticated user's parent, compared below with the parent of whichever
            // user a match points at.
            var parentId = await _roleService.GetParent(_authUserId);

            // Both date bounds are inclusive, and only emails owned by the authenticated user with
            // a FolderClass value and a FromEmail are loaded, all materialized before the loop.
            var emails = await _context.Emails
                    .Where(x => x.UserId == _authUserId && x.CreatedDate >= startDate &&
                         x.CreatedDate <= endDate
                         && x.FolderClass.HasValue && includeFolders.Contains(x.FolderName.ToLower())
                         && x.FromEmail != null)
                    .ToListAsync();

            foreach (var email in emails)
            {
                // The read check scans this email's own markers for the sender.
                var emailHtml = email.HtmlText;

                var emailReadRes = StaticUtils.IsOpenedMailFormat(emailHtml, email.SenderId.ToString());
                var emailOpenRes = StaticUtils.IsOpenedMailFormat(email.HtmlText, email.ReceiverId.ToString()!);

                // A read match for the sender takes precedence over the receiver result and
                // is flagged as opened.
                if (emailReadRes != null)
                {
                    emailOpenRes = emailReadRes;
                    // Opened is forced to true only here; a receiver-only match keeps whatever
                    // Opened value the check returned.
                    emailOpenRes.Opened = true;
                }

                if (emailOpenRes != null)
                {
                    // One awaited parent lookup runs for each matched email.
                    string openedId = await _roleService.GetParent(emailOpenRes.UserId);

                    // For example, a match for a colleague with the same parent is kept, and so is
                    // a match for the authenticated user even when the parents differ; anything
                    // else is dropped.
                    if (openedId == parentId || emailOpenRes.UserId == _authUserId)
                    {
                        var mapRes = _mapper.Map<EmailsDetailResponse>(email);
                        // HtmlText on the response carries the match object instead of the stored
                        // HTML.
                        mapRes.HtmlText = emailOpenRes;
                        emailList.Add(mapRes);
                    }
                }
            }

            response.Payload = emailList;
            response.StatusCode = HttpConstants.OK;

            return response;
        }
        /// <summary>
        /// Uses the same pipeline as the opened list, but drops the FromEmail filter and keys both
        /// checks on the authenticated user's id.
        /// </summary>
        public async Task<ResponseType> CallDashboardNotOpenReadList(CounterEmailAnalyticDto dto)
        {
            string[] includeFolders = { "sentitems", "inbox" };
            var response = new ResponseType();
            var (startDate, endDate) = StaticUtils.GetStartAndEndDate(dto.Start, dto.End, dto.Timezone);
            var emailList = new List<EmailsDetailResponse>();

            // Await the async call and get the value
            var parentId = await _roleService.GetParent(_authUserId);

            var emails = await _context.Emails
                .Where(x => x.UserId == _authUserId && x.CreatedDate >= startDate &&
                         x.CreatedDate <= endDate
                         && x.FolderClass.HasValue && includeFolders.Contains(x.FolderName.ToLower()))
                .ToListAsync();

            foreach (var email in emails)
            {
                // The read check scans this email's own markers for the user.
                var emailHtml = email.HtmlText;

                var emailReadRes = StaticUtils.IsOpenedMailFormat(emailHtml, _authUserId.ToString());
                var emailNotOpenRes = StaticUtils.IsOpenedMailFormat(email.HtmlText, _authUserId.ToString());

                // A read match for the user replaces the result, with Opened forced to false.
                if (emailReadRes != null)
                {
                    emailNotOpenRes = emailReadRes;
                    // Any match is reported with Opened false, whatever value the check returned.
                    emailNotOpenRes.Opened = false;
                }

                if (emailNotOpenRes != null)
                {
                    string parentNotOpenedId = await _roleService.GetParent(emailNotOpenRes.UserId);

                    // The keep rule is the same as in the opened list: a shared parent, or a match
                    // for the authenticated user.
                    if (parentNotOpenedId == parentId || emailNotOpenRes.UserId == _authUserId)
                    {
                        var mapRes = _mapper.Map<EmailsDetailResponse>(email);
                        mapRes.HtmlText = emailNotOpenRes;
                        emailList.Add(mapRes);
                    }
                }
            }


            // Emails with no match are left out, so an empty list is still returned with OK.
            response.Payload = emailList;
            response.StatusCode = HttpConstants.OK;

            return response;
        }
    }
}
