// Working replacement: the factory helpers callers import with `using static OperationResult.Helpers`.
using global::CSharp.OperationResult;

namespace OperationResult
{
    public static class Helpers
    {
        /// <summary>
        /// A success carrying <paramref name="value"/>.
        /// </summary>
        public static Result<T> Ok<T>(T value) => Result<T>.Success(value);

        /// <summary>
        /// An error; it converts to a <see cref="Result{T}"/> of any value type.
        /// </summary>
        public static ErrorResult Error() => default;
    }
}
