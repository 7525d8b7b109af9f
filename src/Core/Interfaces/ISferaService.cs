namespace SubiektTools.Core.Interfaces;

/// <summary>
/// Połączenie ze Sferą widziane przez okno programu: stan, dane bazy i ostatni błąd.
/// </summary>
public interface ISferaService
{
    bool IsConnected { get; }
    string? NazwaBazy { get; }
    string? Operator { get; }
    string? Nip { get; }
    string? LastError { get; }
    Task<bool> ConnectAsync();
    void Disconnect();
}
