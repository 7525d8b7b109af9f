/*
 * Row of the export record list; its Id selects records to export.
 */
namespace SubiektGTTools.Domain.Models;

public class EksportRekordVM
{
    public int Id { get; set; }
    public string Symbol { get; set; } = "";
    public string Nazwa { get; set; } = "";
}
