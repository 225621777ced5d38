namespace Evergine.Framework.Services
{
    /// <summary>
    /// The interface than defines a work action
    /// </summary>
    /// <typeparam name="T">The result type.</typeparam>
    public interface IWorkAction<T> : IWorkAction
    {
        /// <summary>
        /// Gets the result.
        /// </summary>
        T Result { get; }
    }
}
