// Stand-in for the SPSS I/O library that the engine's sp* layer calls. It reads a delimited
// text data file (comma, tab or blank separated): variable names on the first line, then one case
// a line; an empty cell is system-missing. All variables are numeric.
using System;
using System.IO;
using System.Text;

partial class Module1
{
    internal static int fH;
    internal static int numV;
    internal static unsafe sbyte*[] namesV = new sbyte*[0];
    internal static int[] typesV = new int[0];
    internal static double[] xvarHandle = new double[0];
    internal static int[] xmissingFormat = new int[0];
    internal static double[] xmissingNumber1 = new double[0];
    internal static double[] xmissingNumber2 = new double[0];
    internal static double[] xmissingNumber3 = new double[0];
    internal static double spssSystemMissingValue = -double.MaxValue;
    internal static unsafe HWND__* hWnd;

    static double[][] spssCases = new double[0][];
    static int spssCurrentCase;

    internal static double spssSysmisVal()
    {
        return spssSystemMissingValue;
    }

    // Opens the file: 0 on success, 1 when it cannot be read.
    internal static unsafe int spssOpenRead(sbyte* filename, sbyte* password)
    {
        string[] lines;
        try
        {
            lines = File.ReadAllLines(new string(filename));
        }
        catch (Exception)
        {
            return 1;
        }
        char[] separators = lines.Length > 0 && (lines[0].Contains(",") || lines[0].Contains("\t")) ? new[] { ',', '\t' } : new[] { ' ' };
        string[] names = lines.Length > 0 ? lines[0].Split(separators, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        numV = names.Length;
        namesV = new sbyte*[numV];
        typesV = new int[numV];
        xvarHandle = new double[numV];
        xmissingFormat = new int[numV];
        xmissingNumber1 = new double[numV];
        xmissingNumber2 = new double[numV];
        xmissingNumber3 = new double[numV];
        for (int i = 0; i < numV; i++)
        {
            byte[] b = Encoding.Default.GetBytes(names[i].Trim());
            namesV[i] = (sbyte*)malloc((uint)b.Length + 1);
            for (int k = 0; k < b.Length; k++)
                namesV[i][k] = (sbyte)b[k];
            xvarHandle[i] = i;
        }
        var cases = new System.Collections.Generic.List<double[]>();
        for (int j = 1; j < lines.Length; j++)
        {
            if (lines[j].Trim().Length == 0)
                continue;
            string[] cells = separators[0] == ' ' ? lines[j].Split(separators, StringSplitOptions.RemoveEmptyEntries) : lines[j].Split(separators);
            var x = new double[numV];
            for (int i = 0; i < numV; i++)
                x[i] = i < cells.Length && double.TryParse(cells[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : spssSystemMissingValue;
            cases.Add(x);
        }
        spssCases = cases.ToArray();
        spssCurrentCase = 0;
        fH = 1;
        return 0;
    }

    internal static unsafe int spssGetValueNumeric(int fH, double varHandle, double* value)
    {
        if (fH == 0 || spssCurrentCase >= spssCases.Length)
            return 1;
        *value = spssCases[spssCurrentCase][(int)varHandle];
        return 0;
    }

    // Every variable of this stand-in is numeric: there is no string value to give.
    internal static unsafe int spssGetValueChar(int fH, double varHandle, sbyte* value, int valueSize)
    {
        return 1;
    }

    // 0 valid; 1 begins with '#'; 2 begins with '$'; 3 too long; 4 invalid character; 5 reserved word; 6 invalid first character.
    internal static unsafe int spssValidateVarname(sbyte* varName)
    {
        string s = new string(varName);
        if (s.Length == 0)
            return 0;
        if (s[0] == '#')
            return 1;
        if (s[0] == '$')
            return 2;
        if (Encoding.UTF8.GetByteCount(s) > 64)
            return 3;
        foreach (char c in s)
            if (!(char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '@' || c == '#' || c == '$'))
                return 4;
        if (Array.IndexOf(new[] { "ALL", "AND", "BY", "EQ", "GE", "GT", "LE", "LT", "NE", "NOT", "OR", "TO", "WITH" }, s.ToUpperInvariant()) >= 0)
            return 5;
        if (!(char.IsLetter(s[0]) || s[0] == '@'))
            return 6;
        return 0;
    }
}
