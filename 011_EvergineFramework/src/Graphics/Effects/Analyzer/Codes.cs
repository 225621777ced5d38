namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// Values start at 1, so a default zero value is none of the codes. Stored as a byte.
    /// </summary>
    public enum Codes : byte
    {
        /// <summary>
        /// Everything OK.
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Warning when analyzing.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Error when analyzing.
        /// </summary>
        Error = 3,
    }
}
