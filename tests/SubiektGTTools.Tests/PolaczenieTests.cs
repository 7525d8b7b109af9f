/*
 * Tests connecting: a working Stanowisko reports the database name, operator and NIP with an open
 * connection, while an unreachable server makes Connect return false and fill LastError instead of
 * throwing.
 */
using SubiektGTTools.Application.Services;

namespace SubiektGTTools.Tests;

public class PolaczenieTests
{
    [Fact]
    public void Connect_PrzezStandInyPokazujeBazeOperatoraINip()
    {
        using var s = new Stanowisko();
        Assert.True(s.Sfera.IsConnected);
        Assert.Equal(("Firma", "Szef", "1234563218"), (s.Sfera.NazwaBazy, s.Sfera.Operator, s.Sfera.Nip));
        Assert.Equal(System.Data.ConnectionState.Open, s.Sfera.Connection!.State);
    }

    [Fact]
    public void Connect_NaZamknietyPortDajeFalseILastError()
    {
        // Port 1 on the local machine, given after the comma in Data Source, with a three-second
        // timeout so the failure comes quickly.
        var gt = new InsERT.GT { PolaczenieOleDb = "Data Source=127.0.0.1,1;Initial Catalog=Firma;User ID=sa;Password=x;Connect Timeout=3" };
        var sfera = new SferaService();
        Stanowisko.WstawGt(sfera, gt);
        Assert.False(sfera.Connect());
        Assert.False(sfera.IsConnected);
        Assert.False(string.IsNullOrEmpty(sfera.LastError));
    }
}
