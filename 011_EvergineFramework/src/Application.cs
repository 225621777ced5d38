using System;
using Evergine.Framework.Services;

namespace Evergine.Framework
{
    /// <summary>
    /// Base of an application: the container of its services and the frame calls of its host.
    /// </summary>
    public abstract class Application
    {
        private readonly Clock clock;

        /// <summary>
        /// Initializes a new instance of the <see cref="Application"/> class; it becomes
        /// <see cref="Current"/>.
        /// </summary>
        protected Application()
        {
            Current = this;
            this.Container = new Container();
            this.Container.RegisterInterceptor(new ServiceInterceptor());
            this.clock = new Clock();
            this.Container.RegisterInstance(this.clock);
        }

        /// <summary>
        /// Gets the running application.
        /// </summary>
        public static Application Current { get; private set; }

        /// <summary>
        /// Gets the container of the application services.
        /// </summary>
        public Container Container { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the application runs inside the editor.
        /// </summary>
        public bool IsEditor { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the render uses its low profile.
        /// </summary>
        public bool IsLowProfile { get; protected set; }

        /// <summary>
        /// Initializes the application, once its host (window, graphics) is ready.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Updates one frame.
        /// </summary>
        /// <param name="gameTime">The time since the previous frame.</param>
        public virtual void UpdateFrame(TimeSpan gameTime)
        {
            this.clock.Update(gameTime);
            Threading.ForegroundTaskScheduler.Foreground.ExecuteQueuedTasks();
        }

        /// <summary>
        /// Draws one frame.
        /// </summary>
        /// <param name="gameTime">The time since the previous frame.</param>
        public virtual void DrawFrame(TimeSpan gameTime)
        {
            this.clock.Draw();
        }

        /// <summary>
        /// Releases the application services.
        /// </summary>
        public virtual void Finish()
        {
            this.Container.Dispose();
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>
        /// Runs the life cycle of the services when the container makes them.
        /// </summary>
        private class ServiceInterceptor : ContainerInterceptor<Service>
        {
            public override void OnRegistered(Type type)
            {
            }

            public override void OnUnregistered(Type type)
            {
            }

            protected override void OnInstanced(Service instance)
            {
                instance.BaseInitialize();
            }
        }
    }
}
