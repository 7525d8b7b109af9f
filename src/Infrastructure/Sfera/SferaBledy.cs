/*
 * Turns error messages and exception codes into readable text using a tab-separated code table,
 * which is embedded as a manifest resource and loaded lazily on first use. The string overload
 * finds an eight-digit hex code and looks it up. That code is either the whole message or follows
 * "HRESULT". The exception overload tries the message first, then falls back to the exception's
 * own HResult.
 */
using System.Reflection;
using System.Text.RegularExpressions;

namespace SubiektGTTools.Infrastructure.Sfera
{
    public static class SferaBledy
    {
        /// <summary>
        /// Loaded once, on the first access to Value, and shared by both Opisz overloads.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> Lista =
            new Lazy<Dictionary<string, string>>(Wczytaj);

        private static readonly Regex SamKod = new Regex(@"^\s*(0x[0-9A-Fa-f]{8})\s*\.?\s*$", RegexOptions.Compiled);
        private static readonly Regex KodHresult = new Regex(@"HRESULT:?\s*(0x[0-9A-Fa-f]{8})", RegexOptions.Compiled);

        public static string Opisz(Exception ex)
        {
            var surowy = (ex.Message ?? string.Empty).Trim();
            var po = Opisz(surowy);
            // A changed string means a table entry matched, so the message-based result wins over
            // ex.HResult.
            if (po != surowy) return po;

            // The uint cast gives the unsigned hex form, e.g. HResult -1 becomes 0xFFFFFFFF.
            var kod = $"0x{(uint)ex.HResult:X8}";
            if (Lista.Value.TryGetValue(kod, out var znany) && !znany.Contains("%1"))
                return znany + " (" + kod + ")";

            if (surowy.Length == 0 || surowy.StartsWith("Unexpected HRESULT", StringComparison.OrdinalIgnoreCase))
                return "Subiekt odrzucił wartość (kod błędu " + kod + ").";

            return po;
        }

        public static string Opisz(string? komunikat)
        {
            var s = (komunikat ?? string.Empty).Trim();
            var m = SamKod.Match(s);
            if (!m.Success) m = KodHresult.Match(s);
            if (!m.Success) return s;

            // Upper-cases the digits behind a lower-case prefix, e.g. 0xab12cd34 becomes
            // 0xAB12CD34, because the dictionary compares ordinally.
            var kod = "0x" + m.Groups[1].Value.Substring(2).ToUpperInvariant();
            if (!Lista.Value.TryGetValue(kod, out var znany) || znany.Contains("%1"))
                return s;

            return znany + " (" + kod + ")";
        }

        private static Dictionary<string, string> Wczytaj()
        {
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                using var strumien = Assembly.GetExecutingAssembly().GetManifestResourceStream("SferaBledy.tsv");
                if (strumien == null) return d;
                using var st = new StreamReader(strumien);
                string? linia;
                while ((linia = st.ReadLine()) != null)
                {
                    if (linia.Length == 0 || linia[0] == '#') continue;
                    var t = linia.IndexOf('\t');
                    // Skips lines with no tab or an empty key; a later duplicate key overwrites an
                    // earlier one.
                    if (t <= 0) continue;
                    d[linia.Substring(0, t)] = linia.Substring(t + 1);
                }
            }
            catch
            {
            }
            // After a read failure, the entries loaded so far are kept.
            return d;
        }
    }
}
