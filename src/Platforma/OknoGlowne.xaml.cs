/*
 * Drives the program from one window. On load it connects through ISferaService, and only when
 * that succeeds does it load the database names that label the field catalog and the export lists.
 * Import reads an .xlsx file into rows, shows them and passes them to IImporterSystemu. Export
 * sends the chosen fields, filters and records to IExportDanychService. The catalog is read again
 * on each use with the current _nazwy. Most button actions run through Pokaz, which turns an
 * exception into a message box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using SubiektGTTools.Application.Services;
using SubiektGTTools.Core;
using SubiektGTTools.Domain.Models;
using SubiektTools.Core.Interfaces;

namespace SubiektGTTools.Platforma;

/// <summary>
/// Okno główne: połączenie ze Sferą przy otwarciu, import z arkusza, wybór dokumentu, eksport,
/// odświeżenie pamięci i pomoc. Każdy przycisk woła wprost jedną z usług systemu.
/// </summary>
public partial class OknoGlowne : Window
{
    private readonly ProfilAplikacji _profil;
    private readonly ISferaService _sfera;
    private readonly IImporterSystemu _importer;
    private readonly IExtendedFieldsService _polaRozszerzone;
    private readonly IKatalogPol _katalog;
    private readonly IExportDanychService _eksport;
    private readonly IPomocSystemu _pomoc;
    /// <summary>Nazwy cen i pól własnych z bazy; Brak do czasu połączenia.</summary>
    private NazwyZBazy _nazwy = NazwyZBazy.Brak;

    public OknoGlowne(ProfilAplikacji profil, ISferaService sfera, IImporterSystemu importer,
        IExtendedFieldsService polaRozszerzone, IKatalogPol katalog, IExportDanychService eksport, IPomocSystemu pomoc)
    {
        _profil = profil;
        _sfera = sfera;
        _importer = importer;
        _polaRozszerzone = polaRozszerzone;
        _katalog = katalog;
        _eksport = eksport;
        _pomoc = pomoc;
        // Styl przycisków przed InitializeComponent, żeby objął wszystkie przyciski okna.
        var przycisk = new Style(typeof(Button));
        przycisk.Setters.Add(new Setter(BackgroundProperty, Pedzel(profil.KolorAkcentu)));
        Resources[typeof(Button)] = przycisk;
        InitializeComponent();

        Title = profil.Nazwa;
        NaglowekTekst.Text = profil.NaglowekOkna;
        Naglowek.Background = Pedzel(profil.KolorNaglowka);
        OpisTekst.Text = profil.Opis;
    }

    /// <summary>
    /// Profile colours are strings that WPF's BrushConverter reads, such as "#FF336699" or a named
    /// colour. A string it cannot read throws while the window is being built.
    /// </summary>
    private static Brush Pedzel(string kolor) => (Brush)new BrushConverter().ConvertFromString(kolor)!;

    /// <summary>
    /// Index 1 means customers. Any other index, including -1 with nothing selected, means
    /// products.
    /// </summary>
    private TypImportu TypEksportuWybrany => TypEksportu.SelectedIndex == 1 ? TypImportu.Kontrahenci : TypImportu.Towary;

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // On failure _nazwy stays Brak and the export field and group lists are left unfilled.
        if (await _sfera.ConnectAsync())
        {
            StatusTekst.Text = $"Baza: {_sfera.NazwaBazy}   Operator: {_sfera.Operator}   NIP: {_sfera.Nip}";
            await WczytajSlownikiAsync();
        }
        else
        {
            StatusTekst.Text = $"Brak połączenia: {_sfera.LastError} {_profil.Wskazowka}";
        }
    }

    /// <summary>
    /// Pola rozszerzone towarów i kontrahentów oraz nazwy z bazy, które opisują katalog pól; potem
    /// lista pól i grup eksportu.
    /// </summary>
    private async Task WczytajSlownikiAsync()
    {
        await _polaRozszerzone.ZaladujDlaTowaruAsync();
        await _polaRozszerzone.ZaladujDlaKontrahentaAsync();
        _nazwy = await _polaRozszerzone.WczytajNazwyAsync();
        // The export lists are rebuilt last, after _nazwy is set, because their labels come from
        // it.
        await OdswiezEksportAsync();
    }

    private async Task OdswiezEksportAsync()
    {
        var typ = TypEksportuWybrany;
        // Only catalog fields the export service supports are offered, so the export list can be
        // shorter than the import catalog.
        PolaEksportu.ItemsSource = _katalog.Pola(typ, _nazwy).Where(p => _eksport.ObslugujePole(p.Pole)).ToList();
        // An entry with Id 0 is put first and selected, and Filtry turns Id 0 into no group
        // filter. The record list is cleared because it belonged to the previous type.
        Grupa.ItemsSource = (await _eksport.PobierzGrupyAsync(typ)).Prepend(new GrupaItem { Id = 0, Nazwa = "(wszystkie)" }).ToList();
        Grupa.SelectedIndex = 0;
        Rekordy.ItemsSource = null;
    }

    private async void OnTypEksportuChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips the call when the selection changes before the window has loaded, which is before
        // the connection and before the names are read.
        if (IsLoaded) await Pokaz(OdswiezEksportAsync);
    }

    private async void OnWyczyscPamiecClick(object sender, RoutedEventArgs e)
    {
        // Both caches are cleared first, then the names and lists are loaded again from the
        // database.
        _importer.WyczyscPamiec();
        _polaRozszerzone.Wyczysc();
        await Pokaz(WczytajSlownikiAsync);
    }

    private void OnPomocClick(object sender, RoutedEventArgs e) => _pomoc.Pokaz(this);

    private void OnSzukajDokumentowClick(object sender, RoutedEventArgs e) => Pokaz(() =>
    {
        var fraza = FrazaDokumentu.Text.Trim();
        Dokumenty.ItemsSource = fraza.Length == 0 ? _importer.OstatnieDokumenty() : _importer.SzukajDokumentow(fraza);
        return Task.CompletedTask;
    });

    private void OnImportujClick(object sender, RoutedEventArgs e)
    {
        var dokument = Dokumenty.SelectedItem as DokumentInfo;
        // Index 3 is document items (0 is products, 1 customers, 2 kit components). The document
        // is checked before the file dialog, so the user is not asked for a file in vain.
        if (RodzajImportu.SelectedIndex == 3 && dokument is null)
        {
            MessageBox.Show(this, "Wybierz dokument, do którego mają trafić pozycje.", Title);
            return;
        }
        var okno = new OpenFileDialog { Filter = "Arkusz Excel (*.xlsx)|*.xlsx" };
        if (okno.ShowDialog(this) != true) return;

        Pokaz(() =>
        {
            // The combo index is cast straight to KluczImportu, so the combo items must stay in
            // the order of the enum members.
            var klucz = (KluczImportu)KluczWybor.SelectedIndex;
            var zachowanie = Istniejace.SelectedIndex == 1 ? IstniejacyRekordZachowanie.PomijWiersz : IstniejacyRekordZachowanie.Aktualizuj;
            var zakladajNowe = ZakladajNowe.IsChecked == true;
            var opcje = new CleanupOptions(UsunCechyTowarow.IsChecked == true, UsunZdjeciaTowarow.IsChecked == true,
                UsunKodyKreskowe.IsChecked == true, UsunSkladnikiKompletu.IsChecked == true, UsunJednostkiMiar.IsChecked == true,
                ZastapKodyDodatkowe.IsChecked == true, UsunCechyKlientow.IsChecked == true, UsunTelefonyKlientow.IsChecked == true);

            // Kit and document-item sheets take their columns from ProcessedRecord properties by
            // prefix and have no extended fields. Document items also accept the three product
            // identifiers.
            var wiersze = RodzajImportu.SelectedIndex switch
            {
                0 => ArkuszImportu.Wczytaj(okno.FileName, _katalog.Pola(TypImportu.Towary, _nazwy), _polaRozszerzone.Pola),
                1 => ArkuszImportu.Wczytaj(okno.FileName, _katalog.Pola(TypImportu.Kontrahenci, _nazwy), _polaRozszerzone.PolaKontrahenci),
                2 => ArkuszImportu.Wczytaj(okno.FileName, ArkuszImportu.PolaRekordu("sk_"), []),
                _ => ArkuszImportu.Wczytaj(okno.FileName, ArkuszImportu.PolaRekordu("ob_", "tw_Symbol", "tw_PodstKodKresk", "tw_Id"), []),
            };
            // Rows are bound before importing. The refresh in finally shows the results written so
            // far even when an importer throws, and the exception then reaches Pokaz.
            Wyniki.ItemsSource = wiersze;
            try
            {
                switch (RodzajImportu.SelectedIndex)
                {
                    case 0: foreach (var w in wiersze) _importer.ImportujTowar(w.Rekord, klucz, zachowanie, opcje, zakladajNowe); break;
                    case 1: foreach (var w in wiersze) _importer.ImportujKontrahenta(w.Rekord, klucz, zachowanie, opcje, zakladajNowe); break;
                    case 2: foreach (var w in wiersze) _importer.DodajSkladnikKompletu(w.Rekord); break;
                    default: DodajPozycje(dokument!, wiersze.Select(w => w.Rekord).ToList(), klucz); break;
                }
            }
            finally
            {
                Wyniki.Items.Refresh();
            }
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Najpierw lista towarów, których baza nie zna (z pytaniem, czy iść dalej), potem pozycje.
    /// </summary>
    private void DodajPozycje(DokumentInfo dokument, List<ProcessedRecord> pozycje, KluczImportu klucz)
    {
        // The key follows KluczImportu: for ITowar a tw_Id of 0 gives null, and OfType drops
        // nulls. So rows with tw_Id 15 and 0 check only "15". Any other key value uses the symbol.
        var klucze = pozycje.Select(p => klucz switch
        {
            KluczImportu.Kod => p.tw_PodstKodKresk,
            KluczImportu.ITowar => p.tw_Id > 0 ? p.tw_Id.ToString() : null,
            _ => p.tw_Symbol
        }).OfType<string>();
        var brakujace = _importer.ZnajdzNieistniejaceTowary(klucze, klucz);
        // Answering No adds nothing. Answering Yes passes the full list, unknown products
        // included, to DodajPozycjeDokumentu.
        if (brakujace.Count > 0 && MessageBox.Show(this,
                $"Tych towarów nie ma w bazie: {string.Join(", ", brakujace)}.\nDodać pozostałe pozycje?",
                Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            return;
        _importer.DodajPozycjeDokumentu(dokument.Id, pozycje, klucz);
    }

    /// <summary>
    /// Text filters go as typed; a group is sent only when its Id is above zero.
    /// </summary>
    private ExportDbFilters Filtry() => new()
    {
        Sku = FiltrSymbol.Text,
        EanNip = FiltrEanNip.Text,
        Nazwa = FiltrNazwa.Text,
        GrupaId = Grupa.SelectedItem is GrupaItem { Id: > 0 } g ? g.Id : null
    };

    private async void OnPokazRekordyClick(object sender, RoutedEventArgs e)
        => await Pokaz(async () => Rekordy.ItemsSource = await _eksport.PobierzRekordyAsync(TypEksportuWybrany, Filtry()));

    private async void OnEksportujClick(object sender, RoutedEventArgs e)
    {
        var okno = new SaveFileDialog { Filter = "Arkusz Excel (*.xlsx)|*.xlsx|CSV (*.csv)|*.csv" };
        if (okno.ShowDialog(this) != true) return;
        // With no field selected, every field in the list is exported. With no record selected, an
        // empty id list is passed.
        var pola = (PolaEksportu.SelectedItems.Count > 0 ? PolaEksportu.SelectedItems : PolaEksportu.Items).Cast<SubiektField>().ToList();
        var ids = Rekordy.SelectedItems.Cast<EksportRekordVM>().Select(r => r.Id).ToList();
        // The format follows the extension regardless of case, so "dane.CSV" gives Csv and any
        // other name gives Xlsx.
        var format = okno.FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? ExportFormat.Csv : ExportFormat.Xlsx;
        await Pokaz(async () =>
        {
            await _eksport.EksportujAsync(TypEksportuWybrany, pola, okno.FileName, format, Filtry(), ids);
            MessageBox.Show(this, $"Zapisano {okno.FileName}.", Title);
        });
    }

    /// <summary>Wyjątek z wywołania usługi pokazuje się użytkownikowi, nie znika.</summary>
    private async Task Pokaz(Func<Task> akcja)
    {
        // Only the exception message is shown. The confirmation in OnEksportujClick appears only
        // when the export finished without an exception.
        try { await akcja(); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error); }
    }
}
