/*
 * Builds a landscape A4 PDF table from the rows of one stored requested report, uploads it to
 * storage and returns a signed download link. The download method first resolves the caller's
 * parent account and loads the report only if that account or one of its child users owns it. It
 * then renders the rows through QuestPDF, using one shared cell style, and wraps the stream as a
 * form file for the storage upload. Failures come back as status codes on a ResponseType instead
 * of thrown exceptions. A separate helper computes UTC date windows for analytics filters.
 */
using System.Dynamic;
using System.Net.Mail;
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Responses.emails;
using syreren.Services.Global;
using syreren.Utils;
using syreren.Utils.Enums.Analytics;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace syreren.Repositories.Analytics.ModuleAnalytics;

public partial class EmailAnalyticRepo : IEmailAnalyticRepo
{
    /// <summary>
    /// Returns 404 when nothing is found, 409 when the upload fails, 500 on any exception, and 200
    /// with the storage service's signed URL as Data on success.
    /// </summary>
    public async Task<ResponseType> DownloadGeneratedEmailReportAsync(Guid id)
    {
        var response = new ResponseType();
        try
        {
            var userTimezone = _jwtToken.ExtractTimezone();
            var authUserId = _jwtToken.ExtractUserId();
            var extractParentId = new ExtractParentId(_dbContext);
            // The query matches reports owned by this parent id or by any user whose ParentId
            // equals it, so a parent and its sub-users can download each other's reports.
            var parentId = await extractParentId.GetParentIdAsync(authUserId);

            // Read-only lookup, so tracking is skipped; Include loads the Reports rows in the same
            // query so the table below can be filled.
            var generatedReport = await _dbContext.RequestedReports
                .AsNoTracking()
                .Include(query => query.Reports)
                .Where(query => query.Id == id && (query.UserId == parentId || query.User!.ParentId == parentId))
                .FirstOrDefaultAsync();

            // Covers both a missing or inaccessible report and a report that has no rows to print.
            if (generatedReport == null || generatedReport?.Reports?.Count == 0)
            {
                response.StatusCode = 404;
                response.Message = "No report found on the server!";
                return response;
            }

            // Generate PDF file
            var memoryStream = new MemoryStream();
            // Document.Create only describes the layout; nothing is rendered until GeneratePdf is
            // called.
            var pdfDoc = Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4.Landscape());
                    page.Margin(2, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(12));

                    page.Header()
                        .Text("Email Account Reports")
                        .SemiBold().FontSize(24).FontColor(Colors.Black);

                    page.Content()
                        .PaddingVertical(1, Unit.Centimetre)
                        .Table(table =>
                        {
                            // Nine relative columns that must match the nine header and nine body
                            // cells; weights total 19, so the account column gets 3/19 of the
                            // width and each other column gets 2/19.
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn(3);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                                columns.RelativeColumn(2);
                            });

                            // The header row is repeated at the top of each page when the table
                            // spans several pages.
                            table.Header(header =>
                            {
                                header.Cell().Element(CellStyle).Text("Account").Bold();
                                header.Cell().Element(CellStyle).Text("Total Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Sent Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Not Replied Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Read Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Unread Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Closed Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Not Responded Emails").Bold();
                                header.Cell().Element(CellStyle).Text("Avg. Resp Time").Bold();
                            });

                            // Each report adds exactly nine cells, which fill one row in header
                            // order; the count fields are strings, and a null shows as "0".
                            foreach (var report in generatedReport?.Reports!)
                            {
                                table.Cell().Element(CellStyle).Text(report.AccountEmail);
                                table.Cell().Element(CellStyle).Text(report.TotalEmailCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.SentEmailCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.NotRepliedCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.ReadCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.UnreadCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.ClosedCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.NotRespondedCount ?? "0");
                                table.Cell().Element(CellStyle).Text(report.AvgResponseTime ?? "0");
                            }
                        });

                    // The footer reads, for example, "Page 2", and QuestPDF fills in the number as
                    // pages are laid out.
                    page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            x.Span("Page ");
                            x.CurrentPageNumber();
                        });
                });
            });

            // Writing leaves the stream position at its end.
            pdfDoc.GeneratePdf(memoryStream);

            // The stream is rewound so the upload reads from the start.
            memoryStream.Position = 0;

            // Generate Destination Path
            var fileName = $"GeneratedReport_{DateTime.Now:yyyyMMdd_HHmmss}";
            // The name carries a local timestamp to the second, so two reports generated in the
            // same second get the same storage path.
            var fileExtension = $"{fileName}.pdf";

            // Convert Memory stream to IFormFile
            var file = ConvertMemoryStreamToFormFile(memoryStream, fileExtension, "application/pdf");
            // The folder comes from the FilePaths:GeneratedReportsFilePath configuration key.
            var filePath = $"{_configuration["FilePaths:GeneratedReportsFilePath"]}/{fileExtension}";

            // Upload file on cloud server
            dynamic upload = await _storageService.UploadAsync(file, filePath);
            // The upload result is dynamic, so StatusCode is resolved at runtime; any value other
            // than 200 is reported as 409.
            if (upload.StatusCode != 200)
            {
                response.StatusCode = 409;
                response.Message = "Unable to upload file, please try again later.";
                return response;
            }

            // Generate signed URL for downloading the PDF
            var downloadSignedUrl = await _storageService.GetAsync(filePath, 30);

            // Data carries whatever GetAsync returned for the uploaded path.
            response.StatusCode = 200;
            response.Message = "Reports fetched successfully!";
            response.Data = downloadSignedUrl;
            return response;
        }
        catch (Exception ex)
        {
            // The exception message itself is sent back to the caller.
            response.StatusCode = 500;
            response.Message = ex.Message;
            return response;
        }
    }

    // Function to convert MemoryStream to FormFile
    private IFormFile ConvertMemoryStreamToFormFile(Stream stream, string fileName, string contentType)
    {
        // The FormFile is built from offset 0 with length stream.Length, so the position must be
        // at the start when the file is read.
        stream.Position = 0; // Reset the position of the stream to the beginning

        // Create a FormFile object from the stream
        IFormFile formFile = new FormFile(stream, 0, stream.Length, "file", fileName)
        {
            Headers = new HeaderDictionary(),
            ContentType = contentType
        };

        return formFile;
    }

    // PDF Cell style
    private static IContainer CellStyle(IContainer container)
    {
        // Used through Element for every header and body cell, giving each a light grey border,
        // 5-point padding and centred content.
        return container
            .Border(1)
            .BorderColor(Colors.Grey.Lighten1)
            .Padding(5)
            .AlignCenter()
            .AlignMiddle();
    }

    // Generate time range
    private (DateTime fromDate, DateTime toDate) GetTimeRange(AnalyticsFilterBy filter, string userTimezone)
    {
        // All bounds are UTC; windows for past periods end one tick before the next period starts,
        // so they are inclusive at both ends.
        var utcNow = DateTime.UtcNow;
        DateTime fromDate;
        var toDate = utcNow;
        switch (filter)
        {
            case AnalyticsFilterBy.Today:
                fromDate = utcNow.Date; // Start of today
                toDate = utcNow; // Current time
                break;
            case AnalyticsFilterBy.Yesterday:
                fromDate = utcNow.Date.AddDays(-1);
                // Covers the whole previous UTC day, from midnight to one tick before today's
                // midnight.
                toDate = fromDate.AddDays(1).AddTicks(-1);
                break;
            case AnalyticsFilterBy.Week:
                // Weeks start on Sunday because DayOfWeek.Sunday is 0; on a Wednesday (3) this
                // goes back 3 days, and toDate stays at the current time.
                fromDate = utcNow.Date.AddDays(-(int)utcNow.DayOfWeek); // Start of current week
                break;
            case AnalyticsFilterBy.LastWeek:
                // On a Wednesday this goes back 3 + 7 = 10 days to the previous Sunday; the window
                // ends one tick before this week's Sunday.
                fromDate = utcNow.Date.AddDays(-(int)utcNow.DayOfWeek - 7); // Start of last week
                toDate = fromDate.AddDays(7).AddTicks(-1);
                break;
            case AnalyticsFilterBy.Month:
                fromDate = new DateTime(utcNow.Year, utcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc); // Start of current month
                toDate = utcNow; // Current time
                break;
            case AnalyticsFilterBy.LastMonth:
                // AddMonths handles the year change, so in January this gives 1 December of the
                // previous year.
                fromDate = new DateTime(utcNow.Year, utcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(-1); // Start of last month
                toDate = fromDate.AddMonths(1).AddTicks(-1);
                break;
            case AnalyticsFilterBy.Quarter:
                // Integer division maps a month to its quarter start, for example August (8): (7 /
                // 3) * 3 + 1 = 7, which is July.
                fromDate = new DateTime(utcNow.Year, ((utcNow.Month - 1) / 3) * 3 + 1, 1, 0, 0, 0, DateTimeKind.Utc); // Start of current quarter
                toDate = utcNow; // Current time
                break;
            case AnalyticsFilterBy.LastQuarter:
                // In January the current quarter starts in month 1, and AddMonths(-3) moves it to
                // 1 October of the previous year.
                fromDate = new DateTime(utcNow.Year, ((utcNow.Month - 1) / 3) * 3 + 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(-3); // Start of last quarter
                toDate = fromDate.AddMonths(3).AddTicks(-1);
                break;
            default:
                // Unlike the other cases, this is a rolling 72-hour window that is not aligned to
                // midnight.
                fromDate = utcNow.AddHours(-72); // Last 3 days default;
                toDate = utcNow; // Current time
                break;
        }

        return (fromDate, toDate);
    }
}
