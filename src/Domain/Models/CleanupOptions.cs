namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Czyszczenie kolekcji istniejącego rekordu przed zapisem importowanych wartości.
/// </summary>
public record CleanupOptions(
    bool UsunCechyTowarow,
    bool UsunZdjeciaTowarow,
    bool UsunKodyKreskowe,
    bool UsunSkladnikiKompletu,
    bool UsunJednostkiMiar,
    bool ZastapKodyDodatkowe,
    bool UsunCechyKlientow,
    bool UsunTelefonyKlientow);
