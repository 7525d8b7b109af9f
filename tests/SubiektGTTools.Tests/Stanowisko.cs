using System.Reflection;
using Dapper;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Gt;
using SubiektGTTools.Infrastructure.Sfera;

namespace SubiektGTTools.Tests;

/// <summary>
/// Pomocnik testów (nie część programu): świeża baza ze schema.sql, stand-in SQL Server nad nią,
/// stand-in Sfery wstawiony do SferaService w miejsce aktywacji COM, potem Connect() i usługi
/// złożone jak w App.RejestrujSystem.
/// </summary>
public sealed class Stanowisko : IDisposable
{
    public string PlikBazy { get; } = Path.Combine(Path.GetTempPath(), $"subiekt-{Guid.NewGuid():N}.db");
    public SerwerTds Serwer { get; }
    public InsERT.GT Gt { get; }
    public SferaService Sfera { get; } = new();
    public ExtendedFieldsService PolaRozszerzone { get; }
    public LookupService Slowniki { get; }
    public ImporterGt Importer { get; }

    public Stanowisko(Action<InsERT.GT>? ustaw = null)
    {
        using (var baza = Baza()) baza.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        Serwer = new SerwerTds(PlikBazy);
        Gt = new InsERT.GT
        {
            PlikBazy = PlikBazy,
            NipPodmiotu = "123-456-32-18",
            PolaczenieOleDb = $"Provider=SQLOLEDB.1;Data Source=127.0.0.1,{Serwer.Port};Initial Catalog=Firma;User ID=sa;Password=x"
        };
        ustaw?.Invoke(Gt);
        WstawGt(Sfera, Gt);
        Assert.True(Sfera.Connect(), Sfera.LastError);

        PolaRozszerzone = new ExtendedFieldsService(Sfera);
        Slowniki = new LookupService(Sfera);
        Importer = new ImporterGt(Sfera,
            new TowaryImporter(Sfera, Slowniki, PolaRozszerzone),
            new KontrahenciImporter(Sfera, Slowniki, PolaRozszerzone),
            new DokumentyImporter(Sfera),
            new SkladnikiImporter(),
            Slowniki);
    }

    /// <summary>Stand-in Sfery w polu _gt usługi, w miejsce aktywacji COM, której Linux nie ma.</summary>
    public static void WstawGt(SferaService sfera, InsERT.GT gt)
        => typeof(SferaService).GetField("_gt", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(sfera, gt);

    /// <summary>Bezpośredni dostęp do pliku bazy, do danych testu.</summary>
    public SqliteConnection Baza()
    {
        var c = new SqliteConnection($"Data Source={PlikBazy};Pooling=False");
        c.Open();
        return c;
    }

    /// <summary>Obiekt Subiekt stand-inu Sfery, ten sam, którego używa SferaService.</summary>
    public dynamic Subiekt => Gt.Uruchom(1, 256);

    /// <summary>Towar zapisany przez Sferę (jak istniejący w Subiekcie); zwraca jego Id.</summary>
    public int Towar(string symbol, int rodzaj = 1, Action<dynamic>? ustaw = null)
    {
        var t = Subiekt.Towary.Dodaj(rodzaj);
        t.Symbol = symbol;
        ustaw?.Invoke(t);
        t.Zapisz();
        return t.Id;
    }

    /// <summary>Kontrahent zapisany przez Sferę; zwraca jego Id.</summary>
    public int Kontrahent(string symbol, Action<dynamic>? ustaw = null)
    {
        var k = Subiekt.Kontrahenci.Dodaj();
        k.Symbol = symbol;
        ustaw?.Invoke(k);
        k.Zapisz();
        return k.Id;
    }

    public T Skalar<T>(string sql, object? param = null)
    {
        using var baza = Baza();
        return baza.ExecuteScalar<T>(sql, param)!;
    }

    public void Sql(string sql, object? param = null)
    {
        using var baza = Baza();
        baza.Execute(sql, param);
    }

    public void Dispose()
    {
        Sfera.Disconnect();
        Serwer.Dispose();
    }
}
