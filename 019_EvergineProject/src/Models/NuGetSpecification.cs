/*
 * Parses a NuGet expression of a package name optionally followed by one version, validates the
 * version against VersionRegex, and keeps the raw text for ToString.
 */
using System;
using System.Text.RegularExpressions;

namespace Evergine.Project.Models
{
    public class NuGetSpecification
    {
        private string rawSpecification;

        protected NuGetSpecification(string rawExpression)
        {
            this.rawSpecification = rawExpression;
        }

        /// <summary>
        /// Requires at least three dot-separated numeric groups with an optional hyphenated suffix:
        /// 1.2.3 and 1.2.3-preview match, 1.2 does not.
        /// </summary>
        public static readonly Regex VersionRegex = new Regex(@"^((?:\.?[0-9]+){3,}(?:-[a-zA-Z0-9](?:[-a-zA-Z0-9])*)?)$", RegexOptions.Compiled);

        public string PackageName { get; private set; }

        public string VersionExpr { get; private set; }

        public bool HasVersionExpr => !string.IsNullOrEmpty(this.VersionExpr);

        public bool Matches(string version)
        {
            // Exact ordinal string equality, not range matching; with no version it returns false.
            return this.VersionExpr?.Equals(version) ?? false;
        }

        public override string ToString() => this.rawSpecification;

        public static NuGetSpecification FromExpression(string versionExpression)
        {
            // Runs of spaces collapse, so "Pkg  1.2.3" gives two parts; a blank string gives none
            // and is rejected.
            var parts = versionExpression.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if(parts.Length < 1 || parts.Length > 2)
            {
                throw new ArgumentException("NuGet expression is not correct: two parts separated by single white space expected");
            }

            var package = parts[0];
            var version = parts.Length > 1 ? parts[1] : null;

            if (!string.IsNullOrEmpty(version) && !VersionRegex.IsMatch(version))
            {
                throw new ArgumentException("Invalid version expression");
            }

            return new NuGetSpecification(versionExpression)
            {
                PackageName = package,
                VersionExpr = version,
            };
        }
    }
}
