/*
 * Packs a public group name and an inner profile name into one string of the form "#group#inner",
 * and splits such strings back with a regex. Because IsMultiProfileName and Decode share the same
 * regex, any name that passes the check decodes without throwing.
 */
using System;
using System.Text.RegularExpressions;

namespace Evergine.Project.Utils
{
    public class MultiProfileNameEncoder
    {
        private const string EncodingLimit = "#";
        /// <summary>
        /// Group 1 is "#" plus at least one word character plus "#", and group 2 is zero or more
        /// word characters; a name with spaces or dashes never matches.
        /// </summary>
        private readonly Regex encodingRegex = new Regex(@"^(#\w+#)(\w*)$", RegexOptions.Compiled);

        public MultiProfileNameEncoder()
        {
        }

        /// <summary>
        /// Nothing is validated here, so encoding "My Group" produces a string that Decode rejects.
        /// </summary>
        public string Encode(string publicProfileName, string innerProfileName)
        {
            return this.GetEncodedProfileGroupName(publicProfileName) + innerProfileName;
        }

        /// <summary>
        /// Example: "#Mobile#Android" gives ("#Mobile#", "Android"), or ("Mobile", "Android") when
        /// includeLimitChar is false; "Windows" throws ArgumentException.
        /// </summary>
        public (string PublicProfileName, string ProfileName) Decode(string encodedName, bool includeLimitChar = true)
        {
            var match = this.encodingRegex.Match(encodedName);

            if (!match.Success)
            {
                throw new ArgumentException("Invalid format", nameof(encodedName));
            }

            return (
                includeLimitChar ? match.Groups[1].Value : match.Groups[1].Value.Replace(EncodingLimit, string.Empty),
                match.Groups[2].Value);
        }

        public bool IsMultiProfileName(string encodedName)
        {
            return this.encodingRegex.IsMatch(encodedName);
        }

        public string GetEncodedProfileGroupName(string groupName)
        {
            return EncodingLimit + groupName + EncodingLimit;
        }
    }
}
