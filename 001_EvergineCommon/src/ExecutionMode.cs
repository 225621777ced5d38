namespace Evergine.Common
{
    /// <summary>
    /// The execution modes of the application.
    /// </summary>
    public enum ExecutionMode
    {
        /// <summary>
        /// Standalone execution.
        /// </summary>
        Standalone = 0,

        /// <summary>
        /// Editor execution.
        /// </summary>
        Editor = 1,

        /// <summary>
        /// Simulation inside the editor.
        /// </summary>
        EditorSimulation = 2,
    }
}
