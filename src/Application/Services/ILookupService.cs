namespace SubiektGTTools.Application.Services;

/// <summary>
/// Serwis do rozwiązywania referencji na ID
/// </summary>
public interface ILookupService
{
    /// <summary>
    /// Rozwiąż symbol kontrahenta na ID
    /// </summary>
    int? RozwiazKontrahenta(string symbol);

    /// <summary>
    /// Rozwiąż kod lub nazwę kraju na ID
    /// </summary>
    int? RozwiazKraj(string kodOrNazwa);

    /// <summary>
    /// Rozwiąż symbol VAT lub stawkę na ID
    /// </summary>
    int? RozwiazVat(string symbolOrStawka);

    /// <summary>
    /// Rozwiąż nazwę lub procent rabatu na ID
    /// </summary>
    int? RozwiazRabat(string nazwaOrProcent);

    /// <summary>
    /// Rozwiąż nazwę modelu na ID
    /// </summary>
    int? RozwiazModel(string nazwa);

    /// <summary>
    /// Rozwiąż kod akcyzowy na ID
    /// </summary>
    int? RozwiazKodAkcyzowy(string wartosc);

    /// <summary>
    /// Rozwiąż nazwę grupy kontrahenta na ID
    /// </summary>
    int? RozwiazGrupeKontrahenta(string nazwa);

    /// <summary>
    /// Wyczyść cache
    /// </summary>
    void WyczyscCache();
}
