using SubiektGTTools.Domain.Models;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Eksport towarów i kontrahentów z bazy Subiekta do CSV lub XLSX.
/// </summary>
public interface IExportDanychService
{
    bool ObslugujePole(string pole);
    Task<IList<GrupaItem>> PobierzGrupyAsync(TypImportu typ, CancellationToken ct = default);
    Task<IList<EksportRekordVM>> PobierzRekordyAsync(TypImportu typ, ExportDbFilters filtry, CancellationToken ct = default);
    Task EksportujAsync(TypImportu typ, IList<SubiektField> wybranePola, string sciezka, ExportFormat format,
        ExportDbFilters? filtry = null, IList<int>? selectedIds = null, CancellationToken ct = default);
}
