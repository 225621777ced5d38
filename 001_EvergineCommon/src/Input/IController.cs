namespace Evergine.Common.Input
{
    /// <summary>
    /// Defines a base controller.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; set; }
    }
}
