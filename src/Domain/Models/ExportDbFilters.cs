namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Filtry listy rekordów do eksportu; null znaczy "bez filtra".
/// </summary>
public class ExportDbFilters
{
    public string? Sku { get; set; }
    public string? EanNip { get; set; }
    public string? Nazwa { get; set; }
    public int? Status { get; set; }
    public int? Rodzaj { get; set; }
    public int? GrupaId { get; set; }
}
