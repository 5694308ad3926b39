/*
 * Loads the report requests made by the caller's parent account and its team members, with
 * formatted dates and joined account emails, and returns them inside a ResponseType whose status
 * code reports the outcome instead of throwing.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics;
public partial class EmailAnalyticRepo : IEmailAnalyticRepo
{

	public async Task<ResponseType> GetReports()
	{
		ResponseType response = new();
		try
		{

			var userTimezone = _jwtToken.ExtractTimezone();
			var userId = _jwtToken.ExtractUserId();

			// ! helper class
			ExtractParentId extractHelper = new(_dbContext);

			// ? extracting parent if the user is team member
			var parentId = await extractHelper.GetParentIdAsync(userId);
			// The date and time formats are joined with one space into one format string, so
			// "dd/MM/yyyy" and "HH:mm" give "dd/MM/yyyy HH:mm" for formattedCreatedAt.
			var userDateFormat = _jwtToken.ExtractDateFormat();
			var userTimeFormat = _jwtToken.ExtractTimeFormat();

			// A row matches when it was made by the parent itself or by a user whose ParentId is
			// that parent.
			var reports = await _dbContext.RequestedReports
				.Include(query => query.Reports)
				.Include(query => query.User)
				.AsNoTracking()
				.Where(query => query.UserId == parentId || query.User!.ParentId == parentId)
				.Select(q => new
				{
					fromDate = q.FromDate,
					toDate = q.ToDate,
					reports = q.Reports,
					generatedById = q.UserId,
					generatedByName = q.User == null ? null : q.User.Name,
					id = q.Id,
					createdAt = q.CreatedAt,
					updatedAt = q.UpdatedAt,
					formattedCreatedAt = q.CreatedAt.ToString(userDateFormat + " " + userTimeFormat),
					formattedUpdatedAt = q.FormattedUpdatedAt,
					emailNames = q.Reports != null ? string.Join(" | ", q.Reports.Select(x => x.AccountEmail).ToList()) : string.Empty,
				})
				.ToListAsync();

			// An empty result returns 404 with no Data, not 200 with an empty list.
			if (reports.Count <= 0)
			{
				response.StatusCode = 404;
				response.Message = "No reports found on the server!";
				return response;

			}

			response.StatusCode = 200;
			response.Message = "Reports fetched successfully!";
			response.Data = reports;
			return response;

		}
		catch (Exception ex)
		{
			// Any exception becomes a 500 whose message is the exception's own message.
			response.StatusCode = 500;
			response.Message = ex.Message;
			return response;
		}

	}
}
