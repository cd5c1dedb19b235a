/*
 * Reads a spreadsheet lazily with its first row taken as headers, and yields each data row as a
 * list of header-value cells.
 */
using LANBERO.Infrastructure.Files.Models;
using MiniExcelLibs;

namespace LANBERO.Infrastructure.Files;

public static class ExcelFileHandler
{
    public static IEnumerable<List<ExcelCell>> OpenFile(string path) =>
        MiniExcel.Query(path, useHeaderRow: true).Cast<IDictionary<string, object>>()
            .Select(row => row.Select(cell => new ExcelCell(cell.Key, cell.Value)).ToList());
}
