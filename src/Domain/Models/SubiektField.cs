namespace SubiektGTTools.Domain.Models;

/// <summary>
/// Pole importu i eksportu: Pole to klucz (jak w ProcessedRecord i mapie pól eksportu), Nazwa to
/// etykieta pokazywana użytkownikowi i nagłówek kolumny eksportu.
/// </summary>
public record SubiektField(string Pole, string Nazwa);
