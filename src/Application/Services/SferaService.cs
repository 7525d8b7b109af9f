using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Data.SqlClient;
using Serilog;
using SubiektTools.Core.Interfaces;

namespace SubiektGTTools.Application.Services;

/// <summary>
/// Serwis integracji z InsERT GT Sfera przez COM API (InsERT.GT, InsERT.Subiekt).
/// Implementuje IGtSferaService — działa wyłącznie pod .NET + Windows,
/// gdzie zainstalowane jest InsERT GT Sfera.
/// </summary>
public class SferaService : IGtSferaService, ISferaService
{
    // COM typed as dynamic to avoid hard reference to InsERT.GT.dll
    private dynamic? _gt;
    private dynamic? _subiekt;
    private SqlConnection? _connection;

    public bool IsConnected => _connection?.State == System.Data.ConnectionState.Open && _subiekt != null;
    public string? NazwaBazy { get; private set; }
    public string? Operator { get; private set; }

    /// <summary>
    /// NIP podmiotu z konfiguracji Sfery (Subiekt.Podmiot.Nip).
    /// </summary>
    public string? Nip
    {
        get
        {
            if (_subiekt == null) return null;
            try
            {
                // GT.Subiekt.DanePodmiotu.Nip (InsERT GT 5.2+)
                try
                {
                    // Each source has its own try, so a member that a given GT version lacks falls
                    // through to the next source.
                    string nip = _subiekt.DanePodmiotu?.Nip?.ToString() ?? "";
                    // Separators are dropped, so "12-34 56" returns "123456".
                    if (!string.IsNullOrWhiteSpace(nip)) return DigitsOnly(nip);
                }
                catch { }
                // GT.Subiekt.Podmiot.Nip — starsze wersje
                try
                {
                    string nip = _subiekt.Podmiot?.Nip?.ToString() ?? "";
                    if (!string.IsNullOrWhiteSpace(nip)) return DigitsOnly(nip);
                }
                catch { }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Nie udało się pobrać NIP z podmiotu Sfery");
            }
            return null;
        }
    }

    /// <summary>
    /// Połączenie ADO.NET do bazy Sfery (bieżąca sesja COM SferaService).
    /// Null gdy niepołączony.
    /// </summary>
    public Microsoft.Data.SqlClient.SqlConnection? Connection => _connection;

    /// <summary>
    /// Obiekt COM GT.Subiekt — null gdy niepołączony. Używać ostrożnie.
    /// </summary>
    public object? Subiekt => _subiekt;

    /// <summary>
    /// Ostatni błąd połączenia z Sferą (komunikat wyjątku z Connect).
    /// </summary>
    public string? LastError { get; private set; }

    /// <summary>
    /// Connect runs synchronously on the caller's thread, and the returned task is already
    /// complete.
    /// </summary>
    public Task<bool> ConnectAsync() => Task.FromResult(Connect());

    public bool Connect()
    {
        // The early return prevents a second Uruchom while a session is open.
        if (IsConnected) return true;
        try
        {
            LoadSGT();

            _gt.Produkt = 1; // PRO_SFERA

            // 1 = SUBIEKT_GT, 256 = INICJACJA_NORMALNA (bez StartMode.Full)
            _subiekt = _gt.Uruchom(1, 256);

            if (_subiekt == null)
                throw new InvalidOperationException("Błąd uruchamiania InsERT.Subiekt");

            // GT.Baza.Polaczenie.ConnectionString — OLE DB format (InsERT.GT.dll COM)
            string oleDb = (string)_subiekt.Baza.Polaczenie.ConnectionString;

            // Parse OLE DB connection string, build SqlClient connection string
            string sqlClientStr = ConvertOleDbToSqlClient(oleDb);
            _connection = new SqlConnection(sqlClientStr);
            if (_connection.State != System.Data.ConnectionState.Open)
                _connection.Open();

            NazwaBazy = _subiekt.Baza.Nazwa?.ToString();
            Operator = _subiekt.Baza.Operator?.ToString();

            Log.Information("Połączono z Sferą. Baza: {NazwaBazy}, Operator: {Operator}", NazwaBazy, Operator);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Błąd podczas łączenia z Sferą");
            LastError = ex.Message;
            // A session already started is ended and the connection released, as in Disconnect,
            // before both fields are cleared so IsConnected reports false and the next Connect
            // starts over.
            try { _connection?.Dispose(); _subiekt?.Zakoncz(); }
            catch (Exception exZ) { Log.Warning(exZ, "Błąd podczas zamykania nieudanego połączenia"); }
            _subiekt = null;
            _connection = null;
            return false;
        }
    }

    public void Disconnect()
    {
        try
        {
            _connection?.Close();
            _subiekt?.Zakoncz();
        }
        catch (COMException ex)
        {
            Log.Warning(ex, "Błąd COM podczas rozłączania Sfery");
        }
        finally
        {
            // This runs even when Zakoncz throws a non-COM exception. _gt is kept, so a reconnect
            // reuses it.
            _connection = null;
            _subiekt = null;
            NazwaBazy = null;
            Operator = null;
        }
    }

    // ── Init GT DLL + Subiekt.xml ────────────────────────────────

    private void LoadSGT()
    {
        // InsERT.GT class is a COM object, not externally creatable via new InsERT.GT()
        // Use Type.GetTypeFromProgID + Activator
        if (_gt != null)
        {
            // An existing GT instance is reused, but the XML is read again on every Connect.
            TryLoadXml();
            return;
        }

        Type type = Type.GetTypeFromProgID("InsERT.GT")
            ?? throw new InvalidOperationException(
                "Nie znaleziono InsERT.GT COM. Sprawdź instalację InsERT GT.");
        _gt = Activator.CreateInstance(type)
            ?? throw new InvalidOperationException("Nie można utworzyć instancji InsERT.GT");
        TryLoadXml();
    }

    /// <summary>
    /// Convert GT OLE DB connection string to SqlClient format.
    /// OLE DB: "Data Source=SERVER;Initial Catalog=BASE;User ID=sa;Password=..."
    ///    or: "Provider=SQLOLEDB.1;Data Source=SERVER;Initial Catalog=BASE;..."
    /// SqlClient: "Server=SERVER;Database=BASE;Integrated Security=SSPI;..."
    /// </summary>
    private static string ConvertOleDbToSqlClient(string oleDb)
    {
        var oleDict = ParseKvPairs(oleDb);

        // A missing Data Source or Initial Catalog yields an empty value, so the failure only
        // shows when Open runs inside Connect's try.
        string server   = oleDict.TryGetValue("Data Source", out var ds) ? ds : "";
        string database = oleDict.TryGetValue("Initial Catalog", out var ic) ? ic : "";

        // Determine authentication — SSPI/Trusted_Connection first, then Extended Properties fallback
        bool trustedSql = false;
        if (oleDict.TryGetValue("Integrated Security", out var isVal) &&
            (isVal.Equals("SSPI", StringComparison.OrdinalIgnoreCase) ||
             isVal.Equals("True", StringComparison.OrdinalIgnoreCase) || isVal == "1"))
            trustedSql = true;

        // Extended Properties is read only when Integrated Security has not already selected
        // Windows authentication.
        if (!trustedSql && oleDict.TryGetValue("Extended Properties", out var extProps))
        {
            var extDict = ParseKvPairs(extProps);
            if (extDict.TryGetValue("Trusted_Connection", out var tc))
                trustedSql = tc.Equals("Yes", StringComparison.OrdinalIgnoreCase) || tc == "1";
        }

        bool hasSqlCreds = oleDict.ContainsKey("User ID") || oleDict.ContainsKey("UID");
        // With neither Integrated Security, Trusted_Connection nor User ID/UID present, Windows
        // authentication is used. For example, "Data Source=S;Initial Catalog=B" becomes
        // "Server=S;Database=B;Integrated Security=SSPI;TrustServerCertificate=True;".
        if (!trustedSql && !hasSqlCreds) trustedSql = true;

        var sb = new StringBuilder();
        sb.Append($"Server={server};Database={database};");

        if (trustedSql)
        {
            sb.Append("Integrated Security=SSPI;");
        }
        else
        {
            // User ID takes precedence over UID, and Password over PWD. A missing value becomes
            // empty.
            string uid = oleDict.TryGetValue("User ID", out var uidV) ? uidV
                : oleDict.GetValueOrDefault("UID", "");
            string pwd = oleDict.TryGetValue("Password", out var pwV) ? pwV
                : oleDict.GetValueOrDefault("PWD", "");
            sb.Append($"User ID={uid};Password={pwd};");
        }

        sb.Append("TrustServerCertificate=True;");

        // Only server, database and the authentication mode are logged, never the user or
        // password.
        Log.Debug("OLE DB → SqlClient: Server={Server}, Database={Database}, Integrated={Integrated}",
            server, database, trustedSql);
        return sb.ToString();
    }

    /// <summary>
    /// Parse a key=value; format string (used for both OLE DB and Extended Properties).
    /// Strips surrounding quotes from values.
    /// </summary>
    private static Dictionary<string, string> ParseKvPairs(string s)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in s.Split(';'))
        {
            int eq = pair.IndexOf('=');
            // Segments with no '=' or with '=' first are skipped, including the empty one left by
            // a trailing ';'.
            if (eq < 1) continue;
            string key = pair[..eq].Trim();
            string val = pair[(eq + 1)..].Trim().Trim('"');
            // Keys compare case-insensitively, and a repeated key keeps its last value.
            if (!string.IsNullOrEmpty(key)) dict[key] = val;
        }
        return dict;
    }
    private void TryLoadXml()
    {
        // The relative path resolves against the working directory, not the executable's folder.
        // If neither file exists, nothing is loaded and no error is raised.
        string xmlPath = ".\\Subiekt.xml";
        if (!File.Exists(xmlPath))
            xmlPath = @"C:\ProgramData\InsERT\InsERT GT\Subiekt.xml";
        if (File.Exists(xmlPath))
            _gt.Wczytaj(xmlPath);
    }

    internal static string DigitsOnly(string s) => new string(s.Where(char.IsDigit).ToArray());
}
