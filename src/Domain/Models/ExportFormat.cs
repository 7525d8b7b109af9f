/*
 * Output format for export, chosen from the saved file's extension.
 */
namespace SubiektGTTools.Domain.Models;

public enum ExportFormat
{
    Xlsx,
    Csv
}
