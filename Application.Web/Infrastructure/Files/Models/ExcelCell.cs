/*
 * One spreadsheet cell value paired with its column header.
 */
namespace LANBERO.Infrastructure.Files.Models;

public record ExcelCell(string Header, object Value);
