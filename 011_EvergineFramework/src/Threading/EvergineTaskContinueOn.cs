namespace Evergine.Framework.Threading
{
    /// <summary>
    /// Used to specify on which context a task execution result will continue.
    /// </summary>
    /// <remarks>
    /// If the current continuation result is going to be returned to the Foreground, but the Foreground context is shutting down and not available anymore, the current task result will be discarded.
    /// </remarks>
    public enum EvergineTaskContinueOn
    {
        /// <summary>
        /// The current task continues on the current context.
        /// Same context will be used for finished or non-completed tasks.
        /// 
        /// Currently: Foreground.
        /// </summary>
        Default = 0,

        /// <summary>
        /// The current task continues in the Foreground context (main thread).
        /// 
        /// Finished tasks will be continued on Foreground.
        /// Non-completed tasks will be continued on Background.
        /// </summary>
        Foreground,

        /// <summary>
        /// The current task continues on a new Task with Background context (not bound to main thread).
        /// Can safely wait, do some file/network IO or heavy-memory cpu-bound task.
        /// 
        /// Finished tasks will be continued on ThreadPool.
        /// Non-completed tasks will be continued on Background.
        /// </summary>
        Background,

        /// <summary>
        /// The current task continues on a new Task with ThreadPool context.
        /// Doesn't reuse the ThreadPool thread.
        /// Only usefull for heavy-cpu bound loops that need to scale up, but you can not waste a ThreadPool thread.
        /// 
        /// All tasks will be continued on ThreadPool.
        /// </summary>
        ThreadPool,
    }
}
