// Stand-in for SQL Server (not the real server): a TDS 7.4 listener on 127.0.0.1 that answers
// Microsoft.Data.SqlClient over a SQLite file. Only what the program's SQL needs: PRELOGIN with TLS
// inside it, LOGIN7, SQL batches, sp_executesql RPC calls, results, row counts and errors.
using System.Buffers.Binary;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Nasłuch TDS nad plikiem SQLite. Port 0 wybiera wolny port (czytelny potem z Port).
/// Każde połączenie ma własne połączenie SQLite; Dispose zatrzymuje nasłuch.
/// </summary>
public sealed class SerwerTds : IDisposable
{
    private readonly TcpListener _nasluch;
    private readonly string _plikBazy;
    private readonly X509Certificate2 _certyfikat = UtworzCertyfikat();
    private readonly CancellationTokenSource _stop = new();

    public int Port { get; }

    public SerwerTds(string plikBazy, int port = 0)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        _plikBazy = plikBazy;
        _nasluch = new TcpListener(IPAddress.Loopback, port);
        _nasluch.Start();
        Port = ((IPEndPoint)_nasluch.LocalEndpoint).Port;
        _ = Task.Run(PrzyjmujAsync);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _nasluch.Stop();
    }

    private async Task PrzyjmujAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient klient;
            try { klient = await _nasluch.AcceptTcpClientAsync(_stop.Token); }
            catch { return; }
            _ = Task.Run(() =>
            {
                using (klient)
                {
                    try { new Sesja(klient.GetStream(), _certyfikat, _plikBazy).Obsluz(); }
                    catch (Exception) { /* klient rozłączony */ }
                }
            });
        }
    }

    private static X509Certificate2 UtworzCertyfikat()
    {
        using var rsa = RSA.Create(2048);
        var zadanie = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        zadanie.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        using var cert = zadanie.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    /// <summary>
    /// Strumień TLS w czasie uzgadniania: bajty TLS jadą w pakietach TDS typu 0x12; potem wprost.
    /// </summary>
    private sealed class StrumienPrelogin(Stream wewn) : Stream
    {
        public bool Wprost;
        private int _zostalo;

        public override int Read(byte[] bufor, int od, int ile)
        {
            if (Wprost || ile == 0) return wewn.Read(bufor, od, ile);
            if (_zostalo == 0)
            {
                var naglowek = new byte[8];
                wewn.ReadExactly(naglowek);
                _zostalo = BinaryPrimitives.ReadUInt16BigEndian(naglowek.AsSpan(2)) - 8;
            }
            var n = wewn.Read(bufor, od, Math.Min(ile, _zostalo));
            _zostalo -= n;
            return n;
        }

        public override void Write(byte[] bufor, int od, int ile)
        {
            if (Wprost) { wewn.Write(bufor, od, ile); return; }
            for (var i = 0; i < ile; i += 4096)
            {
                var kawalek = Math.Min(4096, ile - i);
                var naglowek = new byte[] { 0x12, (byte)(i + kawalek >= ile ? 1 : 0), 0, 0, 0, 0, 0, 0 };
                BinaryPrimitives.WriteUInt16BigEndian(naglowek.AsSpan(2), (ushort)(kawalek + 8));
                wewn.Write(naglowek);
                wewn.Write(bufor, od + i, kawalek);
            }
        }

        public override void Flush() => wewn.Flush();
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long o, SeekOrigin s) => throw new NotSupportedException();
        public override void SetLength(long v) => throw new NotSupportedException();
    }

    /// <summary>Jedno połączenie klienta: PRELOGIN, TLS, LOGIN7, potem żądania do rozłączenia.</summary>
    private sealed class Sesja(NetworkStream siec, X509Certificate2 certyfikat, string plikBazy)
    {
        private Stream _strumien = siec;
        private int _rozmiarPakietu = 4096;

        public void Obsluz()
        {
            var (typ, _) = CzytajKomunikat();
            if (typ != 0x12) return;
            // VERSION, ENCRYPTION = 0x03 (wymagane: pełne TLS dla każdego klienta), INSTOPT, THREADID, MARS.
            byte[] prelogin =
            [
                0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                0x10, 0x00, 0x07, 0xD0, 0, 0, 0x03, 0x00, 0x00
            ];
            // The client's PRELOGIN options are never read, and ENCRYPTION is always answered as
            // required, so every connection gets full TLS; a real SQL Server answers according to
            // the client's request and its own settings.
            Wyslij(0x04, prelogin);

            var tls = new StrumienPrelogin(siec);
            var ssl = new SslStream(tls);
            ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
            {
                ServerCertificate = certyfikat,
                EnabledSslProtocols = SslProtocols.Tls12,
                ClientCertificateRequired = false
            });
            tls.Wprost = true;
            _strumien = ssl;

            var (typLogin, login) = CzytajKomunikat();
            if (typLogin != 0x10) return;
            // The packet size the client requests is taken as is and echoed back in the ENVCHANGE,
            // with none of the range checking SQL Server applies.
            _rozmiarPakietu = (int)BinaryPrimitives.ReadUInt32LittleEndian(login.AsSpan(8));
            var baza = Tekst(login, 68);
            using var wykonawca = new WykonawcaTsql(plikBazy);
            // The user name and password in LOGIN7 are never checked, so any login is
            // acknowledged; a real SQL Server rejects logins it cannot authenticate.
            Wyslij(0x04, OdpowiedzLogowania(baza));

            while (true)
            {
                var (t, dane) = CzytajKomunikat();
                var zapis = new ZapisTokenow();
                switch (t)
                {
                    case 0x01:
                        wykonawca.Wykonaj(Encoding.Unicode.GetString(dane.AsSpan(NaglowkiDlugosc(dane))),
                            new Dictionary<string, object?>(), zapis, rpc: false);
                        break;
                    case 0x03:
                        // Every RPC call is read as sp_executesql, whatever procedure name or ID
                        // it carries; SQL Server runs the procedure that is named.
                        var (sql, parametry) = CzytajRpc(dane);
                        wykonawca.Wykonaj(sql, parametry, zapis, rpc: true);
                        break;
                    case 0x06:
                        zapis.Done(0xFD, 0x20, 0, 0);
                        break;
                    default:
                        zapis.Done(0xFD, 0, 0, 0);
                        break;
                }
                Wyslij(0x04, zapis.ToArray());
            }
        }

        private static int NaglowkiDlugosc(byte[] dane) => (int)BinaryPrimitives.ReadUInt32LittleEndian(dane);

        private static string Tekst(byte[] login, int pozycjaPary)
        {
            int od = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(pozycjaPary));
            int dl = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(pozycjaPary + 2));
            return Encoding.Unicode.GetString(login, od, dl * 2);
        }

        private byte[] OdpowiedzLogowania(string baza)
        {
            var z = new ZapisTokenow();
            z.EnvChange(1, baza, "master");
            z.EnvChangeBajty(7, ZapisTokenow.Kolacja);
            z.EnvChange(2, "polski", "");
            var nazwa = "SQL Server stand-in";
            z.Bajt(0xAD); z.U16((ushort)(1 + 4 + 1 + nazwa.Length * 2 + 4));
            z.Bajt(1); z.Bajty([0x74, 0x00, 0x00, 0x04]);
            z.BVarchar(nazwa); z.Bajty([16, 0, 0x07, 0xD0]);
            z.EnvChange(4, _rozmiarPakietu.ToString(), "4096");
            z.Done(0xFD, 0, 0, 0);
            return z.ToArray();
        }

        /// <summary>sp_executesql: instrukcja, deklaracje, potem parametry nazwane.</summary>
        private static (string sql, Dictionary<string, object?> parametry) CzytajRpc(byte[] dane)
        {
            var c = new CzytnikTds(dane, NaglowkiDlugosc(dane));
            var dlNazwy = c.U16();
            if (dlNazwy == 0xFFFF) c.U16(); else c.Pomin(dlNazwy * 2);
            c.U16();
            var wartosci = new List<(string nazwa, object? wartosc)>();
            while (!c.Koniec)
            {
                var nazwa = c.BVarchar();
                c.Bajt();
                wartosci.Add((nazwa, c.Wartosc()));
            }
            var parametry = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            foreach (var (nazwa, wartosc) in wartosci.Skip(2)) parametry[nazwa] = wartosc;
            return ((string)wartosci[0].wartosc!, parametry);
        }

        private (byte typ, byte[] dane) CzytajKomunikat()
        {
            var wynik = new MemoryStream();
            var naglowek = new byte[8];
            byte typ;
            do
            {
                _strumien.ReadExactly(naglowek);
                typ = naglowek[0];
                var dane = new byte[BinaryPrimitives.ReadUInt16BigEndian(naglowek.AsSpan(2)) - 8];
                _strumien.ReadExactly(dane);
                wynik.Write(dane);
            } while ((naglowek[1] & 0x01) == 0);
            return (typ, wynik.ToArray());
        }

        private void Wyslij(byte typ, byte[] dane)
        {
            var maks = _rozmiarPakietu - 8;
            var od = 0;
            do
            {
                var ile = Math.Min(maks, dane.Length - od);
                var naglowek = new byte[] { typ, (byte)(od + ile >= dane.Length ? 1 : 0), 0, 0, 0, 0, 1, 0 };
                BinaryPrimitives.WriteUInt16BigEndian(naglowek.AsSpan(2), (ushort)(ile + 8));
                _strumien.Write(naglowek);
                _strumien.Write(dane, od, ile);
                od += ile;
            } while (od < dane.Length);
            _strumien.Flush();
        }
    }
}
