using CsvHelper;
using CsvHelper.Configuration;
using syreren.Utils.Enums;
using System.Globalization;
using System.Text;

namespace syreren.ServiceWorkers.ImportServiceWorker
{
    /// <summary>
    /// Reads an uploaded import file (csv through CsvHelper, xls/xlsx through ExcelDataReader) into
    /// its rows of cells, the header row of each sheet left out.
    /// </summary>
    public static class ImportFileReader
    {
        public static async Task<List<string?[]>> ReadRowsAsync(HttpClient httpClient, string fileUrl, DocTypeEnum fileExtension, CancellationToken stoppingToken)
        {
            var rows = new List<string?[]>();
            using var stream = new MemoryStream(await httpClient.GetByteArrayAsync(fileUrl, stoppingToken));

            if (fileExtension == DocTypeEnum.Csv)
            {
                using var reader = new StreamReader(stream);
                using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture));
                await csv.ReadAsync();
                while (await csv.ReadAsync())
                {
                    rows.Add(csv.Parser.Record!.Select(cell => string.IsNullOrWhiteSpace(cell) ? null : cell.Trim()).ToArray());
                }
                return rows;
            }

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using var excel = ExcelDataReader.ExcelReaderFactory.CreateReader(stream);
            do
            {
                while (excel.Read())
                {
                    if (excel.Depth == 0) continue;
                    rows.Add(Enumerable.Range(0, excel.FieldCount).Select(i => Convert.ToString(excel.GetValue(i), CultureInfo.InvariantCulture)).Select(cell => string.IsNullOrWhiteSpace(cell) ? null : cell.Trim()).ToArray());
                }
            } while (excel.NextResult());
            return rows;
        }

        /// <summary>
        /// The cell at index, or null where the row is shorter.
        /// </summary>
        public static string? Cell(this string?[] row, int index) => index < row.Length ? row[index] : null;
    }
}
