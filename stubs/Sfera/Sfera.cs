// Stand-in for the Sfera object model of Subiekt GT (not the real COM server): GT, Subiekt, the
// product, customer and document managers and their objects, with only the members the program
// calls. Objects keep what is set on them; Zapisz keeps a product or customer in its manager and
// writes it into the stand-in database (the SQLite file that the SQL Server stand-in serves).
using System.Dynamic;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;

namespace InsERT;

/// <summary>Obiekt Sfery: właściwości ustawione przez program zapamiętuje i oddaje.</summary>
public class ObiektSfery : DynamicObject
{
    internal readonly Dictionary<string, object?> Pola = new();

    public override bool TryGetMember(GetMemberBinder binder, out object? result) => Pola.TryGetValue(binder.Name, out result);

    public override bool TrySetMember(SetMemberBinder binder, object? value)
    {
        Pola[binder.Name] = value;
        return true;
    }

    internal T KopiujPolaDo<T>(T cel) where T : ObiektSfery
    {
        foreach (var (k, v) in Pola) cel.Pola[k] = v;
        return cel;
    }

    internal T Wartosc<T>(string nazwa) => Pola.TryGetValue(nazwa, out var v) && v is not null ? (T)Convert.ChangeType(v, typeof(T)) : default!;

    internal static COMException Wyjatek(string komunikat, uint kod) => new(komunikat, unchecked((int)kod));
}

/// <summary>Element kolekcji (kod kreskowy, cecha, miara, pozycja dokumentu…).</summary>
public class Element : ObiektSfery
{
    internal Kolekcja? Wlasciciel;

    public void Usun() => Wlasciciel!.Elementy.Remove(this);

    internal Element Kopia(Kolekcja wlasciciel) => KopiujPolaDo(new Element { Wlasciciel = wlasciciel });
}

/// <summary>
/// Kolekcja liczona od 1, jak w Sferze. Dodaj zapamiętuje swój argument pod nazwą klucza
/// (Kod, Id, Numer…). Podstawowy/Podstawowa to kod podstawowy (KodyKreskowe) i jednostka
/// podstawowa (Miary).
/// </summary>
public class Kolekcja(string klucz, Action<Element>? nowy = null)
{
    internal readonly List<Element> Elementy = [];

    public int Liczba => Elementy.Count;
    public string? Podstawowy { get; set; }
    public string? Podstawowa { get; set; }

    public Element Element(int numer) => Elementy[numer - 1];

    public Element Dodaj(object? wartosc = null)
    {
        var e = new Element { Wlasciciel = this };
        if (wartosc is not null) e.Pola[klucz] = wartosc;
        nowy?.Invoke(e);
        Elementy.Add(e);
        return e;
    }

    internal Kolekcja Kopia()
    {
        var k = new Kolekcja(klucz, nowy) { Podstawowy = Podstawowy, Podstawowa = Podstawowa };
        k.Elementy.AddRange(Elementy.Select(e => e.Kopia(k)));
        return k;
    }
}

/// <summary>Poziomy cen towaru; każdy poziom ma Id (numer kolumny ceny w bazie).</summary>
public class Ceny
{
    internal readonly List<Element> Poziomy = [];

    public int Liczba => Poziomy.Count;
    public Element this[int numer] => Poziomy[numer - 1];
}

/// <summary>Punkt wejścia Sfery (klasa COM "InsERT.GT").</summary>
public class GT
{
    private Subiekt? _subiekt;

    public int Produkt { get; set; }

    /// <summary>Ustawienia stand-inu: połączenie OLE DB, które Subiekt zgłasza, i plik jego bazy.</summary>
    public string PolaczenieOleDb { get; set; } = "";
    public string PlikBazy { get; set; } = "";
    public string NipPodmiotu { get; set; } = "";
    /// <summary>Identyfikatory poziomów cen, których używa Subiekt (Ceny[i].Id).</summary>
    public int[] PoziomyCen { get; set; } = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10];

    public void Wczytaj(string sciezka) { }

    /// <summary>
    /// Both arguments are ignored and every call returns the same Subiekt, while Sfera uses them to
    /// decide how Subiekt is started.
    /// </summary>
    public Subiekt Uruchom(int produkt, int tryb) => _subiekt ??= new Subiekt(this);

    internal SqliteConnection Baza()
    {
        var c = new SqliteConnection($"Data Source={PlikBazy};Pooling=False");
        c.Open();
        return c;
    }

    /// <summary>Pierwsza kolumna pierwszego wiersza zapytania z jednym parametrem @w.</summary>
    internal object? Skalar(string sql, object? wartosc)
    {
        using var baza = Baza();
        using var cmd = baza.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@w", wartosc);
        return cmd.ExecuteScalar();
    }
}

public class Subiekt
{
    internal Subiekt(GT gt)
    {
        var nazwa = gt.PolaczenieOleDb.Split(';').Select(p => p.Split('=', 2))
            .FirstOrDefault(p => p[0].Trim().Equals("Initial Catalog", StringComparison.OrdinalIgnoreCase))?[1];
        var polaczenie = new ObiektSfery { Pola = { ["ConnectionString"] = gt.PolaczenieOleDb } };
        // The operator is fixed in this stub, whereas Sfera reports the operator who logged in.
        Baza = new ObiektSfery { Pola = { ["Polaczenie"] = polaczenie, ["Nazwa"] = nazwa, ["Operator"] = "Szef" } };
        DanePodmiotu = new ObiektSfery { Pola = { ["Nip"] = gt.NipPodmiotu } };
        Towary = new Towary(gt);
        Kontrahenci = new Kontrahenci(gt);
        SuDokumentyManager = new SuDokumentyManager(gt);
    }

    public object Baza { get; }
    public object DanePodmiotu { get; }
    public Towary Towary { get; }
    public Kontrahenci Kontrahenci { get; }
    public SuDokumentyManager SuDokumentyManager { get; }

    /// <summary>
    /// Zakoncz does nothing in this stub; in Sfera it ends the running Subiekt.
    /// </summary>
    public void Zakoncz() { }
}

/// <summary>Towar lub kontrahent: Id nadaje pierwszy Zapisz.</summary>
public abstract class Kartoteka : ObiektSfery
{
    public int Id { get; internal set; }
    public Dictionary<string, object?> PoleWlasne { get; internal set; } = new();
    public Kolekcja Cechy { get; internal set; } = new("Id");

    public void Zamknij() { }

    /// <summary>Zapisany obiekt po Id albo po symbolu.</summary>
    internal static T? Szukaj<T>(Dictionary<int, T> zapisane, object klucz) where T : Kartoteka
        => klucz is string symbol
            ? zapisane.Values.FirstOrDefault(x => Equals(x.Pola.GetValueOrDefault("Symbol"), symbol))
            : zapisane.GetValueOrDefault(Convert.ToInt32(klucz));
}

public class Towar : Kartoteka
{
    private readonly Towary _towary;

    internal Towar(Towary towary, int rodzaj)
    {
        _towary = towary;
        Rodzaj = rodzaj;
        Pola["Aktywny"] = true;
        Pola["SprzedazVatId"] = 100001;
        foreach (var id in towary.Gt.PoziomyCen) Ceny.Poziomy.Add(new Element { Pola = { ["Id"] = id } });
        Skladniki = new Kolekcja("Symbol", e =>
        {
            // Składnikiem kompletu może być tylko towar, który jest w bazie.
            if ((long)towary.Gt.Skalar("SELECT COUNT(*) FROM tw__Towar WHERE tw_Symbol = @w", e.Pola["Symbol"])! == 0)
                throw ObiektSfery.Wyjatek("Nieznany towar.", 0x80070057);
        });
    }

    public int Rodzaj { get; }
    public Kolekcja KodyKreskowe { get; private set; } = new("Kod");
    public Kolekcja Miary { get; private set; } = new("Nazwa");
    public Ceny Ceny { get; private set; } = new();
    public Kolekcja Zdjecia { get; private set; } = new("Plik");
    public Kolekcja Skladniki { get; private set; }

    public void Zapisz() => _towary.Zapisz(this);

    internal Towar Kopia()
    {
        var t = new Towar(_towary, Rodzaj)
        {
            Id = Id, PoleWlasne = new(PoleWlasne), Cechy = Cechy.Kopia(), KodyKreskowe = KodyKreskowe.Kopia(),
            Miary = Miary.Kopia(), Zdjecia = Zdjecia.Kopia(), Skladniki = Skladniki.Kopia(), Ceny = new Ceny()
        };
        KopiujPolaDo(t);
        foreach (var p in Ceny.Poziomy) t.Ceny.Poziomy.Add(p.Kopia(null!));
        return t;
    }
}

/// <summary>Towary: Dodaj, Wczytaj(id lub symbol) i zapis do bazy.</summary>
public class Towary(GT gt)
{
    internal GT Gt => gt;
    private readonly Dictionary<int, Towar> _zapisane = new();

    /// <summary>Kolumny tw__Towar dla właściwości, które ustawia program.</summary>
    private static readonly Dictionary<string, string> Kolumny = new()
    {
        ["Symbol"] = "tw_Symbol", ["Nazwa"] = "tw_Nazwa", ["Opis"] = "tw_Opis", ["SymbolUDostawcy"] = "tw_DostSymbol",
        ["SprzedazVatId"] = "tw_IdVatSp", ["ZakupVatId"] = "tw_IdVatZak", ["GrupaId"] = "tw_IdGrupa",
        ["ProducentId"] = "tw_IdProducenta", ["DostawcaId"] = "tw_IdPodstDostawca", ["RabatId"] = "tw_IdRabat",
        ["WWW"] = "tw_WWW", ["Charakterystyka"] = "tw_Charakter", ["Uwagi"] = "tw_Uwagi",
        ["Pole1"] = "tw_Pole1", ["Pole2"] = "tw_Pole2", ["Pole3"] = "tw_Pole3", ["Pole4"] = "tw_Pole4",
        ["Pole5"] = "tw_Pole5", ["Pole6"] = "tw_Pole6", ["Pole7"] = "tw_Pole7", ["Pole8"] = "tw_Pole8",
        ["CenaOtwarta"] = "tw_CenaOtwarta", ["DoSerwisuAukcyjnego"] = "tw_SerwisAukcyjny",
        ["DoSklepuInternetowego"] = "tw_SklepInternet", ["DoSprzedazyMobilnej"] = "tw_SprzedazMobilna",
        ["KontrolaTerminu"] = "tw_KontrolaTW", ["MechanizmPodzielonejPlatnosci"] = "tw_MechanizmPodzielonejPlatnosci",
        ["TowarObjetyOO"] = "tw_OdwrotneObciazenie", ["ObrotMarza"] = "tw_ObrotMarza", ["PodlegaAkcyzie"] = "tw_Akcyza",
        ["ZaznaczajPodlegaAkcyzie"] = "tw_AkcyzaZaznacz", ["SprzedazPrzezWartosc"] = "tw_PrzezWartosc",
        ["VatZakJakPrzySp"] = "tw_JakPrzySp", ["Wazony"] = "tw_WagaEtykiet", ["CzasDostawy"] = "tw_CzasDostawy",
        ["DniWaznosci"] = "tw_DniWaznosc", ["PLU"] = "tw_PLU", ["KwotaAkcyzy"] = "tw_AkcyzaKwota", ["Masa"] = "tw_Masa",
        ["MasaNetto"] = "tw_MasaNetto", ["Objetosc"] = "tw_Objetosc", ["PKWiU"] = "tw_PKWiU", ["SWW"] = "tw_SWW",
        ["IntrastatKodWgCN"] = "tw_KodTowaru", ["StanMinJm"] = "tw_JednStanMin", ["OznaczenieJpkVat"] = "tw_GrupaJpkVat",
    };

    public Towar Dodaj(int rodzaj) => new(this, rodzaj);

    /// <summary>Zapisany towar po Id lub symbolu; nieznany — błąd jak w Sferze.</summary>
    public Towar Wczytaj(object klucz)
        => Kartoteka.Szukaj(_zapisane, klucz)?.Kopia() ?? throw ObiektSfery.Wyjatek($"Nie można wczytać towaru {klucz}.", 0x80020009);

    internal void Zapisz(Towar t)
    {
        using var baza = gt.Baza();
        if (t.Id == 0) t.Id = NastepneId(baza, "SELECT MAX(tw_Id) FROM tw__Towar", _zapisane.Keys);
        var wartosci = Kolumny.Where(k => t.Pola.ContainsKey(k.Key)).ToDictionary(k => k.Value, k => t.Pola[k.Key]);
        wartosci["tw_Id"] = t.Id;
        wartosci["tw_Rodzaj"] = t.Rodzaj;
        wartosci["tw_Zablokowany"] = !t.Wartosc<bool>("Aktywny");
        wartosci["tw_Usuniety"] = false;
        wartosci["tw_PodstKodKresk"] = t.KodyKreskowe.Podstawowy;
        wartosci["tw_JednMiary"] = t.Miary.Podstawowa;
        Zastap(baza, "tw__Towar", "tw_Id", t.Id, [wartosci]);

        var ceny = new Dictionary<string, object?> { ["tc_IdTowar"] = t.Id, ["tc_CenaNetto0"] = t.Pola.GetValueOrDefault("CenaKartotekowa") };
        foreach (var p in t.Ceny.Poziomy.Where(p => p.Wartosc<int>("Id") is >= 1 and <= 10))
            foreach (var (wlasciwosc, kolumna) in new[] { ("Netto", "tc_CenaNetto"), ("Brutto", "tc_CenaBrutto"), ("Zysk", "tc_Zysk"), ("Narzut", "tc_Narzut"), ("Marza", "tc_Marza") })
                ceny[kolumna + p.Wartosc<int>("Id")] = p.Pola.GetValueOrDefault(wlasciwosc);
        Zastap(baza, "tw_Cena", "tc_IdTowar", t.Id, [ceny]);
        Zastap(baza, "tw_KodKreskowy", "kk_IdTowar", t.Id,
            t.KodyKreskowe.Elementy.Select(e => new Dictionary<string, object?> { ["kk_IdTowar"] = t.Id, ["kk_Kod"] = e.Pola["Kod"] }));
        Zastap(baza, "tw_CechaTw", "cht_IdTowar", t.Id,
            t.Cechy.Elementy.Select(e => new Dictionary<string, object?> { ["cht_IdTowar"] = t.Id, ["cht_IdCecha"] = e.Pola["Id"] }));
        _zapisane[t.Id] = t.Kopia();
    }

    internal static int NastepneId(SqliteConnection baza, string sqlMax, IEnumerable<int> zapisane)
    {
        using var cmd = baza.CreateCommand();
        cmd.CommandText = sqlMax;
        var wBazie = cmd.ExecuteScalar() is long l ? (int)l : 0;
        return Math.Max(wBazie, zapisane.DefaultIfEmpty(0).Max()) + 1;
    }

    /// <summary>Usuwa wiersze obiektu z tabeli i wstawia podane (wartości jako parametry).</summary>
    internal static void Zastap(SqliteConnection baza, string tabela, string kolumnaId, int id, IEnumerable<Dictionary<string, object?>> wiersze)
    {
        using var usun = baza.CreateCommand();
        usun.CommandText = $"DELETE FROM {tabela} WHERE {kolumnaId} = @id";
        usun.Parameters.AddWithValue("@id", id);
        usun.ExecuteNonQuery();
        foreach (var wiersz in wiersze)
        {
            using var cmd = baza.CreateCommand();
            cmd.CommandText = $"INSERT INTO {tabela} ({string.Join(", ", wiersz.Keys)}) VALUES ({string.Join(", ", wiersz.Keys.Select(k => "@" + k))})";
            foreach (var (k, v) in wiersz) cmd.Parameters.AddWithValue("@" + k, v switch { null => DBNull.Value, decimal d => (double)d, _ => v });
            cmd.ExecuteNonQuery();
        }
    }
}

public class Kontrahent : Kartoteka
{
    private readonly Kontrahenci _kontrahenci;

    internal Kontrahent(Kontrahenci kontrahenci)
    {
        _kontrahenci = kontrahenci;
        Pola["Aktywny"] = true;
    }

    public Kolekcja Telefony { get; private set; } = new("Numer");
    public Kolekcja Rachunki { get; private set; } = new("Numer");

    public void Zapisz() => _kontrahenci.Zapisz(this);

    internal Kontrahent Kopia()
    {
        var k = new Kontrahent(_kontrahenci) { Id = Id, PoleWlasne = new(PoleWlasne), Cechy = Cechy.Kopia(), Telefony = Telefony.Kopia(), Rachunki = Rachunki.Kopia() };
        return KopiujPolaDo(k);
    }
}

/// <summary>Kontrahenci: Dodaj, Wczytaj(id lub symbol) i zapis do bazy z adresem głównym i dostawy.</summary>
public class Kontrahenci(GT gt)
{
    private readonly Dictionary<int, Kontrahent> _zapisane = new();

    private static readonly Dictionary<string, string> Kolumny = new()
    {
        ["Symbol"] = "kh_Symbol", ["REGON"] = "kh_REGON", ["Email"] = "kh_EMail", ["WWW"] = "kh_WWW", ["Uwagi"] = "kh_Uwagi",
        ["Lokalizacja"] = "kh_Lokalizacja", ["GaduGadu"] = "kh_GaduGadu", ["Skype"] = "kh_Skype", ["OsobaImie"] = "kh_Imie",
        ["OsobaNazwisko"] = "kh_Nazwisko", ["WlascicielPesel"] = "kh_PESEL", ["CzynnyPodatnikVAT"] = "kh_CzynnyPodatnikVAT",
        ["Potencjalny"] = "kh_Potencjalny", ["OdbiorcaDetaliczny"] = "kh_OdbDet", ["MetodaKasowa"] = "kh_MetodaKasowa",
        ["Typ"] = "kh_Rodzaj", ["GrupaId"] = "kh_IdGrupa", ["CrmZgodaEmail"] = "kh_ZgodaEMail",
        ["CrmZgodaMarketing"] = "kh_ZgodaMark", ["CrmZgodaOsobowe"] = "kh_ZgodaDO",
        ["Pole1"] = "kh_Pole1", ["Pole2"] = "kh_Pole2", ["Pole3"] = "kh_Pole3", ["Pole4"] = "kh_Pole4",
        ["Pole5"] = "kh_Pole5", ["Pole6"] = "kh_Pole6", ["Pole7"] = "kh_Pole7", ["Pole8"] = "kh_Pole8",
    };

    /// <summary>Adres główny (typ 1) i adres dostawy (typ 11): kolumny adr__Ewid.</summary>
    private static readonly Dictionary<string, string> AdresGlowny = new()
    {
        ["Nazwa"] = "adr_Nazwa", ["NazwaPelna"] = "adr_NazwaPelna", ["NIP"] = "adr_NIP", ["Miejscowosc"] = "adr_Miejscowosc",
        ["Ulica"] = "adr_Ulica", ["KodPocztowy"] = "adr_Kod", ["NrDomu"] = "adr_NrDomu", ["NrLokalu"] = "adr_NrLokalu",
    };

    private static readonly Dictionary<string, string> AdresDostawy = new()
    {
        ["AdrDostNazwa"] = "adr_Nazwa", ["AdrDostMiejscowosc"] = "adr_Miejscowosc", ["AdrDostUlica"] = "adr_Ulica",
        ["AdrDostKodPocztowy"] = "adr_Kod", ["AdrDostNrDomu"] = "adr_NrDomu", ["AdrDostNrLokalu"] = "adr_NrLokalu",
    };

    public Kontrahent Dodaj() => new(this);

    public Kontrahent Wczytaj(object klucz)
        => Kartoteka.Szukaj(_zapisane, klucz)?.Kopia() ?? throw ObiektSfery.Wyjatek($"Nie można wczytać kontrahenta {klucz}.", 0x80020009);

    internal void Zapisz(Kontrahent k)
    {
        using var baza = gt.Baza();
        if (k.Id == 0) k.Id = Towary.NastepneId(baza, "SELECT MAX(kh_Id) FROM kh__Kontrahent", _zapisane.Keys);

        // Rachunek z poprzedniego zapisu (domyślny w wierszu kontrahenta) jest zastępowany pierwszym z kolekcji.
        using (var usun = baza.CreateCommand())
        {
            usun.CommandText = "DELETE FROM rb__RachBankowy WHERE rb_Id = (SELECT kh_DomyslnyRachBankowyId FROM kh__Kontrahent WHERE kh_Id = @id)";
            usun.Parameters.AddWithValue("@id", k.Id);
            usun.ExecuteNonQuery();
        }
        int? rachunekId = null;
        if (k.Rachunki.Elementy.FirstOrDefault() is { } rachunek)
        {
            using var cmd = baza.CreateCommand();
            cmd.CommandText = "INSERT INTO rb__RachBankowy (rb_Nazwa, rb_Numer) VALUES (@nazwa, @numer); SELECT last_insert_rowid()";
            cmd.Parameters.AddWithValue("@nazwa", rachunek.Pola.GetValueOrDefault("Nazwa") ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@numer", rachunek.Pola.GetValueOrDefault("Numer") ?? DBNull.Value);
            rachunekId = (int)(long)cmd.ExecuteScalar()!;
        }

        var wiersz = Kolumny.Where(p => k.Pola.ContainsKey(p.Key)).ToDictionary(p => p.Value, p => k.Pola[p.Key]);
        wiersz["kh_Id"] = k.Id;
        wiersz["kh_Zablokowany"] = !k.Wartosc<bool>("Aktywny");
        wiersz["kh_Jednorazowy"] = false;
        wiersz["kh_DomyslnyRachBankowyId"] = rachunekId;
        Towary.Zastap(baza, "kh__Kontrahent", "kh_Id", k.Id, [wiersz]);

        var glowny = AdresGlowny.Where(p => k.Pola.ContainsKey(p.Key)).ToDictionary(p => p.Value, p => k.Pola[p.Key]);
        glowny["adr_TypAdresu"] = 1;
        glowny["adr_Telefon"] = k.Telefony.Elementy.FirstOrDefault()?.Pola["Numer"];
        var dostawy = AdresDostawy.Where(p => k.Pola.ContainsKey(p.Key)).ToDictionary(p => p.Value, p => k.Pola[p.Key]);
        dostawy["adr_TypAdresu"] = 11;
        foreach (var adres in new[] { glowny, dostawy }) adres["adr_IdObiektu"] = k.Id;
        Towary.Zastap(baza, "adr__Ewid", "adr_IdObiektu", k.Id, dostawy.Count > 2 ? [glowny, dostawy] : [glowny]);
        _zapisane[k.Id] = k.Kopia();
    }
}

/// <summary>Dokument otwarty do dopisania pozycji.</summary>
public class Dokument
{
    private readonly SuDokumentyManager _manager;
    private readonly int _id;

    internal Dokument(SuDokumentyManager manager, int id, GT gt)
    {
        _manager = manager;
        _id = id;
        Pozycje = new Kolekcja("TowarId", e =>
        {
            // Nowa pozycja: ilość 1 i stawka VAT sprzedaży towaru.
            e.Pola["VatId"] = gt.Skalar("SELECT tw_IdVatSp FROM tw__Towar WHERE tw_Id = @w", e.Pola["TowarId"]) is long vat
                ? (int)vat : throw ObiektSfery.Wyjatek("Nieznany towar.", 0x80070057);
            e.Pola["IloscJm"] = 1m;
        });
        foreach (var p in manager.ZapisanePozycje(id)) Pozycje.Elementy.Add(p.Kopia(Pozycje));
    }

    public Kolekcja Pozycje { get; }

    /// <summary>Subiekt nie zapisze dokumentu z pozycją o ilości zerowej lub ujemnej.</summary>
    public void Zapisz()
    {
        if (Pozycje.Elementy.Any(p => Convert.ToDecimal(p.Pola["IloscJm"]) <= 0))
            throw ObiektSfery.Wyjatek("Ilość pozycji musi być większa od zera.", 0x80004005);
        _manager.Zapisane[_id] = Pozycje.Elementy.Select(p => p.Kopia(null!)).ToList();
    }

    public void Zamknij() { }
}

/// <summary>Dokumenty tworzy Subiekt: otwiera się każdy, który jest w dok__Dokument.</summary>
public class SuDokumentyManager(GT gt)
{
    internal readonly Dictionary<int, List<Element>> Zapisane = new();

    public Dokument WczytajDokument(int id)
    {
        if ((long)gt.Skalar("SELECT COUNT(*) FROM dok__Dokument WHERE dok_Id = @w", id)! == 0)
            throw ObiektSfery.Wyjatek($"Nie można wczytać dokumentu {id}.", 0x80020009);
        return new Dokument(this, id, gt);
    }

    /// <summary>Pozycje dokumentu po ostatnim Zapisz.</summary>
    public IReadOnlyList<Element> ZapisanePozycje(int id) => Zapisane.GetValueOrDefault(id) ?? [];
}
