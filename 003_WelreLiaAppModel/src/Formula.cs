/*
 * Evaluates arithmetic formulas over decimal values with a small recursive-descent parser: Expr
 * handles + and -, Term handles * and /, and Factor handles signs, parentheses, numbers and names.
 * Names are resolved through a caller-supplied function. Evaluate requires the parser to consume
 * the whole text. Identifiers scans names lexically without parsing. Check runs Evaluate with
 * every name set to 1 and turns parse or overflow errors into a message.
 */
using System.Globalization;

namespace WelreLia.AppModel;

/// <summary>
/// Formula kalkulasi (kolom hitung & agregat): tambah kurang kali bagi, kurung,
/// bilangan, dan nilai kolom, mis. <c>(harga * qty) - diskon</c>. Diuraikan
/// (<i>recursive descent</i>) dan dihitung sendiri, tanpa expression engine luar:
/// aman diedit pengguna.
/// </summary>
public static class Formula
{
    /// <summary><paramref name="value"/> membalas nilai sebuah nama (kolom, atau variabel).</summary>
    public static decimal Evaluate(string expression, Func<string, decimal> value)
    {
        var p = new Parser(expression, value);
        var result = p.Expr();
        p.SkipSpace();
        // Text left over after a complete expression is an error; for example, "2 3" stops at "3",
        // which the message shows.
        if (!p.End)
        {
            throw new FormatException(
                $"Rumus tidak valid di dekat '{expression.Substring(p.Pos)}'.");
        }

        return result;
    }

    /// <summary>Nama (kolom/parameter) yang dipakai rumus; untuk validasi.</summary>
    public static IReadOnlyList<string> Identifiers(string expression)
    {
        var names = new List<string>();
        // A plain character scan that keeps duplicates in order; for example, "(harga * qty) -
        // diskon" gives harga, qty, diskon.
        for (int i = 0; i < expression.Length;)
        {
            if (char.IsLetter(expression[i]) || expression[i] == '_')
            {
                int start = i;
                while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_'))
                {
                    i++;
                }

                names.Add(expression.Substring(start, i - start));
            }
            else
            {
                i++;
            }
        }

        return names;
    }

    /// <summary>
    /// Cek apakah rumus sah: pesan kesalahan, atau null bila aman.
    /// Semua nama dihitung bernilai 1.
    /// </summary>
    public static string? Check(string expression)
    {
        try
        {
            // Only FormatException and OverflowException become messages; any other exception
            // thrown during evaluation propagates to the caller.
            Evaluate(expression, _ => 1m);
            return null;
        }
        catch (Exception ex) when (ex is FormatException or OverflowException)
        {
            return ex.Message;
        }
    }

    private sealed class Parser
    {
        private readonly string s;
        private readonly Func<string, decimal> value;
        /// <summary>
        /// Single cursor shared by all parse methods; it is public so Evaluate can report where
        /// parsing stopped.
        /// </summary>
        public int Pos;

        public Parser(string s, Func<string, decimal> value)
        {
            this.s = s;
            this.value = value;
        }

        public bool End => Pos >= s.Length;

        public void SkipSpace()
        {
            while (!End && char.IsWhiteSpace(s[Pos]))
            {
                Pos++;
            }
        }

        /// <summary>
        /// Loops left to right, so "10 - 3 - 2" is (10 - 3) - 2 = 5.
        /// </summary>
        public decimal Expr()
        {
            var v = Term();
            while (true)
            {
                SkipSpace();
                if (End)
                {
                    break;
                }

                if (s[Pos] == '+')
                {
                    Pos++;
                    v += Term();
                }
                else if (s[Pos] == '-')
                {
                    Pos++;
                    v -= Term();
                }
                else
                {
                    break;
                }
            }

            return v;
        }

        /// <summary>
        /// Binds tighter than Expr, so "2 + 3 * 4" evaluates to 14.
        /// </summary>
        private decimal Term()
        {
            var v = Factor();
            while (true)
            {
                SkipSpace();
                if (End)
                {
                    break;
                }

                if (s[Pos] == '*')
                {
                    Pos++;
                    v *= Factor();
                }
                else if (s[Pos] == '/')
                {
                    Pos++;
                    // For example, "5 / (2 - 2)" evaluates to 0 instead of throwing.
                    var d = Factor();
                    v = d == 0 ? 0 : v / d; // pembagi nol dihitung 0
                }
                else
                {
                    break;
                }
            }

            return v;
        }

        private decimal Factor()
        {
            SkipSpace();
            if (End)
            {
                throw new FormatException("Rumus terpotong.");
            }

            var c = s[Pos];
            // Signs recurse, so "--2" is 2 and "-(1+2)" is -3.
            if (c == '-')
            {
                Pos++;
                return -Factor();
            }
            if (c == '+')
            {
                Pos++;
                return Factor();
            }
            if (c == '(')
            {
                Pos++;
                var v = Expr();
                SkipSpace();
                if (End || s[Pos] != ')')
                {
                    throw new FormatException("Kurung tutup ')' kurang.");
                }

                Pos++;
                return v;
            }
            // Only digits and dots are read, with no sign or exponent; text like "1.2.3" reaches
            // decimal.Parse and throws FormatException.
            if (char.IsDigit(c) || c == '.')
            {
                int start = Pos;
                while (!End && (char.IsDigit(s[Pos]) || s[Pos] == '.'))
                {
                    Pos++;
                }

                return decimal.Parse(s.Substring(start, Pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = Pos;
                while (!End && (char.IsLetterOrDigit(s[Pos]) || s[Pos] == '_'))
                {
                    Pos++;
                }

                // What an unknown name yields depends entirely on the callback.
                return value(s.Substring(start, Pos - start));
            }

            throw new FormatException($"Karakter '{c}' tidak dikenal di rumus.");
        }
    }
}
