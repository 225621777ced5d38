namespace Evergine.Framework.Managers
{
    using Evergine.Mathematics;
    using System;

    /// <summary>
    /// Virtual screen properties manager.
    /// </summary>
    public class VirtualScreenManager : SceneManager
    {
        private float virtualWidth;
        private float virtualHeight;
        private float screenWidth;
        private float screenHeight;
        protected float width;
        protected float height;
        private StretchMode stretch;
        private float x, y;
        private float ratioX, ratioY;
        private float topEdge, bottomEdge, leftEdge, rightEdge;
        private bool expand;
        private RectangleF virtualScreenRectangle;
        private Matrix4x4 screenToVirtualTransform;

        /// <summary>
        /// Event called when the virtual screen manager is refreshed.
        /// </summary>
        public event EventHandler<VirtualScreenManager> OnRefresh;

        /// <summary>
        /// Gets the horizontal expand or reduce scale factor.
        /// </summary>
        /// <value>
        /// The ratio x.
        /// </value>
        public float RatioX => this.ratioX;

        /// <summary>
        /// Gets the virtual screen rectangle (a rectangle that represent the whole screen).
        /// </summary>
        /// <value>
        /// The virtual screen rectangle.
        /// </value>
        public RectangleF VirtualScreenRectangle => this.virtualScreenRectangle;

        /// <summary>
        /// Gets the vertical expand or reduce scale factor.
        /// </summary>
        /// <value>
        /// The ratio y.
        /// </value>
        public float RatioY => this.ratioY;

        /// <summary>
        /// Gets the top edge in virtual space.
        /// </summary>
        /// <value>
        /// The top edge.
        /// </value>
        public float TopEdge => this.topEdge;

        /// <summary>
        /// Gets the left edge in virtual space.
        /// </summary>
        /// <value>
        /// The left edge.
        /// </value>
        public float LeftEdge => this.leftEdge;

        /// <summary>
        /// Gets the right edge in virtual space.
        /// </summary>
        /// <value>
        /// The right edge.
        /// </value>
        public float RightEdge => this.rightEdge;

        /// <summary>
        /// Gets the bottom edge in virtual space.
        /// </summary>
        /// <value>
        /// The bottom edge.
        /// </value>
        public float BottomEdge => this.bottomEdge;

        /// <summary>
        /// Gets or sets the virtual width in which the developer design.
        /// </summary>
        public float VirtualWidth
        {
            get
            {
                // Before the manager starts, the reported virtual size is the current screen size,
                // not the stored design size.
                if (!this.IsStarted)
                {
                    return this.screenWidth;
                }

                return this.virtualWidth;
            }

            set
            {
                this.virtualWidth = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the virtual height in which the developer design.
        /// </summary>
        public float VirtualHeight
        {
            get
            {
                if (!this.IsStarted)
                {
                    return this.screenHeight;
                }

                return this.virtualHeight;
            }

            set
            {
                this.virtualHeight = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets the screen width get by graphics context provider.
        /// </summary>
        public float ScreenWidth => this.screenWidth;

        /// <summary>
        /// Gets the screen height get by graphics context provider.
        /// </summary>
        public float ScreenHeight => this.screenHeight;

        /// <summary>
        /// Gets or sets the  virtual screen stretch policy.
        /// </summary>
        public StretchMode Stretch
        {
            get
            {
                return this.stretch;
            }

            set
            {
                // Only a real change triggers Refresh. The other setters refresh on every
                // assignment.
                if (this.stretch != value)
                {
                    this.stretch = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the screen can expand the virtual dimension or not.
        /// </summary>
        public bool Expand
        {
            get
            {
                return this.expand;
            }

            set
            {
                this.expand = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets the screen to virtual coordinates conversion transform.
        /// </summary>
        /// <value>
        /// The screen to virtual transform.
        /// </value>
        public Matrix4x4 ScreenToVirtualTransform => this.screenToVirtualTransform;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualScreenManager" /> class.
        /// </summary>
        public VirtualScreenManager()
        {
            // Disabled by default: ratios are 1, offsets are 0 and the transform is the identity
            // until IsEnabled is set and Refresh runs.
            this.IsEnabled = false;
            this.virtualWidth = 1280;
            this.virtualHeight = 720;
            this.stretch = StretchMode.Uniform;
            this.expand = true;
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            this.Refresh();
            return base.OnAttached();
        }

        /// <summary>
        /// Refresh all values.
        /// </summary>
        public void Refresh()
        {
            // With no scene, camera or display, the screen size becomes 0. Every ratio is then 0,
            // and the ToVirtual methods divide by zero.
            var activeCamera2D = this.Scene?.Managers?.RenderManager?.ActiveCamera2D;
            var activeDisplay = activeCamera2D?.Display;
            this.screenWidth = activeDisplay?.Width ?? 0;
            this.screenHeight = activeDisplay?.Height ?? 0;

            this.GetVirtualScreenManagerProperties(this.screenWidth, this.screenHeight, out this.x, out this.y, out this.ratioX, out this.ratioY, out this.leftEdge, out this.rightEdge, out this.topEdge, out this.bottomEdge);

            // The matrix maps through the ratios and the virtual edges only while enabled. When
            // disabled, screen and virtual coordinates coincide.
            if (this.IsEnabled)
            {
                var scaleTransform = Matrix4x4.CreateScale(new Vector3(1 / this.ratioX, 1 / this.ratioY, 1));
                var translation = Matrix4x4.CreateTranslation(new Vector3(this.leftEdge, this.topEdge, 0));
                Matrix4x4.Multiply(ref scaleTransform, ref translation, out this.screenToVirtualTransform);
            }
            else
            {
                this.screenToVirtualTransform = Matrix4x4.Identity;
            }

            this.virtualScreenRectangle = new RectangleF()
            {
                X = this.leftEdge,
                Y = this.topEdge,
                Width = this.rightEdge - this.leftEdge,
                Height = this.bottomEdge - this.topEdge,
            };

            // Listeners are raised after every field is updated, so they read a consistent state.
            this.OnRefresh?.Invoke(this, this);
        }

        /// <summary>
        /// Computes the scale ratios, the screen offset (x, y) of the virtual origin, and the
        /// visible virtual edges. A zero virtual width or height makes the ratios infinite.
        /// </summary>
        internal void GetVirtualScreenManagerProperties(float screenWidth, float screenHeight, out float x, out float y, out float ratioX, out float ratioY, out float leftEdge, out float rightEdge, out float topEdge, out float bottomEdge)
        {

            if (this.IsEnabled)
            {
                switch (this.stretch)
                {
                    case StretchMode.Fill:
                        {
                            x = 0;
                            y = 0;
                            // Fill scales each axis independently, so the aspect ratio is not kept
                            // and there are no bars.
                            ratioX = screenWidth / this.virtualWidth;
                            ratioY = screenHeight / this.virtualHeight;
                        }

                        break;
                    case StretchMode.Uniform:
                        {
                            // Uniform keeps one ratio on both axes and letterboxes. Example: a
                            // 1280x720 design on 1920x1200 tries 1200/720≈1.667, but 2133 > 1920,
                            // so the ratio becomes 1.5 and y = (1200 - 1080) / 2 = 60.
                            if (this.virtualWidth >= this.virtualHeight)
                            {
                                ratioY = screenHeight / this.virtualHeight;
                                // Without expand, the ratio is capped at 1, so the design may
                                // shrink but is never enlarged.
                                if (!this.expand && ratioY > 1)
                                {
                                    ratioY = 1;
                                }

                                var widthCalculated = this.virtualWidth * ratioY;
                                if (screenWidth < widthCalculated)
                                {
                                    ratioX = screenWidth / this.virtualWidth;
                                    ratioY = ratioX;
                                    x = 0;
                                    y = (screenHeight - (this.virtualHeight * ratioY)) / 2;
                                }
                                else
                                {
                                    ratioX = ratioY;
                                    x = (screenWidth - (this.virtualWidth * ratioX)) / 2;
                                    y = 0;
                                }
                            }
                            else
                            {
                                ratioX = screenWidth / this.virtualWidth;
                                if (!this.expand && ratioX > 1)
                                {
                                    ratioX = 1;
                                }

                                var heightCalculated = this.virtualHeight * ratioX;
                                if (screenHeight < heightCalculated)
                                {
                                    ratioY = screenHeight / this.virtualHeight;
                                    ratioX = ratioY;
                                    x = (screenWidth - (this.virtualWidth * ratioX)) / 2;
                                    y = 0;
                                }
                                else
                                {
                                    ratioY = ratioX;
                                    x = 0;
                                    y = (screenHeight - (this.virtualHeight * ratioY)) / 2;
                                }
                            }
                        }

                        break;
                    case StretchMode.UniformToFill:
                    default:
                        {
                            // UniformToFill takes the larger ratio and crops. Example: 1280x720 on
                            // 1920x1200 uses 1.667, giving x = (1920 - 2133.3) / 2 ≈ -106.7, so
                            // the sides fall off screen.
                            if (this.virtualWidth >= this.virtualHeight)
                            {
                                ratioX = screenWidth / this.virtualWidth;
                                var heightCalculated = this.virtualHeight * ratioX;
                                if (screenHeight > heightCalculated)
                                {
                                    ratioY = screenHeight / this.virtualHeight;
                                    ratioX = ratioY;
                                    x = (screenWidth - (this.virtualWidth * ratioX)) / 2;
                                    y = 0;
                                }
                                else
                                {
                                    ratioY = ratioX;
                                    x = 0;
                                    y = (screenHeight - (this.virtualHeight * ratioY)) / 2;
                                }
                            }
                            else
                            {
                                ratioY = screenHeight / this.virtualHeight;
                                var widthCalculated = this.virtualWidth * ratioY;
                                if (screenWidth > widthCalculated)
                                {
                                    ratioX = screenWidth / this.virtualWidth;
                                    ratioY = ratioX;
                                    x = 0;
                                    y = (screenHeight - (this.virtualHeight * ratioY)) / 2;
                                }
                                else
                                {
                                    ratioX = ratioY;
                                    x = (screenWidth - (this.virtualWidth * ratioX)) / 2;
                                    y = 0;
                                }
                            }
                        }

                        break;
                }

                // The edges are the virtual coordinates of the real screen borders. In the Uniform
                // example above, top = -(800 - 720) / 2 = -40 and bottom = 760, while left = 0 and
                // right = 1280.
                var tmpLeftEdge = ((screenWidth / ratioX) - this.virtualWidth) / 2.0f;
                var tmpTopEdge = ((screenHeight / ratioY) - this.virtualHeight) / 2.0f;

                leftEdge = -tmpLeftEdge;
                topEdge = -tmpTopEdge;
                rightEdge = this.virtualWidth + tmpLeftEdge;
                bottomEdge = this.virtualHeight + tmpTopEdge;
            }
            else
            {
                // When disabled, the edges are the raw screen bounds with a 1:1 mapping.
                leftEdge = 0;
                rightEdge = screenWidth;
                topEdge = 0;
                bottomEdge = screenHeight;

                x = 0;
                y = 0;
                ratioX = 1;
                ratioY = 1;
            }
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="position">Position in virtual coordinate.</param>
        /// <param name="scale">Scale in virtual coordinate.</param>
        public void ToScreen(ref Vector2 position, ref Vector2 scale)
        {
            position.X = position.X * this.RatioX + this.x;
            position.Y = position.Y * this.ratioY + this.y;
            scale.X *= this.ratioX;
            scale.Y *= this.ratioY;
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="rectangle">Input rectangle in virtual coordinate. It receives a rectangle converted in screen coordinate.</param>
        public void ToScreen(ref RectangleF rectangle)
        {
            rectangle.X = (rectangle.X * this.ratioX) + this.x;
            rectangle.Y = (rectangle.Y * this.ratioY) + this.y;
            rectangle.Width *= this.ratioX;
            rectangle.Height *= this.ratioY;
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="rectangle">Input rectangle in virtual coordinate. It receives a rectangle converted in screen coordinate.</param>
        public void ToScreen(ref Rectangle rectangle)
        {
            // The casts truncate toward zero, so fractional pixels are dropped and the result can
            // be one pixel short.
            rectangle.X = (int)((rectangle.X * this.ratioX) + this.x);
            rectangle.Y = (int)((rectangle.Y * this.ratioY) + this.y);
            rectangle.Width = (int)(rectangle.Width * this.ratioX);
            rectangle.Height = (int)(rectangle.Height * this.ratioY);
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="position">The input position in virtual coordinates. It receives a position converted in screen coordinates.</param>
        public void ToScreenPosition(ref Vector2 position)
        {
            position.X = (position.X * this.ratioX) + this.x;
            position.Y = (position.Y * this.ratioY) + this.y;
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="scale">The input scale in virtual coordinates. It receives a scale converted in screen coordinates.</param>
        public void ToScreenScale(ref Vector2 scale)
        {
            scale.X *= this.ratioX;
            scale.Y *= this.ratioY;
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="x">The input x coordinate in virtual space coordinates.</param>
        /// <returns>X coordinate in screen space.</returns>
        public float ToScreenX(float x)
        {
            return (x * this.ratioX) + this.x;
        }

        /// <summary>
        /// Converts from virtual to screen coordinates.
        /// </summary>
        /// <param name="y">The input y coordinate in virtual space coordinates.</param>
        /// <returns>Y coordinate in screen space.</returns>
        public float ToScreenY(float y)
        {
            return (y * this.ratioY) + this.y;
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="position">Position in screen coordinate.</param>
        /// <param name="scale">Scale in screen coordinate.</param>
        public void ToVirtual(ref Vector2 position, ref Vector2 scale)
        {
            // This is the inverse of ToScreen: the offset is subtracted first, then the result is
            // divided by the ratio.
            position.X = (position.X - this.x) / this.ratioX;
            position.Y = (position.Y - this.y) / this.ratioY;
            scale.X /= this.ratioX;
            scale.Y /= this.ratioY;
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="rectangle">Input rectangle in screen coordinate. It receives a rectangle converted in virtual coordinate.</param>
        public void ToVirtual(ref Rectangle rectangle)
        {
            rectangle.X = (int)((rectangle.X - this.x) / this.ratioX);
            rectangle.Y = (int)((rectangle.Y - this.y) / this.ratioY);
            rectangle.Width = (int)(rectangle.Width / this.ratioX);
            rectangle.Height = (int)(rectangle.Height / this.ratioY);
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="rectangle">Input rectangle in screen coordinate. It receives a rectangle converted in virtual coordinate.</param>
        public void ToVirtual(ref RectangleF rectangle)
        {
            rectangle.X = (rectangle.X - this.x) / this.ratioX;
            rectangle.Y = (rectangle.Y - this.y) / this.ratioY;
            rectangle.Width = rectangle.Width / this.ratioX;
            rectangle.Height = rectangle.Height / this.ratioY;
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="position">The input position in screen coordinates. It receives a position converted in virtual coordinates.</param>
        public void ToVirtualPosition(ref Vector2 position)
        {
            position.X = (position.X - this.x) / this.ratioX;
            position.Y = (position.Y - this.y) / this.ratioY;
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="scale">The input scale in screen coordinates. It receives a scale converted in virtual coordinates.</param>
        public void ToVirtualScale(ref Vector2 scale)
        {
            scale.X /= this.ratioX;
            scale.Y /= this.ratioY;
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="x">The input x coordinate in screen space coordinates.</param>
        /// <returns>X coordinate in virtual space.</returns>
        public float ToVirtualX(float x)
        {
            return (x - this.x) / this.ratioX;
        }

        /// <summary>
        /// Converts from screen to virtual coordinates.
        /// </summary>
        /// <param name="y">The input y coordinate in screen space coordinates.</param>
        /// <returns>Y coordinate in virtual space.</returns>
        public float ToVirtualY(float y)
        {
            return (y - this.y) / this.ratioY;
        }

        /// <summary>
        /// Update virtual width and height.
        /// </summary>
        /// <param name="virtualWidth">Design width.</param>
        /// <param name="virtualHeight">Design height.</param>
        /// <param name="stretch">How the screen adjust the design value.</param>
        /// <param name="expand">If you can expand the design value or only reduce them.</param>
        public void UpdateProperties(float virtualWidth, float virtualHeight, StretchMode stretch, bool expand = true)
        {
            this.virtualWidth = virtualWidth;
            this.virtualHeight = virtualHeight;
            this.stretch = stretch;
            this.expand = expand;
            this.Refresh();
        }

        internal void CopyValues(VirtualScreenManager virtualScreen)
        {
            // These read the public getters, so copying from a source that has not started yields
            // its screen size, not its design size.
            this.virtualWidth = virtualScreen.VirtualWidth;
            this.virtualHeight = virtualScreen.VirtualHeight;
            this.stretch = virtualScreen.Stretch;
            this.expand = virtualScreen.Expand;
            this.IsEnabled = virtualScreen.IsEnabled;
            this.Refresh();
        }
    }
}
