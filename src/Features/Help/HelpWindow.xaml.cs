/*
 * Shows two read-only help tables of FieldHelpItem rows, one for Towar and one for Kontrahent,
 * each grouped under its Category text and narrowed by its own search box. The constructor builds
 * each list once from a static builder and wraps it in the WPF default collection view. It adds
 * grouping by Category to that view and binds it to a list control, so the search handlers change
 * the same view object the list shows. Each search handler either replaces its view's Filter with
 * a case-insensitive substring test over four text properties, or removes the filter when the
 * trimmed query is empty. The two tables share no state, and closing the window saves nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SubiektGTTools.Features.Help;

public partial class HelpWindow : Window
{
    /// <summary>
    /// Backing rows for the Towar table. The constructor fills it once, and nothing in this class
    /// adds or removes rows afterwards, so only a Filter change makes the view re-evaluate them.
    /// </summary>
    private readonly List<FieldHelpItem> _towarFields;
    /// <summary>
    /// Default view over _towarFields, which TowarFieldsList displays. Grouping and filtering are
    /// set on this view, not on the list, so hidden rows stay in _towarFields and reappear as soon
    /// as the filter is cleared.
    /// </summary>
    private readonly ICollectionView _towarView;
    /// <summary>
    /// Backing rows for the Kontrahent table, filled once in the constructor. It is a separate list
    /// instance from _towarFields, which is what gives it a separate default view.
    /// </summary>
    private readonly List<FieldHelpItem> _kontrahentFields;
    /// <summary>
    /// Default view over _kontrahentFields, shown by KontrahentFieldsList.
    /// OnKontrahentSearchChanged sets its Filter, and OnTowarSearchChanged never touches it, so
    /// each table keeps its own search state.
    /// </summary>
    private readonly ICollectionView _kontrahentView;

    /// <summary>
    /// Fills both tables with the same four steps: build the rows, get the default view, group it
    /// by Category, and assign it as ItemsSource. The two tables do not depend on each other, so
    /// their order here does not matter. Within one table, the order does matter, because the view
    /// must exist before it is grouped and bound.
    /// </summary>
    public HelpWindow()
    {
        // Must run first. It loads the XAML and assigns the named elements such as TowarFieldsList
        // and KontrahentFieldsList, which would still be null if ItemsSource were set before this
        // call.
        InitializeComponent();

        // Each call to the builder returns a new list, so every HelpWindow instance gets its own
        // rows.
        _towarFields = BuildTowarFields();
        // GetDefaultView returns the view WPF keeps for this particular collection instance.
        // Because that same object is bound as ItemsSource below, setting Filter on _towarView
        // later changes what the list displays without any rebinding.
        _towarView = CollectionViewSource.GetDefaultView(_towarFields);
        // Groups rows by their exact Category string. No sort description is added, so rows keep
        // the builder's order within each group. A row whose Category differs by even one
        // character, such as a trailing space, ends up under its own separate group header instead
        // of joining its neighbours.
        _towarView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        // Binds the grouped view, not the raw list. The search handler then only swaps Filter on
        // this object, and the grouping set above stays in force while rows are filtered in and
        // out.
        TowarFieldsList.ItemsSource = _towarView;

        // Same sequence as for Towar, applied to an independent list and view, so a search in one
        // table never hides rows in the other.
        _kontrahentFields = BuildKontrahentFields();
        // A distinct list instance yields a distinct default view. If both tables were bound to
        // one list, their Filter and GroupDescriptions would be shared.
        _kontrahentView = CollectionViewSource.GetDefaultView(_kontrahentFields);
        // Grouping uses the Kontrahent Category strings as they stand. For example, every row
        // whose Category is exactly "Adres dostawy" goes under one header, in the order those rows
        // appear in the builder.
        _kontrahentView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        // After this line both list controls show grouped, unfiltered views until the first text
        // change in a search box.
        KontrahentFieldsList.ItemsSource = _kontrahentView;
    }

    /// <summary>
    /// Closes the window without any checks. The window holds only help data built in memory, so no
    /// state has to be saved or confirmed first.
    /// </summary>
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Rebuilds the Towar filter from the current search text on each text change. The sender and
    /// event args are ignored, and TowarSearchBox is read directly, so the result depends only on
    /// that box's current text.
    /// </summary>
    private void OnTowarSearchChanged(object sender, TextChangedEventArgs e)
    {
        // Folds null to empty and trims outer whitespace. A query of only spaces therefore counts
        // as empty, and "  gtu " searches for "gtu".
        var q = (TowarSearchBox.Text ?? string.Empty).Trim();
        // An empty query is handled separately. The reason is that every string contains the empty
        // string, so a filter built from it would keep every row while still costing a full scan.
        if (q.Length == 0)
        {
            // Setting Filter to null shows every row again and restores any groups that were
            // hidden because all their rows were filtered out.
            _towarView.Filter = null;
            return;
        }

        // Creates a new lambda on each change that captures this call's q, replacing rather than
        // combining with the previous one, so only the latest text applies. Assigning Filter makes
        // the view re-test every row, so each keystroke scans the whole list once. Groups left
        // with no matching rows are not displayed.
        _towarView.Filter = obj =>
        {
            // Hides anything that is not a FieldHelpItem. Every element the builder creates is
            // one, so in practice this serves as the typed cast needed before the four properties
            // can be read.
            if (obj is not FieldHelpItem item) return false;
            // Keeps a row if any of Name, Sql, Description or Category contains q, comparing
            // ordinally and ignoring case. For example, "gtu" keeps the OznaczenieJpkVat row
            // through its description "GTU_01,GTU_03". By contrast, "Pole3" does not keep the row
            // named "Pole1..Pole8", because neither its Name "Pole1..Pole8" nor its Sql
            // "tw_Pole1..tw_Pole8" contains that exact substring. Each row in the builders sets
            // all four properties to string literals.
            return item.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                   || item.Sql.Contains(q, StringComparison.OrdinalIgnoreCase)
                   || item.Description.Contains(q, StringComparison.OrdinalIgnoreCase)
                   || item.Category.Contains(q, StringComparison.OrdinalIgnoreCase);
        };
    }

    /// <summary>
    /// Counterpart of OnTowarSearchChanged for the Kontrahent table. It reads only
    /// KontrahentSearchBox and writes only _kontrahentView, so typing here leaves the Towar filter
    /// as it was.
    /// </summary>
    private void OnKontrahentSearchChanged(object sender, TextChangedEventArgs e)
    {
        // Null becomes empty and outer whitespace is removed, exactly as for the Towar box, so
        // whitespace-only input clears the filter.
        var q = (KontrahentSearchBox.Text ?? string.Empty).Trim();
        // An empty query is not turned into a filter, since an empty substring would match every
        // row anyway.
        if (q.Length == 0)
        {
            // Clearing Filter brings back all Kontrahent rows and every group header.
            _kontrahentView.Filter = null;
            return;
        }

        // Replaces any earlier Kontrahent filter with one bound to this q. Assigning it refreshes
        // _kontrahentView at once, testing each row in builder order.
        _kontrahentView.Filter = obj =>
        {
            // Anything that is not a FieldHelpItem is hidden, and the cast gives typed access to
            // the four properties tested next.
            if (obj is not FieldHelpItem item) return false;
            // The ordinal, case-insensitive comparison does not equate letters with and without
            // Polish diacritics. Typing "miejscowosc" misses the Name "Miejscowość" but still
            // keeps that row through its Sql "adr_Miejscowosc". Typing "ean" keeps the NIP row
            // through its description "kolumna Ean". Typing "adres" keeps every row in both
            // address groups, because their Category text contains it.
            return item.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                   || item.Sql.Contains(q, StringComparison.OrdinalIgnoreCase)
                   || item.Description.Contains(q, StringComparison.OrdinalIgnoreCase)
                   || item.Category.Contains(q, StringComparison.OrdinalIgnoreCase);
        };
    }

    /// <summary>
    /// Returns the Kontrahent help rows in display order. The Category text alone decides grouping,
    /// so rows meant for one group must repeat an identical Category string. Some rows, such as
    /// "Pole1..Pole8" and the dynamic-fields row, describe several columns in one entry, so a
    /// search has to match their combined Name, Sql or Description text rather than a single column
    /// name.
    /// </summary>
    private static List<FieldHelpItem> BuildKontrahentFields()
    {
        // The collection expression is built into a new List<FieldHelpItem> on every call. This
        // gives each window fresh rows and therefore its own default view, independent of any
        // other instance.
        return
        [
            // ----- Identyfikacja i klucze importu -----
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Symbol",                 Sql = "adr_Symbol",                    Description = "Symbol kontrahenta — klucz biznesowy. Maks. 20 znaków. Klucz importu." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Nazwa",                  Sql = "adr_Nazwa",                     Description = "Nazwa skrócona (do 51 zn.) i pełna (do 255 zn.) — ustawia obie naraz." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "NazwaPelna",              Sql = "adr_NazwaPelna",                Description = "Tylko pełna nazwa (do 255 zn.) — nie zmienia nazwy skróconej." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "NIP",                     Sql = "adr_Nip",                       Description = "NIP kontrahenta. Klucz importu (kolumna Ean w kreatorze)." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "REGON",                   Sql = "adr_Regon",                     Description = "REGON kontrahenta." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "PESEL (właściciela)",     Sql = "adr_PESEL",                     Description = "PESEL właściciela firmy → WlascicielPesel." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Typ",                     Sql = "knt_Typ",                       Description = "1=odbiorca, 2=dostawca, 3=oba. Akceptuje też 'odbiorca'/'dostawca'/'oba'." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Aktywny",                 Sql = "knt_Aktywny",                   Description = "TAK/1=aktywny, NIE/0=nieaktywny. Puste = nie zmieniaj." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Potencjalny",             Sql = "knt_Potencjalny",               Description = "Kontrahent potencjalny (nie ma jeszcze transakcji)." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Grupa",                   Sql = "knt_GrupaNazwa",                Description = "Nazwa grupy kontrahentów (musi istnieć w sl_GrupaKh). Lookup po nazwie." },
            new FieldHelpItem { Category = "Identyfikacja i klucze importu", Name = "Lokalizacja",             Sql = "knt_Lokalizacja",               Description = "Lokalizacja siedziby (tekst, współrzędne lub adres)." },

            // ----- Adres główny -----
            new FieldHelpItem { Category = "Adres główny",                  Name = "Miejscowość",              Sql = "adr_Miejscowosc",               Description = "Miejscowość (maks. 40 znaków)." },
            new FieldHelpItem { Category = "Adres główny",                  Name = "Ulica",                    Sql = "adr_Ulica",                     Description = "Ulica (maks. 60 znaków)." },
            new FieldHelpItem { Category = "Adres główny",                  Name = "NrDomu",                   Sql = "adr_NrDomu",                    Description = "Numer domu." },
            new FieldHelpItem { Category = "Adres główny",                  Name = "NrLokalu",                 Sql = "adr_NrLokalu",                  Description = "Numer lokalu." },
            new FieldHelpItem { Category = "Adres główny",                  Name = "KodPocztowy",              Sql = "adr_KodPocztowy",               Description = "Kod pocztowy (np. 00-001)." },
            new FieldHelpItem { Category = "Adres główny",                  Name = "Województwo",              Sql = "adr_Wojewodztwo",               Description = "Województwo — identyfikator z sl_Wojewodztwo. Wymaga ID (nie obsługuje nazwy)." },

            // ----- Adres dostawy -----
            new FieldHelpItem { Category = "Adres dostawy",                 Name = "AdrDostNazwa",             Sql = "knt_AdrDostNazwa",              Description = "Nazwa z zakładki Adresy (adres dostawy)." },
            new FieldHelpItem { Category = "Adres dostawy",                 Name = "AdrDostMiejscowosc",       Sql = "knt_AdrDostMiejscowosc",        Description = "Miejscowość adresu dostawy." },
            new FieldHelpItem { Category = "Adres dostawy",                 Name = "AdrDostUlica",             Sql = "knt_AdrDostUlica",              Description = "Ulica adresu dostawy." },
            new FieldHelpItem { Category = "Adres dostawy",                 Name = "AdrDostKodPocztowy",       Sql = "knt_AdrDostKodPocztowy",        Description = "Kod pocztowy adresu dostawy." },
            new FieldHelpItem { Category = "Adres dostawy",                 Name = "AdrDostNrDomu",            Sql = "knt_AdrDostNrDomu",             Description = "Numer domu adresu dostawy." },
            new FieldHelpItem { Category = "Adres dostawy",                 Name = "AdrDostNrLokalu",          Sql = "knt_AdrDostNrLokalu",           Description = "Numer lokalu adresu dostawy." },

            // ----- Kontakt -----
            new FieldHelpItem { Category = "Kontakt",                       Name = "Telefon",                  Sql = "adr_Telefon",                   Description = "Telefon (dodawany do kolekcji Telefony, maks. 35 zn.)." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "Email",                    Sql = "adr_Email",                     Description = "Adres email (maks. 255 zn.)." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "WWW",                      Sql = "knt_WWW",                       Description = "Adres strony internetowej." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "GaduGadu",                 Sql = "knt_GaduGadu",                  Description = "Numer Gadu-Gadu." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "Skype",                    Sql = "knt_Skype",                     Description = "Nazwa Skype." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "OsobaImie",                Sql = "adr_Imie",                      Description = "Imię kontrahenta-osoby → OsobaImie." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "OsobaNazwisko",            Sql = "adr_Nazwisko",                  Description = "Nazwisko kontrahenta-osoby → OsobaNazwisko." },
            new FieldHelpItem { Category = "Kontakt",                       Name = "Uwagi",                    Sql = "knt_Uwagi",                     Description = "Uwagi w kartotece kontrahenta." },

            // ----- Cechy logiczne -----
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "CzynnyPodatnikVAT",        Sql = "knt_CzynnyPodatnikVAT",         Description = "Czy kontrahent jest czynnym podatnikiem VAT." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "OdbiorcaDetaliczny",       Sql = "knt_OdbiorcaDetaliczny",        Description = "Czy kontrahent jest odbiorcą detalicznym." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "MetodaKasowa",             Sql = "knt_MetodaKasowa",              Description = "Czy kontrahent rozlicza VAT metodą kasową." },

            // ----- Finansowe i handlowe -----
            new FieldHelpItem { Category = "Finansowe i handlowe",          Name = "FormaPlatnosci",           Sql = "adr_formaplatnosci",            Description = "Forma płatności — wymaga ID ze słownika (nie obsługuje nazwy w tej wersji)." },
            new FieldHelpItem { Category = "Finansowe i handlowe",          Name = "TerminPlatnosci",          Sql = "adr_terminplatnosci",           Description = "Termin płatności — wymaga ID ze słownika (nie obsługuje nazwy w tej wersji)." },
            new FieldHelpItem { Category = "Finansowe i handlowe",          Name = "NazwaRachunku",            Sql = "adr_rachunek_nazwa",            Description = "Nazwa rachunku bankowego." },
            new FieldHelpItem { Category = "Finansowe i handlowe",          Name = "NumerRachunku",            Sql = "adr_rachunek_numer",            Description = "Numer rachunku bankowego (dodawany do kolekcji Rachunki)." },

            // ----- CRM i zgody -----
            new FieldHelpItem { Category = "CRM i zgody",                   Name = "Flaga",                    Sql = "knt_FlagaNazwa",                Description = "Nazwa flagi własnej kontrahenta." },
            new FieldHelpItem { Category = "CRM i zgody",                   Name = "FlagaKomentarz",           Sql = "knt_FlagaKomentarz",            Description = "Komentarz flagi kontrahenta." },
            new FieldHelpItem { Category = "CRM i zgody",                   Name = "CrmZgodaEmail",            Sql = "knt_CrmZgodaEmail",             Description = "Zgoda na otrzymywanie poczty elektronicznej." },
            new FieldHelpItem { Category = "CRM i zgody",                   Name = "CrmZgodaMarketing",        Sql = "knt_CrmZgodaMarketing",         Description = "Zgoda na przetwarzanie danych marketingowych." },
            new FieldHelpItem { Category = "CRM i zgody",                   Name = "CrmZgodaOsobowe",          Sql = "knt_CrmZgodaOsobowe",           Description = "Zgoda na przetwarzanie danych osobowych." },

            // ----- Pola własne Pole1-8 -----
            new FieldHelpItem { Category = "Pola własne (Pole1-8)",         Name = "Pole1..Pole8",             Sql = "knt_Pole1..knt_Pole8",          Description = "8 pól własnych kontrahenta (do 50 zn.). Magiczne: USUŃ/CLEAR/DELETE/RESET/NULL = wyczyść." },

            // ----- Pola rozszerzone (dynamiczne) -----
            new FieldHelpItem { Category = "Pola rozszerzone (dynamiczne)", Name = "(dynamiczne, ikona 📋)",   Sql = "pw_Pole / pw_Dane",             Description = "Definiowane w Subiekcie: Konfiguracja → Pola własne. Lista wczytywana z pw_Pole (pwp_TypObiektu = -12 dla Kontrahent). Pusta wartość NIE czyści — użyj magicznej wartości." }
        ];
    }

    /// <summary>
    /// Returns the Towar help rows in display order, grouped later by their Category text. Rows
    /// whose Sql is "—" can in practice be found only through Name, Description or Category, since
    /// a query rarely contains that dash. Rows combining several names with " / " or ".." match
    /// only the literal combined text.
    /// </summary>
    private static List<FieldHelpItem> BuildTowarFields()
    {
        // Several Names here also appear in the Kontrahent list, such as Symbol, Nazwa, Aktywny,
        // Grupa, Uwagi, WWW, Flaga and Pole1..Pole8. They do not clash, because each list has its
        // own view, its own grouping and its own search box.
        return
        [
            // ----- Identyfikacja -----
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "Symbol",                   Sql = "tw_Symbol",                     Description = "Symbol towaru — klucz biznesowy. Maks. 20 znaków." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "Nazwa",                    Sql = "tw_Nazwa",                      Description = "Nazwa towaru. Maks. 50 znaków." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "Rodzaj",                   Sql = "tw_Rodzaj",                     Description = "1=towar, 2=usługa, 4=opakowanie zwrotne, 8=komplet, 16=opłata. Tylko przy tworzeniu nowej kartoteki." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "KodKreskowyPodstawowy",    Sql = "tw_PodstKodKresk",              Description = "EAN podstawowy. Pusta komórka = nie zmieniaj. Wpisz NULL/USUŃ/CLEAR/DELETE/RESET aby wyczyścić." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "KodKreskowyDodatkowy",     Sql = "tw_KodyDodatkowe",              Description = "Dodatkowe kody kreskowe, kilka w jednej komórce (po przecinku lub średniku). Domyślnie dopisywane do istniejących, bez duplikatów. Opcja „Dodatkowe kody z pliku zastępują dotychczasowe” podmienia je. NULL/USUŃ = usuń wszystkie dodatkowe kody. Pusta komórka = nie zmieniaj." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "PLU",                      Sql = "tw_PLU",                        Description = "Kod PLU dla kas fiskalnych." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "NazwaDlaUF",               Sql = "tw_UrzNazwa",                   Description = "Nazwa towaru dla urządzenia fiskalnego (maks. 50 znaków)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "PKWiU",                    Sql = "tw_PKWiU",                      Description = "Kod klasyfikacji PKWiU." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "SWW",                      Sql = "tw_SWW",                        Description = "Kod klasyfikacji SWW." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "ISBN",                     Sql = "tw_isbn",                       Description = "Kod ISBN (książki)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "BLOZ_7",                   Sql = "tw_bloz_7",                     Description = "Kod BLOZ 7-znakowy (farmacja)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "BLOZ_12",                  Sql = "tw_bloz_12",                    Description = "Kod BLOZ 12-znakowy (farmacja)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "KodUProducenta",           Sql = "tw_KodUProducenta",             Description = "Identyfikator towaru u producenta." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "SymbolUDostawcy",          Sql = "tw_DostSymbol",                 Description = "Symbol towaru używany u podstawowego dostawcy." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "Opis",                     Sql = "tw_Opis",                       Description = "Krótki opis (maks. 255 znaków)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "Charakterystyka",          Sql = "tw_Charakter",                  Description = "Pełna charakterystyka w formacie HTML (długi tekst)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "Uwagi",                    Sql = "tw_Uwagi",                      Description = "Uwagi do towaru (maks. 255 znaków)." },
            new FieldHelpItem { Category = "Identyfikacja",                 Name = "WWW",                      Sql = "tw_WWW",                        Description = "Adres strony WWW towaru." },

            // ----- Cechy logiczne -----
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "Aktywny",                  Sql = "tw_Zablokowany",                Description = "TAK/1 = aktywny, NIE/0 = nieaktywny. Brak kolumny lub pusta komórka = nie zmieniaj. Towaru na stanie magazynowym Subiekt nie pozwala wyłączyć. Eksport zapisuje tę kolumnę tak samo (1 = aktywny)." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "CenaOtwarta",              Sql = "tw_CenaOtwarta",                Description = "Cena otwarta na kasie fiskalnej." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "DoSerwisuAukcyjnego",      Sql = "tw_SerwisAukcyjny",             Description = "Przeznaczony do serwisów aukcyjnych." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "DoSklepuInternetowego",    Sql = "tw_SklepInternet",              Description = "Przeznaczony do sklepu internetowego." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "DoSprzedazyMobilnej",      Sql = "tw_SprzedazMobilna",            Description = "Przeznaczony do sprzedaży mobilnej." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "KontrolaTerminu",          Sql = "tw_KontrolaTW",                 Description = "Czy kontrolować termin ważności dostaw." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "ObjetyMechanizmemPP",      Sql = "tw_MechanizmPodzielonejPlatnosci", Description = "Mechanizm podzielonej płatności (split payment) — wpływa na wydruki." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "ObjetyOdwrotnymObciazeniem", Sql = "tw_OdwrotneObciazenie",       Description = "Odwrotne obciążenie VAT dla czynnych podatników." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "ObrotMarza",               Sql = "tw_ObrotMarza",                 Description = "Towar w obrocie VAT marża." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "PodlegaAkcyzie",           Sql = "tw_Akcyza",                     Description = "Towar podlega akcyzie." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "ZaznaczajPodlegaAkcyzie",  Sql = "tw_AkcyzaZaznacz",              Description = "Czy domyślnie zaznaczać Podlega Akcyzie na dokumentach." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "SprzedazPrzezWartosc",     Sql = "tw_PrzezWartosc",               Description = "Towar sprzedawany przez podanie wartości (nie ilości)." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "Wazony",                   Sql = "tw_WagaEtykiet",                Description = "Towar do ważenia na wadze etykietującej." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "VatZakJakPrzySp",          Sql = "tw_JakPrzySp",                  Description = "VAT zakupu = VAT sprzedaży." },
            new FieldHelpItem { Category = "Cechy logiczne (1/0/TAK/NIE)",  Name = "DniWaznosci",              Sql = "tw_DniWaznosc",                 Description = "Liczba dni ważności dla każdej dostawy." },

            // ----- Lookupy -----
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Producent",             Sql = "tw_IdProducenta",               Description = "Wpisz symbol kontrahenta. Musi istnieć i być odblokowany. SQL → kh_Symbol → kh_Id." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Dostawca",              Sql = "tw_IdPodstDostawca",            Description = "Symbol kontrahenta — podstawowy dostawca." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "FunduszPromocji",       Sql = "tw_IdFundPromocji",             Description = "Symbol funduszu promocji rolno-spożywczych." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Grupa",                 Sql = "tw_IdGrupa",                    Description = "Nazwa grupy. Jeśli nie istnieje — zostanie automatycznie utworzona." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Model",                 Sql = "—",                              Description = "Nazwa modelu. Auto-tworzony jeśli nowy." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Cecha",                 Sql = "—",                              Description = "Nazwa cechy. Auto-tworzona. Można podać kilka po przecinku — kolekcja TwCechy." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "KrajPochodzeniaIntrastat", Sql = "tw_IdKrajuPochodzenia",        Description = "Kod (PL, DE) lub nazwa kraju z słownika sl_KrajPochodzenia." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "SprzedazVat",           Sql = "tw_IdVatSp",                    Description = "Symbol stawki VAT (np. 23, 8, zw, np)." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "ZakupVat",              Sql = "tw_IdVatZak",                   Description = "Symbol stawki VAT przy zakupie." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Rabat",                 Sql = "tw_IdRabat",                    Description = "Nazwa rabatu z kartoteki rabatów (sl_Rabat)." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "KodWyrobuAkcyzowego",   Sql = "tw_IdKoduWyrobuAkcyzowego",     Description = "Wartość ze słownika sl_KodWyrobuAkcyzowego (musi być aktywna)." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "OpakowanieZwrotne",     Sql = "tw_IdOpakowanie",               Description = "Symbol towaru-opakowania zwrotnego." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "Flaga",                 Sql = "fl_Wartosc.flw_IdFlagi",        Description = "Nazwa flagi własnej (z fl_Flaga). Komentarz w kolumnie FlagaKomentarz." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "FlagaKomentarz",        Sql = "fl_Wartosc.flw_Komentarz",      Description = "Komentarz do flagi. Zapisywany razem z flagą." },
            new FieldHelpItem { Category = "Lookupy (rozwiązywane do ID)",     Name = "OznaczenieJpkVat",      Sql = "tw_GrupaJpkVat",                Description = "Kody GTU rozdzielone przecinkiem (np. \"GTU_01,GTU_03\"). Przeliczane na maskę bitową." },

            // ----- Ceny i jednostki miary -----
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "CenaKartotekowa",          Sql = "—",                              Description = "Cena bazowa (atrybut Sfery, nie kolumna SQL)." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "CenaNetto1..10 / CenaBrutto1..10", Sql = "tc_Cena (tc__TowCena)", Description = "Ceny z cennika. Identyfikacja po numerze cennika." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "JednostkaMiary",           Sql = "tw_JednMiary",                  Description = "Podstawowa j.m. (maks. 10 znaków)." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "SprzedazJm",               Sql = "tw_JednMiarySprz",              Description = "J.m. używana przy sprzedaży." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "ZakupJm",                  Sql = "tw_JednMiaryZak",               Description = "J.m. używana przy zakupie." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "SprzedazJmInna",           Sql = "tw_JMSprzInna",                 Description = "Flaga: j.m. sprzedaży inna niż podstawowa." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "ZakupJmInna",              Sql = "tw_JMZakInna",                  Description = "Flaga: j.m. zakupu inna niż podstawowa." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "DodatkowaJm + Przelicznik + Porownawcza", Sql = "tm_Miara (tw_Miary)", Description = "Dodatkowe jednostki miary z zakładki Miary." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "StanMin",                  Sql = "tw_StanMin",                    Description = "Stan minimalny." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "StanMaks",                 Sql = "tw_StanMaks",                   Description = "Stan maksymalny." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "StanMinJm",                Sql = "tw_JednStanMin",                Description = "J.m. stanu minimalnego." },
            new FieldHelpItem { Category = "Ceny i jednostki miary",        Name = "CzasDostawy",              Sql = "tw_CzasDostawy",                Description = "Średni czas dostawy w dniach." },

            // ----- Wymiary i masa -----
            new FieldHelpItem { Category = "Wymiary i masa",                Name = "MasaBrutto",               Sql = "tw_Masa",                       Description = "Masa brutto dla wybranej j.m." },
            new FieldHelpItem { Category = "Wymiary i masa",                Name = "MasaNetto",                Sql = "tw_MasaNetto",                  Description = "Masa netto dla wybranej j.m." },
            new FieldHelpItem { Category = "Wymiary i masa",                Name = "Objetosc",                 Sql = "tw_Objetosc",                   Description = "Objętość dla wybranej j.m." },
            new FieldHelpItem { Category = "Wymiary i masa",                Name = "Glebokosc",                Sql = "tw_Glebokosc",                  Description = "Głębokość. UWAGA: Sfera nie wystawia — ustawiane przez SQL UPDATE po zapisie." },
            new FieldHelpItem { Category = "Wymiary i masa",                Name = "Szerokosc",                Sql = "tw_Szerokosc",                  Description = "Szerokość. UWAGA: Sfera nie wystawia — ustawiane przez SQL UPDATE po zapisie." },
            new FieldHelpItem { Category = "Wymiary i masa",                Name = "Wysokosc",                 Sql = "tw_Wysokosc",                   Description = "Wysokość. UWAGA: Sfera nie wystawia — ustawiane przez SQL UPDATE po zapisie." },

            // ----- Pola własne -----
            new FieldHelpItem { Category = "Pola własne",                   Name = "Pole1..Pole8",             Sql = "tw_Pole1..tw_Pole8",            Description = "8 pól tekstowych po 50 znaków. Aby wyczyścić użyj USUŃ/CLEAR/DELETE/RESET/NULL." },

            // ----- Pola rozszerzone (dynamiczne) -----
            new FieldHelpItem { Category = "Pola rozszerzone",              Name = "(dynamiczne, ikona 📋)",   Sql = "pw_Pole / pw_Dane",             Description = "Definiowane w Subiekcie: Konfiguracja → Pola własne. Po połączeniu ze Sferą lista wczytywana z pw_Pole (pwp_TypObiektu = -14 dla Towar). Można mapować bez ograniczeń ilościowych. Pusta wartość NIE czyści — użyj magicznej wartości." },

            // ----- Import -----
            new FieldHelpItem { Category = "Import (kalkulacja cen z importu)", Name = "ImportCenaWaluta",   Sql = "—",                              Description = "Cena w walucie obcej (zakładka Import w kalkulacji cen)." },
            new FieldHelpItem { Category = "Import (kalkulacja cen z importu)", Name = "ImportWaluta",       Sql = "—",                              Description = "Symbol waluty (np. EUR, USD)." },
            new FieldHelpItem { Category = "Import (kalkulacja cen z importu)", Name = "ImportKurs",         Sql = "—",                              Description = "Kurs przeliczeniowy." },
            new FieldHelpItem { Category = "Import (kalkulacja cen z importu)", Name = "ImportCloProcent / ImportCloKwota", Sql = "—", Description = "Cło % lub kwotowe." },
            new FieldHelpItem { Category = "Import (kalkulacja cen z importu)", Name = "ImportPrzeliczBezCla / ImportPrzeliczZClem", Sql = "—", Description = "Flagi przeliczania ceny." },

            // ----- Akcyza i opłaty -----
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "KwotaAkcyzy",                            Sql = "tw_AkcyzaKwota",                          Description = "Kwota akcyzy za podstawową j.m." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "AkcyzaMarkaWyrobow",                        Sql = "tw_AkcyzaMarkaWyrobow",                    Description = "Marka wyrobów akcyzowych (maks. 350 znaków)." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "AkcyzaWielkoscProducenta",                Sql = "tw_AkcyzaWielkoscProducenta",              Description = "Wielkość producenta (maks. 15 znaków)." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "ZnakiAkcyzy",                             Sql = "tw_ZnakiAkcyzy",                           Description = "0 = nie, 1 = tak." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaPodlega",                      Sql = "tw_OplCukrowaPodlega",                     Description = "Czy towar podlega opłacie cukrowej." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaObj",                            Sql = "tw_OplCukrowaObj",                         Description = "Objętość napoju w litrach (dla podstawowej j.m.)." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaZawartoscCukru",                 Sql = "tw_OplCukrowaZawartoscCukru",              Description = "Zawartość cukru (g/100ml)." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaInneSlodzace",                   Sql = "tw_OplCukrowaInneSlodzace",                Description = "Czy zawiera inne substancje słodzące." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaSok",                            Sql = "tw_OplCukrowaSok",                         Description = "Czy zawiera minimum 20% soku." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaKofeinaPodlega",                 Sql = "tw_OplCukrowaKofeinaPodlega",              Description = "Czy zawiera kofeinę lub taurynę." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaKwota / Kofeina / Powyzej",      Sql = "tw_OplCukrowa*",                          Description = "Kwoty opłaty cukrowej (cukier do 5g, kofeina, cukier powyżej 5g)." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "OplCukrowaNapojWeglElektr",                 Sql = "tw_OplCukrowaNapojWeglElektr",             Description = "Czy napój węglowodanowo-elektrolityczny." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "PodlegaOplacieFunduszOchronyRolnictwa",     Sql = "tw_PodlegaOplacieNaFunduszOchronyRolnictwa", Description = "Towar podlega opłacie na FOR." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "ObjetySysKaucyjnym",                       Sql = "tw_ObjetySysKaucyjnym",                    Description = "Towar podlega systemowi kaucyjnemu." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "SKRodzajOpakowania",                       Sql = "tw_SKRodzajOpakowania",                    Description = "0=butelka szklana, 1=butelka PET, 2=puszka." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "SKOpakowanieZwracane",                    Sql = "tw_SKOpakowanieZwracane",                  Description = "Towar do zwrotu w trybie zwrotu kaucyjnego." },
            new FieldHelpItem { Category = "Akcyza i opłaty", Name = "SKIdOpakowania",                           Sql = "tw_SKIdOpakowania",                        Description = "Powiązane opakowanie kaucyjne (Id towaru-opakowania)." },

            // ----- Obrazki -----
            new FieldHelpItem { Category = "Obrazki", Name = "ZdjecieGlowne", Sql = "—", Description = "URL http(s) lub ścieżka do pliku (jpg/png/bmp). Ustawiane jako główne." },
            new FieldHelpItem { Category = "Obrazki", Name = "Zdjecie",       Sql = "—", Description = "Zdjęcia dodatkowe (kilka kolumn = kilka zdjęć w kolekcji TwZdjecia)." },

            // ----- Inne -----
            new FieldHelpItem { Category = "Pozostałe", Name = "Komunikat / KomunikatOd / KomunikatDokumenty", Sql = "tw_Komunikat / tw_KomunikatOd / tw_KomunikatDokumenty", Description = "Komunikat wyświetlany przy wstawianiu towaru na dokument." },
            new FieldHelpItem { Category = "Pozostałe", Name = "DodawalnyDoZW",                  Sql = "tw_DodawalnyDoZW",                          Description = "Czy można dodać do zwrotu detalicznego jako nową pozycję." },
            new FieldHelpItem { Category = "Pozostałe", Name = "WegielPodlegaOswiadczeniu",      Sql = "tw_WegielPodlegaOswiadczeniu",              Description = "Towar podlega oświadczeniu o pochodzeniu węgla." },
            new FieldHelpItem { Category = "Pozostałe", Name = "WegielOpisPochodzenia",          Sql = "tw_WegielOpisPochodzenia",                  Description = "Domyślny opis kraju/regionu pochodzenia węgla." },
            new FieldHelpItem { Category = "Pozostałe", Name = "UsunTowar",                      Sql = "tw_Usuniety",                               Description = "1/TAK powoduje logiczne usunięcie towaru z Subiekta." }
        ];
    }
}
