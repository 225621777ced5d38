using System;
using System.Text;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// StringBuilder extended methods.
    /// </summary>
    public static class StringBuilderExtensionMethods
    {
        /// <summary>
        /// Checks if the string contains a substring.
        /// </summary>
        /// <param name="haystack">The input string builder.</param>
        /// <param name="needle">The string to find.</param>
        /// <returns>True if the string is contained in the string builder.</returns>
        public static bool Contains(this StringBuilder haystack, string needle)
        {
            return haystack.IndexOf(needle) != -1;
        }

        /// <summary>
        /// Finds the index of a substring, returning -1 if not found
        /// </summary>
        /// <param name="haystack">The input string builder.</param>
        /// <param name="needle">The string to find.</param>
        /// <returns>The index of the substring.</returns>
        public static int IndexOf(this StringBuilder haystack, string needle)
        {
            int m = 0;
            int i = 0;

            // Null arguments throw before any search is made.
            if (haystack is null || needle is null)
            {
                throw new ArgumentNullException();
            }

            // An empty needle matches at index zero.
            if (needle.Length == 0)
            {
                return 0;
            }

            // A single character is found by a plain scan, without the word boundary check used
            // for longer needles.
            if (needle.Length == 1)
            {
                char c = needle[0];

                for (int j = 0; j != haystack.Length; j++)
                {
                    if (haystack[j] == c)
                    {
                        return j;
                    }
                }

                return -1;
            }

            // Longer needles use a Knuth-Morris-Pratt table so that a mismatch never moves the
            // scan start backwards.
            int[] kmpTable = KMPTable(needle);
            while (m + i < haystack.Length)
            {
                if (needle[i] == haystack[m + i])
                {
                    if (i == needle.Length - 1)
                    {
                        // Text edges count as spaces, so a match at the very start or end of the
                        // text is still treated as a whole word.
                        char before = m > 0 ? haystack[m - 1] : ' ';
                        char after = m + i + 1 < haystack.Length ? haystack[m + i + 1] : ' ';
                        if (CheckBoundary(before, after))
                        {
                            // A whole-word match is reported at its start index.
                            return m;
                        }
                        else
                        {
                            // A match that sits inside a longer word is skipped, and the search
                            // starts again just past its end.
                            i++;
                            m += i;
                            i = 0;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    // On a mismatch the start moves on by i minus the table entry; the first entry
                    // is -1, so at i equal to 0 the start moves one place forward.
                    m = m + i - kmpTable[i];
                    i = kmpTable[i] > -1 ? kmpTable[i] : 0;
                }
            }

            return -1;
        }

        private static bool CheckBoundary(char before, char after)
        {
            // A boundary exists only when neither neighbour is a letter or a digit, so "a_b"
            // splits at the underscore and "ab1" does not split at all.
            return !char.IsLetterOrDigit(before) && !char.IsLetterOrDigit(after);
        }

        /// <summary>
        /// Expects a needle of at least two characters, since entries 0 and 1 are always written.
        /// </summary>
        private static int[] KMPTable(string sought)
        {
            var table = new int[sought.Length];
            int pos = 2, cnd = 0;
            table[0] = -1;
            table[1] = 0;
            while (pos < table.Length)
            {
                if (sought[pos - 1] == sought[cnd])
                {
                    // For "abab" the table is [-1, 0, 0, 1].
                    table[pos++] = ++cnd;
                }
                else if (cnd > 0)
                {
                    cnd = table[cnd];
                }
                else
                {
                    table[pos++] = 0;
                }
            }

            return table;
        }
    }
}
