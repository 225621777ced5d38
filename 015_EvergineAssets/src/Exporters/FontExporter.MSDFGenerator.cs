using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Multi-channel signed distance field (MSDF) character set validator
    /// </summary>
    /// <remarks>
    ///  char-set expression as defined by the msdf-atlas-gen charset specification.
    /// </remarks>
    internal class MsdfCharsetExpressionValidator
    {
        private static Regex charsetRegex;

        /// <summary>
        /// Valid the charset expression as specified in the msdf-atlas-gen charset specification.
        /// </summary>
        /// <param name="input">MSDF charset</param>
        /// <returns>True for a successful value. False otherwise.</returns>
        public static bool Validate(string input)
        {
            var regex = GetRegex();
            var matches = regex.Matches(input);

            // Index of the last character of the previous match, or -1 before the first one, so
            // the gap check starts at position 0.
            var lastCharacterIndex = -1;
            var isClean = true;
            for (int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                var matchIndex = match.Index;

                if (i > 0 && lastCharacterIndex == matchIndex - 1)
                {
                    isClean = false;
                    break;
                }

                // The gap between the previous match and this one; for "'a', 'b'" the gap before
                // the second token is ", ".
                var substring = input.Substring(lastCharacterIndex + 1, matchIndex - 1 - lastCharacterIndex);
                var onlySeparatorsFound = substring.All(character => character == ',' || character == ' ');
                if (!onlySeparatorsFound)
                {
                    isClean = false;
                    break;
                }

                lastCharacterIndex = matchIndex + match.Length - 1;
            }

            // Checks the text after the last match, so trailing characters other than commas and
            // spaces fail validation.
            if (lastCharacterIndex < input.Length - 1)
            {
                var substring = input.Substring(lastCharacterIndex + 1, input.Length - 1 - lastCharacterIndex);
                var onlySeparatorsFound = substring.All(character => character == ',' || character == ' ');
                if (!onlySeparatorsFound)
                {
                    isClean = false;
                }
            }

            return isClean;
        }

        /// <summary>
        /// Validate the charset expression and throw an exception if it doesn't accomplish the charset format.
        /// </summary>
        /// <param name="input">MSDF charset</param>
        public static void ThrowIfNotValid(string input)
        {
            if (!Validate(input))
            {
                throw new InvalidMsdfCharsetDefinitionException();
            }
        }

        /// <summary>
        /// Builds the regex on first use and caches it; the unsynchronised null check may build it
        /// twice on parallel calls, which is harmless because both copies are identical.
        /// </summary>
        private static Regex GetRegex()
        {
            if (charsetRegex == null)
            {
                // single character / c-style code point / decimal code point / json-style characters
                // single hexadecimal range -> Ex: [0xFA  , 0x1F2]
                // single decimal range -> Ex: [250, 498]
                // Json-style characters range ['%'  , '.']
                var singleHexadecimalCharacter = @"0x(\d|[A-F]|[a-f]){2,4}";
                var twoHexadecimalCharacters = $@"\[\s*({singleHexadecimalCharacter})\s*,\s*({singleHexadecimalCharacter})\s*\]";

                // Decimal code points need 2 to 5 digits, so a single digit such as 7 is not
                // matched and fails validation.
                var singleDecimalPoint = @"\d{2,5}";
                var twoDecimalCharacters = $@"\[\s*({singleDecimalPoint})\s*,\s*({singleDecimalPoint})\s*\]";

                // A single quoted character, or an escaped quote or backslash inside the quotes.
                var singleJsonCharacter = @"\'(([^\\])|(\\['\\]))\'";
                var twoJsonCharacters = $@"\[\s*({singleJsonCharacter})\s*,\s*({singleJsonCharacter})\s*\]";
                var characterRange = $"({twoHexadecimalCharacters})|({twoDecimalCharacters})|({twoJsonCharacters})";

                // Ranges are tried before single tokens so that "[250, 498]" matches as one range
                // rather than as separate numbers. The last alternative is a quoted string, and
                // because it is greedy it runs to the last double quote in the input.
                var regexString = $"({characterRange})|({singleHexadecimalCharacter})|({singleDecimalPoint})|({singleJsonCharacter})|(\\\".+\\\")";

                charsetRegex = new Regex(regexString, RegexOptions.Compiled | RegexOptions.Singleline);
            }

            return charsetRegex;
        }
    }
}
