// Working replacement: the outcome of an operation, either a success carrying a value or an error.
namespace OperationResult
{
    /// <summary>
    /// Either a success with a <see cref="Value"/> or an error. The default value is an error.
    /// </summary>
    public readonly struct Result<T>
    {
        private Result(T value)
        {
            this.IsSuccess = true;
            this.Value = value;
        }

        public bool IsSuccess { get; }

        public bool IsError => !this.IsSuccess;

        /// <summary>
        /// The value of a success; the default of <typeparamref name="T"/> for an error.
        /// </summary>
        public T Value { get; }

        internal static Result<T> Success(T value) => new Result<T>(value);

        public static implicit operator Result<T>(global::CSharp.OperationResult.ErrorResult error) => default;
    }
}
