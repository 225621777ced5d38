// Working replacement: the value-less error that converts to any Result<T>.
namespace CSharp.OperationResult
{
    /// <summary>
    /// An error without a value, as returned by <c>Helpers.Error()</c>; it converts implicitly to
    /// any <c>OperationResult.Result&lt;T&gt;</c>.
    /// </summary>
    public readonly struct ErrorResult
    {
    }
}
