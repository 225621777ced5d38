// Plain stand-in for the Ifc model API beyond what the BIM import reads; what it reads is parsed for real by this ISO 10303-21 (STEP) reader of the instance records "#id=NAME(args);".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Xbim.Common.Step21
{
    internal struct StepRef
    {
        public int Label;
    }

    internal sealed class StepEnum
    {
        public string Value;
    }

    /// <summary>
    /// A value written with its type, such as IFCLABEL('x').
    /// </summary>
    internal sealed class StepTyped
    {
        public string Type;
        public object Value;
    }

    internal sealed class StepRecord
    {
        public int Label;
        public string Type;
        public List<object> Args;
    }

    internal static class StepReader
    {
        /// <summary>
        /// Reads every simple instance of the DATA section. Values: null ($ or *), string, long,
        /// double, StepEnum, StepRef, StepTyped, or a List of values.
        /// </summary>
        public static List<StepRecord> Read(string text, Action<int> progress)
        {
            var records = new List<StepRecord>();
            // Only text after the first DATA; is scanned; without one, scanning starts at the top
            // and header statements are skipped because they do not start with '#'.
            int data = text.IndexOf("DATA;", StringComparison.Ordinal);
            int pos = data < 0 ? 0 : data + 5;
            int lastPercent = -1;
            while (pos < text.Length)
            {
                SkipBlank(text, ref pos);
                if (pos >= text.Length)
                {
                    break;
                }

                if (text[pos] != '#')
                {
                    // ENDSEC, another section or a statement we do not read: skip to its end.
                    SkipStatement(text, ref pos);
                    continue;
                }

                pos++;
                int label = (int)ReadInteger(text, ref pos);
                SkipBlank(text, ref pos);
                Expect(text, ref pos, '=');
                SkipBlank(text, ref pos);
                if (text[pos] == '(')
                {
                    // Complex (multi-type) instances are not read.
                    SkipStatement(text, ref pos);
                    continue;
                }

                string type = ReadKeyword(text, ref pos);
                SkipBlank(text, ref pos);
                var args = (List<object>)ReadValue(text, ref pos);
                SkipStatement(text, ref pos);
                records.Add(new StepRecord { Label = label, Type = type, Args = args });

                // For example, pos 500 of 2000 characters gives 25; since pos only grows and a
                // percent is reported only when it changes, progress is called at most 101 times.
                int percent = (int)(100L * pos / text.Length);
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    progress?.Invoke(percent);
                }
            }

            return records;
        }

        private static object ReadValue(string s, ref int pos)
        {
            SkipBlank(s, ref pos);
            char c = s[pos];
            switch (c)
            {
                case '(':
                    {
                        pos++;
                        var list = new List<object>();
                        SkipBlank(s, ref pos);
                        if (s[pos] == ')')
                        {
                            pos++;
                            return list;
                        }

                        while (true)
                        {
                            list.Add(ReadValue(s, ref pos));
                            SkipBlank(s, ref pos);
                            char sep = s[pos++];
                            if (sep == ')')
                            {
                                return list;
                            }

                            if (sep != ',')
                            {
                                throw new FormatException($"Unexpected '{sep}' at {pos - 1} in STEP data");
                            }
                        }
                    }

                case '$':
                case '*':
                    pos++;
                    return null;
                case '#':
                    pos++;
                    return new StepRef { Label = (int)ReadInteger(s, ref pos) };
                case '\'':
                    return ReadString(s, ref pos);
                // Enumerations and booleans alike come back as StepEnum text, so .T. gives the
                // Value T.
                case '.':
                    {
                        int end = s.IndexOf('.', pos + 1);
                        var e = new StepEnum { Value = s.Substring(pos + 1, end - pos - 1) };
                        pos = end + 1;
                        return e;
                    }

                // A binary value is returned as its hex text, not converted to bytes.
                case '"':
                    {
                        int end = s.IndexOf('"', pos + 1);
                        var hex = s.Substring(pos + 1, end - pos - 1);
                        pos = end + 1;
                        return hex;
                    }

                default:
                    if (char.IsLetter(c))
                    {
                        string type = ReadKeyword(s, ref pos);
                        SkipBlank(s, ref pos);
                        var inner = (List<object>)ReadValue(s, ref pos);
                        // IFCLABEL('x') gives Type IFCLABEL with Value x; only the first inner
                        // value is kept, and empty parentheses give null.
                        return new StepTyped { Type = type, Value = inner.Count > 0 ? inner[0] : null };
                    }

                    return ReadNumber(s, ref pos);
            }
        }

        private static string ReadString(string s, ref int pos)
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                char c = s[pos++];
                if (c == '\'')
                {
                    if (pos < s.Length && s[pos] == '\'')
                    {
                        sb.Append('\'');
                        pos++;
                        continue;
                    }

                    break;
                }

                sb.Append(c);
            }

            return DecodeString(sb.ToString());
        }

        /// <summary>
        /// Decodes the \X2\...\X0\ (UTF-16 hex) and \X\hh escapes of STEP strings.
        /// </summary>
        private static string DecodeString(string raw)
        {
            if (raw.IndexOf('\\') < 0)
            {
                return raw;
            }

            var sb = new StringBuilder();
            int i = 0;
            while (i < raw.Length)
            {
                // ISO 10303-21 also defines the \S\, \P\ and \X4\ directives; this stub leaves
                // them as written.
                if (string.CompareOrdinal(raw, i, "\\X2\\", 0, 4) == 0)
                {
                    int end = raw.IndexOf("\\X0\\", i + 4, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        break;
                    }

                    // Each four hex digits become one UTF-16 character, so \X2\00410042\X0\ gives
                    // U+0041 then U+0042; a final group shorter than four digits is dropped.
                    for (int k = i + 4; k + 4 <= end; k += 4)
                    {
                        sb.Append((char)int.Parse(raw.Substring(k, 4), NumberStyles.HexNumber));
                    }

                    i = end + 4;
                }
                else if (string.CompareOrdinal(raw, i, "\\X\\", 0, 3) == 0 && i + 5 <= raw.Length)
                {
                    sb.Append((char)int.Parse(raw.Substring(i + 3, 2), NumberStyles.HexNumber));
                    i += 5;
                }
                else if (string.CompareOrdinal(raw, i, "\\\\", 0, 2) == 0)
                {
                    sb.Append('\\');
                    i += 2;
                }
                else
                {
                    sb.Append(raw[i++]);
                }
            }

            return sb.ToString();
        }

        private static object ReadNumber(string s, ref int pos)
        {
            int start = pos;
            bool real = false;
            while (pos < s.Length)
            {
                char c = s[pos];
                if (char.IsDigit(c) || c == '-' || c == '+')
                {
                    pos++;
                }
                else if (c == '.' || c == 'E' || c == 'e')
                {
                    real = true;
                    pos++;
                }
                else
                {
                    break;
                }
            }

            string token = s.Substring(start, pos - start);
            if (token.Length == 0)
            {
                throw new FormatException($"Unexpected '{s[start]}' at {start} in STEP data");
            }

            // 42 gives a long, while 1.0 or 2E3 gives a double; an integer too large for long also
            // falls through to double.
            if (!real && long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
            {
                return l;
            }

            return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static long ReadInteger(string s, ref int pos)
        {
            int start = pos;
            while (pos < s.Length && char.IsDigit(s[pos]))
            {
                pos++;
            }

            return long.Parse(s.Substring(start, pos - start), CultureInfo.InvariantCulture);
        }

        private static string ReadKeyword(string s, ref int pos)
        {
            int start = pos;
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_'))
            {
                pos++;
            }

            // Keywords are upper-cased, so ifcwall and IFCWALL give the same type name.
            return s.Substring(start, pos - start).ToUpperInvariant();
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (s[pos] != c)
            {
                throw new FormatException($"Expected '{c}' at {pos} in STEP data");
            }

            pos++;
        }

        private static void SkipBlank(string s, ref int pos)
        {
            while (pos < s.Length)
            {
                if (char.IsWhiteSpace(s[pos]))
                {
                    pos++;
                }
                else if (s[pos] == '/' && pos + 1 < s.Length && s[pos + 1] == '*')
                {
                    int end = s.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                    pos = end < 0 ? s.Length : end + 2;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Moves past the next ';' that is not inside a string.
        /// </summary>
        private static void SkipStatement(string s, ref int pos)
        {
            bool inString = false;
            while (pos < s.Length)
            {
                char c = s[pos++];
                if (c == '\'')
                {
                    // A doubled quote '' toggles twice, so the scan stays inside the string and a
                    // ';' within it does not end the statement.
                    inString = !inString;
                }
                else if (c == ';' && !inString)
                {
                    return;
                }
            }
        }
    }
}
