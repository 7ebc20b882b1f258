using System.Text;

namespace ClassLibrary1
{
    // Resource strings. A key is "NNN_text": its text is what follows the first '_'.
    public static class rr
    {
        public static string xr(string key)
        {
            // A null key gives null.
            return key == null ? null : Module1.key_text(key);
        }

        public static string xrMacro2(string key, int a1, int a2)
        {
            return su.Macro(xr(key), a1, a2);
        }
    }

    // Fills %1, %2, ... in a format with the arguments.
    public static class su
    {
        public static string Macro(string format, params object[] args)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                int k = i + 1;
                // Only "%" followed by digits is a placeholder. A number outside 1..args.Length
                // leaves the "%" and its digits as text, so "%3" with two arguments stays "%3".
                while (format[i] == '%' && k < format.Length && char.IsDigit(format[k]))
                    k++;
                int n = k > i + 1 ? int.Parse(format.Substring(i + 1, k - i - 1)) : 0;
                if (n >= 1 && n <= args.Length)
                {
                    // InvariantCulture writes 1.5 as "1.5" whatever the user's culture is.
                    sb.Append(System.Convert.ToString(args[n - 1], System.Globalization.CultureInfo.InvariantCulture));
                    i = k - 1;
                }
                else
                    sb.Append(format[i]);
            }
            return sb.ToString();
        }
    }

    public static class uu
    {
        public static unsafe string StringConvert(char* s)
        {
            // A null pointer gives an empty string, not null.
            return s == null ? "" : new string(s);
        }
    }
}
