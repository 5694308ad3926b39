// Pieces of EmailAnalyticRepo.ReportList.cs left out of the build: the primary constructor and
// fields repeat those of EmailAnalyticRepo.cs, and GetEmailCounterReports (with its ConvertDate) needs
// a subsystem this product has nowhere else (stored sent-mail records through RepoManager, mailbox
// credentials on UserSetting, User.LastActive, EmailReport.ReceiverEmail, TimeService).
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Utils.CustomException;
using syreren.Utils.Helper;
using syreren.Utils.Pagination;
using syreren.Utils.ResponseTypes;
using syreren.Utils.Token;

namespace syreren.Repositories.Analytics.ModuleAnalytics;
public partial class EmailAnalyticRepo(DataContext dbContext, ITokenManager jwtToken, ApiResponse response, IConfiguration config) : IEmailAnalyticRepo
{
	private readonly DataContext _dbContext = dbContext;
	private readonly ITokenManager _jwtToken = jwtToken;
	private readonly ApiResponse _response = response;
	private readonly IConfiguration _config = config;

	public async Task<ResponseType> GetEmailCounterReports(CounterEmailAnalyticDto dto)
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

			var userDateFormat = _jwtToken.ExtractDateFormat();
			var userTimeFormat = _jwtToken.ExtractTimeFormat();

			var userSetting = await _dbContext.UserSettings
				.AsNoTracking()
				.Where(query => query.UserId == parentId)
				.FirstOrDefaultAsync();


			List<Email> emails = [];
			foreach (var name in dto.Emails)
			{
				var token = await GetEmailToken.GetAccessToken(userSetting!.Email!, userSetting.Password!);
				var client = GetGraphClient.Get(_config, token);

				// * returning utc time in ISO format
				var dates = ConvertDate(userDateFormat, dto.FromDate, dto.ToDate, userTimezone);

				var recentEmails = await client.Users[name].MailFolders[WellKnownMailFolderNames.SentItems].Messages.GetAsync((requestConfiguration) =>
				{
					requestConfiguration!.QueryParameters!.Filter = $"sentDateTime ge {dates.fromDate:o} and sentDateTime le {dates.toDate:o}";
					requestConfiguration.QueryParameters.Top = 10;
					requestConfiguration.QueryParameters.Count = true;
					requestConfiguration.QueryParameters.Select = ["from", "isRead", "sentDateTime", "subject", "hasAttachments"];
					requestConfiguration.QueryParameters.Orderby = ["receivedDateTime DESC"];
				});
				while (recentEmails?.OdataNextLink != null)
				{
					var nextPage = await client.Users[name].MailFolders[WellKnownMailFolderNames.SentItems].Messages.WithUrl(recentEmails.OdataNextLink).GetAsync();
					recentEmails.Value!.AddRange(nextPage?.Value ?? new List<Microsoft.Graph.Models.Message>());
					recentEmails.OdataNextLink = nextPage?.OdataNextLink;
				}

				foreach (var item in recentEmails!.Value!)
				{
					Email email = new()
					{
						Name = item.From!.EmailAddress!.Name!,
						AccountEmail = name,
						ReceiverEmail = item.From.EmailAddress.Address!,
						Subject = item.Subject!,
					};

					email.CreatedAt = DateTime.SpecifyKind(item.SentDateTime!.Value.DateTime, DateTimeKind.Utc);

					emails.Add(email);
				}
			}

			var groupedEmails = emails.GroupBy(e =>
						new
						{
							ReceiverEmail = e.ReceiverEmail!,
							AccountEmail = e.AccountEmail
						}
						);


			var urepo = new RepoManager(_dbContext);

			await using var dbTransaction = _dbContext.Database.BeginTransaction();

			RequestedReport requestedReport = new()
			{
				FromDate = ConvertDate(userDateFormat, dto.FromDate, dto.ToDate, userTimezone).fromDate,
				ToDate = ConvertDate(userDateFormat, dto.FromDate, dto.ToDate, userTimezone).toDate,
				UserId = userId,
			};

			var reports = new List<EmailReport>();

			foreach (var group in groupedEmails)
			{
				foreach (var email in group)
				{
					var report = new EmailReport
					{
						ReceiverEmail = group.Key.ReceiverEmail,
						AccountEmail = group.Key.AccountEmail,
					};

					report.CreatedAt = email.CreatedAt;
					report.RequestedReport = requestedReport;

					reports.Add(report);

					await _dbContext.AddAsync(report);
					await _dbContext.SaveChangesAsync();

					await urepo.Email.CreateEmailAsync(email);
				}


			}

			requestedReport.Reports = reports;

			// ? updating response time
			var user = await _dbContext.Users.FirstOrDefaultAsync(query => query.Email == userSetting!.Email);

			user!.LastActive = DateTime.Now;
			await _dbContext.SaveChangesAsync();

			await dbTransaction.CommitAsync();

			int statusCode = StatusCodes.Status200OK;
			response.StatusCode = statusCode;
			response.Message = "Email counter reports fetched successfully";
			return response;
		}
		catch (Exception ex)
		{
			int statusCode = StatusCodes.Status500InternalServerError;
			response.StatusCode = statusCode;
			response.Message = ex.Message;
			return response;
		}
	}

	(DateTime fromDate, DateTime toDate) ConvertDate(string userDateFormat, string fromDate, string toDate, string userTimezone)
	{
		string[] formatParts = userDateFormat.Split('/');

		var userTimeFormat = _jwtToken.ExtractTimeFormat();

		string adjustedFormat = formatParts.Length == 2 ? userDateFormat + "/yyyy" : userDateFormat;
		var fromConcatenatedFormat = adjustedFormat

		// ? Concat with space + time format
		+ " " + userTimeFormat;

		var toConcatenatedFormat = adjustedFormat

		// ? Concat with space + time format
		+ " " + userTimeFormat;

		var parsedFromDate = DateTime.ParseExact(fromDate, fromConcatenatedFormat, null, System.Globalization.DateTimeStyles.None);

		var parsedToDate = DateTime.ParseExact(toDate, toConcatenatedFormat, null, System.Globalization.DateTimeStyles.None);

		// * config the user timezone (e.g. : Pakistan Time , UTC +5) to utc date time format (2024-08-17T15:59:24.748342Z)

		if (!string.IsNullOrWhiteSpace(userTimezone))
		{
			var isFromDateValid = TimeZoneInfo.TryFindSystemTimeZoneById(userTimezone, out TimeZoneInfo? fromtimeZoneInfo);

			if (!isFromDateValid)
			{
				throw new ApiException("Invalid timezone");
			}

			var isToDateValid = TimeZoneInfo.TryFindSystemTimeZoneById(userTimezone, out TimeZoneInfo? totimeZoneInfo);

			if (!isToDateValid)
			{
				throw new ApiException("Invalid timezone");
			}

			var convertedDate1 = new TimeService(_dbContext).ConvertDateTime(DateTime.SpecifyKind(parsedFromDate, DateTimeKind.Utc), fromtimeZoneInfo!);

			var convertedDate2 = new TimeService(_dbContext).ConvertDateTime(DateTime.SpecifyKind(parsedToDate, DateTimeKind.Utc), totimeZoneInfo!);

			return (convertedDate1, convertedDate2);
		}


		return (parsedFromDate.ToUniversalTime(), parsedToDate.ToUniversalTime());
	}
}
