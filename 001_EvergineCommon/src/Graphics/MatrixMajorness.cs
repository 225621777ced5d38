namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The memory order of the matrix elements.
    /// </summary>
    public enum MatrixMajorness
    {
        /// <summary>
        /// Row major order.
        /// </summary>
        RowMajor = 0,

        /// <summary>
        /// Column major order.
        /// </summary>
        ColumnMajor = 1,
    }
}
