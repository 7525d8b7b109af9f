namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Dokument na liście wyboru; Typ to skrót (FS, PZ, …).
/// </summary>
public record DokumentInfo(int Id, string Numer, string DataWyst, string Magazyn, string Kontrahent, string Typ, int Status);
