-- Stand-in for the Subiekt GT database (not its real schema): the tables and columns that the
-- program's SQL names, with SQL Server type names, so the TDS stand-in types result columns as
-- SQL Server would; text compares without letter case, as under a CI collation. Created empty;
-- tests and the Sfera stand-in fill it.
CREATE TABLE tw__Towar (
    tw_Id int PRIMARY KEY, tw_Rodzaj int, tw_Symbol nvarchar(20) COLLATE NOCASE, tw_Nazwa nvarchar(50) COLLATE NOCASE, tw_Opis nvarchar(255) COLLATE NOCASE,
    tw_JednMiary nvarchar(10) COLLATE NOCASE, tw_JednMiarySprz nvarchar(10) COLLATE NOCASE, tw_JednMiaryZak nvarchar(10) COLLATE NOCASE, tw_JednStanMin nvarchar(10) COLLATE NOCASE,
    tw_DostSymbol nvarchar(20) COLLATE NOCASE, tw_UrzNazwa nvarchar(50) COLLATE NOCASE, tw_PodstKodKresk nvarchar(20) COLLATE NOCASE, tw_StanMin money,
    tw_IdGrupa int, tw_IdVatSp int, tw_IdVatZak int, tw_IdRabat int, tw_IdProducenta int, tw_IdPodstDostawca int,
    tw_Pole1 nvarchar(50) COLLATE NOCASE, tw_Pole2 nvarchar(50) COLLATE NOCASE, tw_Pole3 nvarchar(50) COLLATE NOCASE, tw_Pole4 nvarchar(50) COLLATE NOCASE, tw_Pole5 nvarchar(50) COLLATE NOCASE, tw_Pole6 nvarchar(50) COLLATE NOCASE, tw_Pole7 nvarchar(50) COLLATE NOCASE, tw_Pole8 nvarchar(50) COLLATE NOCASE,
    tw_Uwagi nvarchar(255) COLLATE NOCASE, tw_WWW nvarchar(255) COLLATE NOCASE, tw_Charakter nvarchar(4000) COLLATE NOCASE, tw_DomyslnaKategoria int,
    tw_OplCukrowaPodlega bit, tw_OplCukrowaObj money, tw_OplCukrowaZawartoscCukru money, tw_OplCukrowaInneSlodzace bit,
    tw_OplCukrowaSok bit, tw_OplCukrowaKwota money, tw_OplCukrowaKofeinaPodlega bit, tw_OplCukrowaKofeinaKwota money,
    tw_Zablokowany bit, tw_CenaOtwarta bit, tw_SerwisAukcyjny bit, tw_SklepInternet bit, tw_SprzedazMobilna bit,
    tw_KontrolaTW bit, tw_MechanizmPodzielonejPlatnosci bit, tw_OdwrotneObciazenie bit, tw_ObrotMarza bit,
    tw_Akcyza bit, tw_AkcyzaZaznacz bit, tw_PrzezWartosc bit, tw_JakPrzySp bit, tw_WagaEtykiet bit,
    tw_CzasDostawy int, tw_DniWaznosc int, tw_PLU int, tw_AkcyzaKwota money, tw_Masa money, tw_MasaNetto money,
    tw_Objetosc money, tw_PKWiU nvarchar(20) COLLATE NOCASE, tw_SWW nvarchar(20) COLLATE NOCASE, tw_KodTowaru nvarchar(20) COLLATE NOCASE, tw_GrupaJpkVat int,
    tw_Usuniety bit);
CREATE TABLE tw_Cena (
    tc_IdTowar int PRIMARY KEY,
    tc_CenaNetto0 money, tc_CenaBrutto0 money,
    tc_CenaNetto1 money, tc_CenaBrutto1 money,
    tc_CenaNetto2 money, tc_CenaBrutto2 money,
    tc_CenaNetto3 money, tc_CenaBrutto3 money,
    tc_CenaNetto4 money, tc_CenaBrutto4 money,
    tc_CenaNetto5 money, tc_CenaBrutto5 money,
    tc_CenaNetto6 money, tc_CenaBrutto6 money,
    tc_CenaNetto7 money, tc_CenaBrutto7 money,
    tc_CenaNetto8 money, tc_CenaBrutto8 money,
    tc_CenaNetto9 money, tc_CenaBrutto9 money,
    tc_CenaNetto10 money, tc_CenaBrutto10 money,
    tc_Zysk1 money, tc_Narzut1 money, tc_Marza1 money,
    tc_Zysk2 money, tc_Narzut2 money, tc_Marza2 money,
    tc_Zysk3 money, tc_Narzut3 money, tc_Marza3 money,
    tc_Zysk4 money, tc_Narzut4 money, tc_Marza4 money,
    tc_Zysk5 money, tc_Narzut5 money, tc_Marza5 money,
    tc_Zysk6 money, tc_Narzut6 money, tc_Marza6 money,
    tc_Zysk7 money, tc_Narzut7 money, tc_Marza7 money,
    tc_Zysk8 money, tc_Narzut8 money, tc_Marza8 money,
    tc_Zysk9 money, tc_Narzut9 money, tc_Marza9 money,
    tc_Zysk10 money, tc_Narzut10 money, tc_Marza10 money);
CREATE TABLE tw_KodKreskowy (kk_Id INTEGER PRIMARY KEY, kk_IdTowar int, kk_Kod nvarchar(20) COLLATE NOCASE);
CREATE TABLE tw_CechaTw (cht_IdTowar int, cht_IdCecha int);
CREATE TABLE sl_CechaTw (ctw_Id int PRIMARY KEY, ctw_Nazwa nvarchar(50) COLLATE NOCASE);
CREATE TABLE sl_GrupaTw (grt_Id int PRIMARY KEY, grt_Nazwa nvarchar(50) COLLATE NOCASE, grt_NrAnalityka nvarchar(5) COLLATE NOCASE);
CREATE TABLE sl_StawkaVAT (vat_Id int PRIMARY KEY, vat_Nazwa nvarchar(50) COLLATE NOCASE, vat_Stawka money, vat_Symbol nvarchar(5) COLLATE NOCASE,
    vat_CzySystemowa bit, vat_StawkaZagraniczna bit, vat_CzyWidoczna bit, vat_Pozycja int, vat_IdPanstwo int);
CREATE TABLE sl_Rabat (rt_Id int PRIMARY KEY, rt_Nazwa nvarchar(50) COLLATE NOCASE, rt_Procent money);
CREATE TABLE sl_KrajPochodzenia (krp_Id int PRIMARY KEY, krp_Kod nvarchar(3) COLLATE NOCASE, krp_Nazwa nvarchar(50) COLLATE NOCASE);
CREATE TABLE sl_ModelTw (mdt_Id int PRIMARY KEY, mdt_Nazwa nvarchar(50) COLLATE NOCASE);
CREATE TABLE sl_KodWyrobuAkcyzowego (slkwa_Id int PRIMARY KEY, slkwa_Wartosc nvarchar(20) COLLATE NOCASE, slkwa_Aktywna bit);
CREATE TABLE kh__Kontrahent (
    kh_Id int PRIMARY KEY, kh_Symbol nvarchar(20) COLLATE NOCASE, kh_Zablokowany bit, kh_Jednorazowy bit, kh_Rodzaj int, kh_IdGrupa int,
    kh_Imie nvarchar(20) COLLATE NOCASE, kh_Nazwisko nvarchar(51) COLLATE NOCASE, kh_REGON nvarchar(20) COLLATE NOCASE, kh_PESEL nvarchar(11) COLLATE NOCASE, kh_EMail nvarchar(255) COLLATE NOCASE,
    kh_WWW nvarchar(255) COLLATE NOCASE, kh_Uwagi nvarchar(4000) COLLATE NOCASE, kh_Lokalizacja nvarchar(255) COLLATE NOCASE, kh_GaduGadu nvarchar(50) COLLATE NOCASE, kh_Skype nvarchar(50) COLLATE NOCASE,
    kh_CzynnyPodatnikVAT bit, kh_Potencjalny bit, kh_OdbDet bit, kh_MetodaKasowa bit,
    kh_Pole1 nvarchar(50) COLLATE NOCASE, kh_Pole2 nvarchar(50) COLLATE NOCASE, kh_Pole3 nvarchar(50) COLLATE NOCASE, kh_Pole4 nvarchar(50) COLLATE NOCASE, kh_Pole5 nvarchar(50) COLLATE NOCASE, kh_Pole6 nvarchar(50) COLLATE NOCASE, kh_Pole7 nvarchar(50) COLLATE NOCASE, kh_Pole8 nvarchar(50) COLLATE NOCASE,
    kh_ZgodaEMail bit, kh_ZgodaMark bit, kh_ZgodaDO bit, kh_IdFormaP int, kh_DomyslnyRachBankowyId int);
CREATE TABLE adr__Ewid (
    adr_Id INTEGER PRIMARY KEY, adr_IdObiektu int, adr_TypAdresu int, adr_Nazwa nvarchar(51) COLLATE NOCASE, adr_NazwaPelna nvarchar(255) COLLATE NOCASE,
    adr_NIP nvarchar(20) COLLATE NOCASE, adr_Telefon nvarchar(35) COLLATE NOCASE, adr_Miejscowosc nvarchar(40) COLLATE NOCASE, adr_Ulica nvarchar(60) COLLATE NOCASE, adr_Kod nvarchar(8) COLLATE NOCASE,
    adr_NrDomu nvarchar(10) COLLATE NOCASE, adr_NrLokalu nvarchar(10) COLLATE NOCASE, adr_IdWojewodztwo int);
CREATE TABLE sl_GrupaKh (grk_Id int PRIMARY KEY, grk_Nazwa nvarchar(50) COLLATE NOCASE);
CREATE TABLE sl_Wojewodztwo (woj_Id int PRIMARY KEY, woj_Nazwa nvarchar(50) COLLATE NOCASE);
CREATE TABLE sl_FormaPlatnosci (fp_Id int PRIMARY KEY, fp_Nazwa nvarchar(50) COLLATE NOCASE, fp_Termin int);
CREATE TABLE rb__RachBankowy (rb_Id INTEGER PRIMARY KEY, rb_Nazwa nvarchar(50) COLLATE NOCASE, rb_Numer nvarchar(50) COLLATE NOCASE);
CREATE TABLE tw_Parametr (twp_Id int PRIMARY KEY, twp_NazwaCeny1 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny2 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny3 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny4 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny5 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny6 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny7 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny8 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny9 nvarchar(50) COLLATE NOCASE, twp_NazwaCeny10 nvarchar(50) COLLATE NOCASE,
    twp_Nazwa1 nvarchar(50) COLLATE NOCASE, twp_Nazwa2 nvarchar(50) COLLATE NOCASE, twp_Nazwa3 nvarchar(50) COLLATE NOCASE, twp_Nazwa4 nvarchar(50) COLLATE NOCASE, twp_Nazwa5 nvarchar(50) COLLATE NOCASE, twp_Nazwa6 nvarchar(50) COLLATE NOCASE, twp_Nazwa7 nvarchar(50) COLLATE NOCASE, twp_Nazwa8 nvarchar(50) COLLATE NOCASE);
CREATE TABLE kh_ParametrG (khp_Nazwa1 nvarchar(50) COLLATE NOCASE, khp_Nazwa2 nvarchar(50) COLLATE NOCASE, khp_Nazwa3 nvarchar(50) COLLATE NOCASE, khp_Nazwa4 nvarchar(50) COLLATE NOCASE, khp_Nazwa5 nvarchar(50) COLLATE NOCASE, khp_Nazwa6 nvarchar(50) COLLATE NOCASE, khp_Nazwa7 nvarchar(50) COLLATE NOCASE, khp_Nazwa8 nvarchar(50) COLLATE NOCASE);
CREATE TABLE pw_Pole (pwp_Id int PRIMARY KEY, pwp_TypObiektu int, pwp_Pole nvarchar(50) COLLATE NOCASE, pwp_Nazwa nvarchar(50) COLLATE NOCASE, pwp_Typ int);
CREATE TABLE dok__Dokument (
    dok_Id int PRIMARY KEY, dok_Typ int, dok_Status int, dok_NrPelny nvarchar(30) COLLATE NOCASE, dok_NrPelnyOryg nvarchar(30) COLLATE NOCASE,
    dok_Tytul nvarchar(50) COLLATE NOCASE, dok_Podtytul nvarchar(50) COLLATE NOCASE, dok_DataWyst datetime, dok_MagId int, dok_PlatnikId int);
CREATE TABLE sl_Magazyn (mag_Id int PRIMARY KEY, mag_Nazwa nvarchar(50) COLLATE NOCASE);
CREATE TABLE ins_ident (ido_nazwa nvarchar(50) COLLATE NOCASE PRIMARY KEY, ido_wartosc int);
