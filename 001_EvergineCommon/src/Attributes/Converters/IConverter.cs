namespace Evergine.Common.Attributes.Converters
{
    /// <summary>
    /// Converts a value to be shown and converts it back.
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The converted value.</returns>
        object Convert(object value);

        /// <summary>
        /// Converts back a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The original value.</returns>
        object ConvertBack(object value);
    }
}
