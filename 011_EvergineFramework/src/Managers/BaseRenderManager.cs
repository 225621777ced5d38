using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// RenderManager class.
    /// </summary>
    /// <seealso cref="Evergine.Framework.SceneManager" />
    public abstract class BaseRenderManager : SceneManager
    {
        /// <summary>
        /// Call before scene manager is rendered.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArgs">Event args</param>
        public event EventHandler OnPreRender;

        /// <summary>
        /// Call after scene manager is rendered.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArgs">Event args</param>
        public event EventHandler OnPostRender;

        /// <summary>
        /// Fired when a camera has been added to the render manager.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="camera">Camera added</param>
        public event EventHandler<Camera> OnAddCamera;

        /// <summary>
        /// Fired when a camera has been removed to the render manager.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="camera">Camera removed</param>
        public event EventHandler<Camera> OnRemoveCamera;

        /// <summary>
        /// Fired when a light has been added to the render manager.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="light">Light added</param>
        public event EventHandler<Light> OnAddLight;

        /// <summary>
        /// Fired when a light has been removed to the render manager.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="light">Light removed</param>
        public event EventHandler<Light> OnRemoveLight;

        /// <summary>
        /// Fired when a drawable has been added to the render manager.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="drawable">Drawable added</param>
        public event EventHandler<Drawable> OnAddDrawable;

        /// <summary>
        /// Fired when a drawable has been removed to the render manager.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="drawable">Drawable removed</param>
        public event EventHandler<Drawable> OnRemoveDrawable;

        /// <summary>
        /// The render pipeline
        /// </summary>
        [IgnoreEvergine]
        public RenderPipeline RenderPipeline;

        /// <summary>
        /// The drawables list
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public List<Drawable> Drawables;

        /// <summary>
        /// The cameras list
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public List<Camera> Cameras;

        /// <summary>
        /// The lights list
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public List<Light> Lights;

        /// <summary>
        /// Gets or sets the 3D active camera
        /// </summary>
        [IgnoreEvergine]
        public virtual Camera3D ActiveCamera3D { get; set; }

        /// <summary>
        /// Gets or sets the 2D active camera
        /// </summary>
        [IgnoreEvergine]
        public virtual Camera2D ActiveCamera2D { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRenderManager"/> class.
        /// </summary>
        public BaseRenderManager()
        {
            // The lists are created once and exposed as public fields; callers may mutate them
            // directly and bypass the add and remove events.
            this.Drawables = new List<Drawable>();
            this.Cameras = new List<Camera>();
            this.Lights = new List<Light>();
        }

        /// <summary>
        /// Adds the drawable.
        /// </summary>
        /// <param name="drawable">The drawable.</param>
        /// <exception cref="System.InvalidOperationException">RenderManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">drawable</exception>
        public virtual void AddDrawable(Drawable drawable)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("RenderManager is detached");
            }

            // Discard assignment used purely to throw on null after the attachment check.
            _ = drawable ?? throw new ArgumentNullException(nameof(drawable));

            // Duplicates are not checked, so adding the same drawable twice lists it twice and
            // fires the add event twice.
            this.Drawables.Add(drawable);

            this.FireOnAddDrawable(drawable);
        }

        /// <summary>
        /// Removes the drawable.
        /// </summary>
        /// <param name="drawable">The drawable.</param>
        /// <exception cref="System.InvalidOperationException">RenderManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">drawable</exception>
        public virtual void RemoveDrawable(Drawable drawable)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("RenderManager is detached");
            }

            _ = drawable ?? throw new ArgumentNullException(nameof(drawable));

            // The remove event fires even when the drawable was not in the list.
            this.Drawables.Remove(drawable);

            this.FireOnRemoveDrawable(drawable);
        }

        /// <summary>
        /// Adds the camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <exception cref="System.InvalidOperationException">RenderManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">camera</exception>
        public virtual void AddCamera(Camera camera)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("RenderManager is detached");
            }

            _ = camera ?? throw new ArgumentNullException(nameof(camera));

            this.Cameras.Add(camera);

            // Only the first 3D camera becomes active automatically. Later cameras never replace
            // an existing active camera.
            if (camera is Camera3D camera3D && this.ActiveCamera3D == null)
            {
                this.ActiveCamera3D = camera3D;
            }
            else if (camera is Camera2D camera2D && this.ActiveCamera2D == null)
            {
                this.ActiveCamera2D = camera2D;
            }

            this.FireOnAddCamera(camera);
        }

        /// <summary>
        /// Removes the camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <exception cref="System.InvalidOperationException">RenderManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">camera</exception>
        public virtual void RemoveCamera(Camera camera)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("RenderManager is detached");
            }

            _ = camera ?? throw new ArgumentNullException(nameof(camera));

            // Clears the active camera only when the removed camera is that camera. No other 3D
            // camera is promoted, so ActiveCamera3D stays null until set again or until another 3D
            // camera is added.
            if (this.ActiveCamera3D == (camera as Camera3D))
            {
                this.ActiveCamera3D = null;
            }

            if (this.ActiveCamera2D == (camera as Camera2D))
            {
                this.ActiveCamera2D = null;
            }

            this.Cameras.Remove(camera);

            this.FireOnRemoveCamera(camera);
        }

        /// <summary>
        /// Adds the light.
        /// </summary>
        /// <param name="light">The light.</param>
        public virtual void AddLight(Light light)
        {
            // Unlike drawables and cameras, lights have no attachment or null check, so null can
            // be stored and the event fires with it.
            this.Lights.Add(light);

            this.FireOnAddLight(light);
        }

        /// <summary>
        /// Remove the light.
        /// </summary>
        /// <param name="light">The light.</param>
        public virtual void RemoveLight(Light light)
        {
            // The remove event fires whether or not the light was present.
            this.Lights.Remove(light);

            this.FireOnRemoveLight(light);
        }

        /// <summary>
        /// Adds the render object.
        /// </summary>
        /// <param name="objectInfo">The object information.</param>
        /// <param name="drawable">parent</param>
        public abstract void AddRenderObject(BaseROI objectInfo, Drawable drawable = null);

        /// <summary>
        /// Removes the render object.
        /// </summary>
        /// <param name="objectInfo">The object information.</param>
        public abstract void RemoveRenderObject(BaseROI objectInfo);

        /// <summary>
        /// Draws the specified graphics context.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public abstract void Draw(TimeSpan gameTime);

        /// <summary>
        /// Fires the OnPreRender event.
        /// </summary>
        protected void FireOnPreRender()
        {
            // Null event args are passed rather than EventArgs.Empty; handlers must not
            // dereference them.
            this.OnPreRender?.Invoke(this, null);
        }

        /// <summary>
        /// Fires the OnPostRender event.
        /// </summary>
        protected void FireOnPostRender()
        {
            this.OnPostRender?.Invoke(this, null);
        }

        /// <summary>
        /// Fires the on add drawable event
        /// </summary>
        /// <param name="drawable">The drawable</param>
        protected void FireOnAddDrawable(Drawable drawable)
        {
            this.OnAddDrawable?.Invoke(this, drawable);
        }

        /// <summary>
        /// Fires the on remove drawable event
        /// </summary>
        /// <param name="drawable">The drawable</param>
        protected void FireOnRemoveDrawable(Drawable drawable)
        {
            this.OnRemoveDrawable?.Invoke(this, drawable);
        }

        /// <summary>
        /// Fires the on add camera event
        /// </summary>
        /// <param name="camera">The camera</param>
        protected void FireOnAddCamera(Camera camera)
        {
            this.OnAddCamera?.Invoke(this, camera);
        }

        /// <summary>
        /// Fires the on remove camera event
        /// </summary>
        /// <param name="camera">The camera</param>
        protected void FireOnRemoveCamera(Camera camera)
        {
            this.OnRemoveCamera?.Invoke(this, camera);
        }

        /// <summary>
        /// Fires the on add light event
        /// </summary>
        /// <param name="light">The light</param>
        protected void FireOnAddLight(Light light)
        {
            this.OnAddLight?.Invoke(this, light);
        }

        /// <summary>
        /// Fires the on remove light event
        /// </summary>
        /// <param name="light">The light</param>
        protected void FireOnRemoveLight(Light light)
        {
            this.OnRemoveLight?.Invoke(this, light);
        }
    }
}
