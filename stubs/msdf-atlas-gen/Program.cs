// Plain stand-in: no font is read and no distance field is drawn; it writes a blank atlas and its JSON layout for the requested charset.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MsdfAtlasGen
{
    /// <summary>
    /// Takes the arguments the font exporter passes (-font, -type, -format bin, -minsize,
    /// -charset, -imageout, -json) and writes: a blank 3-channel 8-bit atlas (one minsize cell per
    /// glyph, in a square-ish grid) and a JSON file with the atlas size, placeholder metrics and
    /// one glyph per charset code point. Glyphs carry no bounds, and each advances half an em.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            // Unlike msdf-atlas-gen, which uses the ASCII set when -charset is absent and treats
            // -imageout and -json as optional, this stub refuses to run without all three. It also
            // never opens the -font file, so the font's contents and the -type value change
            // nothing in the output.
            if (!options.TryGetValue("-charset", out var charsetFile) ||
                !options.TryGetValue("-imageout", out var imageFile) ||
                !options.TryGetValue("-json", out var jsonFile))
            {
                Console.Error.WriteLine("Usage: -font <file> -type msdf -format bin -minsize <n> -charset <file> -imageout <file> -json <file>");
                return 1;
            }

            int size = options.TryGetValue("-minsize", out var minSize) ? int.Parse(minSize, CultureInfo.InvariantCulture) : 32;

            List<int> codePoints;
            try
            {
                codePoints = ParseCharset(File.ReadAllText(charsetFile, Encoding.UTF8));
            }
            catch (FormatException ex)
            {
                Console.Error.WriteLine($"Invalid charset: {ex.Message}");
                return 1;
            }

            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(codePoints.Count)));
            int rows = Math.Max(1, (codePoints.Count + columns - 1) / columns);
            int width = columns * size;
            int height = rows * size;

            File.WriteAllBytes(imageFile, new byte[width * height * 3]);

            // The kerning list is always empty here, whereas msdf-atlas-gen fills it with the
            // kerning pairs it finds in the font.
            var layout = new
            {
                atlas = new { type = "msdf", distanceRange = 2, size, width, height, yOrigin = "bottom" },
                metrics = new { emSize = 1, lineHeight = 1.0f, ascender = 1.0f, descender = 0.0f, underlineY = 0.0f, underlineThickness = 0.0f },
                glyphs = codePoints.Select(c => new { unicode = c, advance = 0.5f }).ToArray(),
                kerning = Array.Empty<object>(),
            };
            File.WriteAllText(jsonFile, JsonSerializer.Serialize(layout));

            Console.WriteLine($"Blank atlas {width}x{height} for {codePoints.Count} glyphs");
            return 0;
        }

        /// <summary>
        /// Charset syntax: 'c' characters, decimal or 0x hexadecimal code points, "strings", and
        /// [a, b] inclusive ranges of characters or code points, separated by commas or spaces.
        /// </summary>
        public static List<int> ParseCharset(string text)
        {
            var result = new SortedSet<int>();
            int position = 0;
            while (true)
            {
                SkipSeparators(text, ref position);
                if (position >= text.Length)
                {
                    break;
                }

                if (text[position] == '[')
                {
                    position++;
                    SkipSeparators(text, ref position);
                    int first = ReadCodePoint(text, ref position);
                    SkipSeparators(text, ref position);
                    int last = ReadCodePoint(text, ref position);
                    SkipSeparators(text, ref position);
                    Expect(text, ref position, ']');
                    for (int c = first; c <= last; c++)
                    {
                        result.Add(c);
                    }
                }
                else if (text[position] == '"')
                {
                    position++;
                    while (position < text.Length && text[position] != '"')
                    {
                        result.Add(ReadCharacter(text, ref position));
                    }

                    Expect(text, ref position, '"');
                }
                else
                {
                    result.Add(ReadCodePoint(text, ref position));
                }
            }

            return result.ToList();
        }

        private static int ReadCodePoint(string text, ref int position)
        {
            if (position < text.Length && text[position] == '\'')
            {
                position++;
                int c = ReadCharacter(text, ref position);
                Expect(text, ref position, '\'');
                return c;
            }

            int start = position;
            while (position < text.Length && char.IsLetterOrDigit(text[position]))
            {
                position++;
            }

            var number = text.Substring(start, position - start);
            if (number.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(number.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hex))
            {
                return hex;
            }

            if (int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }

            throw new FormatException($"unexpected '{(position < text.Length ? text[position] : ' ')}' at {start}");
        }

        private static int ReadCharacter(string text, ref int position)
        {
            if (text[position] == '\\' && position + 1 < text.Length)
            {
                position++;
            }

            int c = char.ConvertToUtf32(text, position);
            position += char.IsSurrogatePair(text, position) ? 2 : 1;
            return c;
        }

        private static void SkipSeparators(string text, ref int position)
        {
            while (position < text.Length && (text[position] == ',' || char.IsWhiteSpace(text[position])))
            {
                position++;
            }
        }

        private static void Expect(string text, ref int position, char expected)
        {
            if (position >= text.Length || text[position] != expected)
            {
                throw new FormatException($"'{expected}' expected at {position}");
            }

            position++;
        }
    }
}
