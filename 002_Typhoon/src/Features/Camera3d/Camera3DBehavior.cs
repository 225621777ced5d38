/*
 * Flies, pans, zooms, centers and orbits a 3D camera. Each Update either runs a free-move path or
 * an automatic path. The free-move path clears the movement struct, fills it from the keyboard and
 * then the mouse, and applies it to the transform. The automatic path smooth-damps toward a target
 * set by CenterTo or CenterInBoundingBox, or rotates around a center set by
 * OrbitAroundBoundingBox. SetOrthogonalView animates the projection between the orthographic and
 * perspective matrices built in OnAttached, so OnAttached must run first.
 */
namespace Typhoon.Features.Camera3d
{
    using Evergine.Bindings.Imguizmo;
    using Evergine.Common.Input;
    using Evergine.Common.Input.Keyboard;
    using Evergine.Common.Input.Mouse;
    using Evergine.Framework;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Services;
    using Evergine.Components;
    using Evergine.Components.Graphics3D;
    using Evergine.Components.WorkActions;
    using Evergine.Mathematics;
    using System;
    using System.Text;

    /// <summary>
    /// Simple behavior to move and rotate a camera3D.
    /// </summary>
    public class Camera3DBehavior : Behavior
    {
        // Component's attibutes
        public float MaxSpeedMultiplier = 20;
        /// <summary>
        /// MaxSpeedMultiplier and MinSpeedMultiplier clamp currentSpeed relative to speed when the
        /// wheel is scrolled with the right button held; with speed 4 the range is 0.4 to 80.
        /// </summary>
        public float MinSpeedMultiplier = 0.1f;
        /// <summary>
        /// Smoothing time passed to SmoothDamp while centering; smaller values arrive sooner.
        /// </summary>
        public float CenteringTime = 0.1f;
        /// <summary>
        /// Added to the sphere radius in CenterTo only; CenterInBoundingBox does not use it.
        /// </summary>
        public float CenteringMargin = 0.3f;
        /// <summary>
        /// Set by SetOrthogonalView. While true, a plain scroll changes orthoZoom instead of moving
        /// the camera forward.
        /// </summary>
        internal bool OrthoEnable = false;

        /// <summary>
        /// The struct that contains auxiliar values for movement.
        /// </summary>
        struct MoveStruct
        {
            // Action values
            public bool RightMouseButtonPressed;
            /// <summary>
            /// Set each frame by HandleMouse. The right button takes priority over the middle
            /// button and scrolling in UpdatePositionAndOrientation.
            /// </summary>
            public bool MiddleMouseButtonPressed;
            public bool MouseScrolling;

            // Position values
            public float MoveForward;
            /// <summary>
            /// The keyboard writes the current multiplier (0.5, 1 or 2) into these fields. The
            /// mouse writes scroll or drag amounts into MoveForward, MoveUp and MoveLeft, and those
            /// can be negative.
            /// </summary>
            public float MoveBackward;
            public float MoveLeft;
            public float MoveRight;
            public float MoveUp;
            public float MoveDown;

            // Rotation values
            public float Yaw;
            /// <summary>
            /// The arrow keys set Pitch and Yaw to plus or minus the multiplier; mouse look
            /// overwrites them with the scaled pointer delta.
            /// </summary>
            public float Pitch;
            public float Roll;

            /// <summary>
            /// Clears all data.
            /// </summary>
            public void Clear()
            {
                // Action flags
                this.RightMouseButtonPressed = false;
                this.MiddleMouseButtonPressed = false;
                this.MouseScrolling = false;

                // Position values
                this.MoveForward = 0;
                this.MoveBackward = 0;
                this.MoveLeft = 0;
                this.MoveRight = 0;
                this.MoveUp = 0;
                this.MoveDown = 0;

                // Rotation values
                this.Yaw = 0;
                this.Pitch = 0;
                this.Roll = 0;
            }

            /// <summary>
            /// Transforms the struct to string format.
            /// </summary>
            public override string ToString()
            {
                // Formats only the nine movement and rotation values; the three action flags are
                // not included.
                StringBuilder sbuilder = new StringBuilder();

                sbuilder.Append("FW = ");
                sbuilder.Append(this.MoveForward);
                sbuilder.Append("; BW = ");
                sbuilder.Append(this.MoveBackward);

                sbuilder.Append("; L = ");
                sbuilder.Append(this.MoveLeft);
                sbuilder.Append("; R = ");
                sbuilder.Append(this.MoveRight);

                sbuilder.Append("; U = ");
                sbuilder.Append(this.MoveUp);
                sbuilder.Append("; D = ");
                sbuilder.Append(this.MoveDown);

                sbuilder.Append("; Yaw = ");
                sbuilder.Append(this.Yaw);
                sbuilder.Append("; Pitch = ");
                sbuilder.Append(this.Pitch);
                sbuilder.Append("; Roll = ");
                sbuilder.Append(this.Roll);

                return sbuilder.ToString();
            }
        }

        /// <summary>
        /// Must be exactly a Transform3D. The free-move, orbit and centering paths all write its
        /// position or rotation.
        /// </summary>
        [BindComponent(isExactType: true, isRequired: true)]
        private Transform3D transform = null;

        [BindComponent(false, true)]
        private Camera camera = null;

        /// <summary>
        /// Found in the scene by the Skybox tag. BlendToMatrix turns it off once an orthographic
        /// blend ends and back on when a perspective blend starts.
        /// </summary>
        [BindComponent(isExactType: true, source: BindComponentSource.Scene, tag: "Skybox")]
        private MeshRenderer skyboxRenderer = null;

        // Properties
        private float speed;
        /// <summary>
        /// World units per screen pixel, computed on the frame the middle button goes down. It
        /// keeps its last value if the rays miss the drag plane.
        /// </summary>
        private float panSensitivity;
        /// <summary>
        /// The translation speed actually applied. Setting Speed resets it, and scrolling with the
        /// right button changes it within the multiplier range.
        /// </summary>
        private float currentSpeed;

        /// <summary>
        /// Visible height of the orthographic volume; its width is this value times the display
        /// aspect ratio.
        /// </summary>
        private float orthoZoom = 10;

        private Vector3 targetPosition;
        private bool isCentering = false;
        /// <summary>
        /// Velocity state carried between frames by SmoothDamp. It is not reset when centering
        /// ends, so the next centering starts from its last value.
        /// </summary>
        private Vector3 currentCameraVelocity = Vector3.Zero;

        /// <summary>
        /// Both matrices are built in OnAttached. Only the orthographic one is rebuilt later, when
        /// the wheel zooms in orthographic mode.
        /// </summary>
        private Matrix4x4 orthogonalMatrix;
        private Matrix4x4 perpectiveMatrix;

        /// <summary>
        /// Movement controlling struct.
        /// </summary>        
        private MoveStruct moveStruct;

        private bool isMoving = false;

        /// <summary>
        /// The running projection blend. BlendToMatrix cancels it before starting a new one.
        /// </summary>
        private IWorkAction animation;

        /// <summary>
        /// Orbit controlling fields.
        /// </summary>
        private bool isOrbiting;
        /// <summary>
        /// Written by OrbitAroundBoundingBox. While isOrbiting is true, Update rotates the camera
        /// about orbitCenter at orbitSpeed radians per second.
        /// </summary>
        private Vector3 orbitCenter;
        private float orbitRadius;
        private float orbitSpeed;

        /// <summary>
        /// Initializes a new instance of the Camera3DBehavior class.
        /// </summary>
        public Camera3DBehavior()
        {
            // The Speed setter assigns both speed and currentSpeed, so the starting speed is 4.
            this.Speed = 4;
            this.SpeedAcceleration = 0.5f;
            this.RotationSpeed = 0.15f;
            this.MaxSpeedMultiplier = 20.0f;
            this.MinSpeedMultiplier = 0.1f;
            this.CenteringMargin = 0.3f;
            this.CenteringTime = 0.1f;
            this.TouchMoveAndOrientationRatio = 0.5f;
            // 85.5 degrees is about 1.492 radians; UpdatePositionAndOrientation clamps the X
            // rotation to plus or minus this value.
            this.MaxPitch = MathHelper.ToRadians(85.5f);

            // Starts with every movement value at zero; Update clears the struct again each frame.
            this.moveStruct.Clear();
        }

        /// <summary>
        /// Gets or sets the speed used to translate the camera.
        /// </summary>
        public float Speed
        {
            get
            {
                return this.speed;
            }
            set
            {
                this.speed = value;
                this.currentSpeed = value;
            }
        }

        /// <summary>
        /// Gets or sets the amount of units that speed will increase or decrease.
        /// </summary>
        public float SpeedAcceleration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the speed used to rotate the camera.
        /// </summary>
        public float RotationSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the max/min orientation pitch angle.
        /// </summary>
        public float MaxPitch
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets touch move and orientation ratio.
        /// </summary>
        public float TouchMoveAndOrientationRatio
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets if checks if the 3D camera can do zoom
        /// </summary>
        public bool DisableZoom
        {
            get;
            set;
        }


        /// <summary>
        /// Centers camera to a <see cref="BoundingSphere"/>.
        /// </summary>
        /// <param name="sphere">The sphere.</param>
        public void CenterTo(BoundingSphere sphere)
        {
            // Forward desde la matriz de mundo de la cámara
            var forward = this.transform.WorldTransform.Forward;
            // Only the camera's facing is used, so centering moves the camera without turning it.
            forward.Normalize();

            // Example: radius 2 and margin 0.3 give a desired distance of 2.3.
            float desiredDistance = sphere.Radius + this.CenteringMargin;
            Vector3 targetCenter = sphere.Center;

            // Cálculo del desplazamiento necesario
            double halfFovTangent = System.Math.Tan(this.camera.FieldOfView * 0.5f);
            // When the half-angle tangent is not positive, the desired distance is used as is.
            // Example: a field of view of pi/4 gives tan(pi/8) of about 0.414, so backOffset is
            // 2.3 / 0.414, about 5.55.
            double backOffset = (halfFovTangent > 0) ? desiredDistance / halfFovTangent : desiredDistance;
            // Continuing the example: sqrt(2.3^2 + 5.55^2) gives about 6.01.
            float distance = (float)System.Math.Sqrt(desiredDistance * desiredDistance + backOffset * backOffset);

            // Nueva posición: retrocedemos en la dirección forward
            this.targetPosition = targetCenter - forward * distance;

            // Overwrites any target already in progress. Update then stops reading input until the
            // camera is within 0.01 units of the target.
            this.isCentering = true;
        }

        /// <summary>
        /// Set orthogonal and perspective of 3D camera
        /// </summary>
        /// <param name="ortho">The orthogonal.</param>
        public void SetOrthogonalView(bool ortho)
        {

            OrthoEnable = ortho;
            // Keeps the ImGuizmo gizmos in the same projection mode as the camera.
            ImguizmoNative.ImGuizmo_SetOrthographic(ortho);
            if (ortho)
            {
                // Both directions blend over 0.3 seconds. The orthoEnable flag tells the blend
                // when to toggle the skybox.
                BlendToMatrix(this.orthogonalMatrix, 0.3f, ortho);
            }
            else
            {
                BlendToMatrix(this.perpectiveMatrix, 0.3f, ortho);
            }
        }

        /// <summary>
        /// Centers the in a bounding box.
        /// </summary>
        /// <param name="transformBoundingBox">The transform bounding box.</param>
        public void CenterInBoundingBox(BoundingBox transformBoundingBox)
        {

            // A default box is treated as nothing to frame. A call that arrives while centering is
            // already running is ignored.
            if (transformBoundingBox == default(BoundingBox) || this.isCentering)
            {
                return;
            }

            // quiero q hacia adelante tb se mueva bastante la cámara, por eso le pongo un 1 y antes no 
            // había nada. (si hay algo, se aleja n veces más). Simulando un field of view menor.
            float n = 1.0f;

            var size = transformBoundingBox.Max - transformBoundingBox.Min;
            // The largest extent of the box is used as its diameter.
            float diameter = Math.Max(size.X, Math.Max(size.Y, size.Z));

            float offset = 2f * (float)Math.Tan(0.5f * this.camera.FieldOfView);
            // Example: extents of 4, 2 and 1 give a diameter of 4. With a field of view of pi/4,
            // offset is 2 * 0.414 = 0.828, so distance is 4 / 0.828, about 4.83, and adding half
            // the diameter gives about 6.83.
            float distance = (n * diameter) / offset;
            distance += 0.5f * diameter;


            // Moves back along the current forward axis, so the box center ends up in the middle
            // of the view without rotating the camera.
            this.targetPosition = transformBoundingBox.Center - distance * this.camera.Transform.WorldTransform.Forward;

            this.isCentering = true;
        }

        /// <summary>
        /// Orbits the around a bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <param name="speed">The speed of rotation (radians per second).</param>
        public void OrbitAroundBoundingBox(BoundingBox boundingBox, float speed = 1.0f)
        {
            if (boundingBox == default(BoundingBox))
            {
                return;
            }

            // A second call while orbiting stops the orbit and leaves the camera where it is.
            if (this.isOrbiting)
            {
                this.isOrbiting = false;
                return;
            }

            Vector3 center = boundingBox.Center;
            Vector3 size = boundingBox.Max - boundingBox.Min;
            float diameter = System.Math.Max(size.X, System.Math.Max(size.Y, size.Z));

            float offset = 2f * (float)System.Math.Tan(0.5f * this.camera.FieldOfView);
            // Uses the same distance formula as CenterInBoundingBox with n equal to 1.
            float distance = diameter / offset;
            distance += 0.5f * diameter;

            this.orbitCenter = center;
            this.orbitRadius = distance;
            this.orbitSpeed = speed;

            // Calculate initial position at 20 degrees elevation
            float elevation = MathHelper.ToRadians(20.0f);
            // Example: a radius of 6.83 at 20 degrees gives about 6.42 horizontally (cos 0.940)
            // and 2.34 vertically (sin 0.342).
            float horizontalDistance = this.orbitRadius * (float)System.Math.Cos(elevation);
            float verticalDistance = this.orbitRadius * (float)System.Math.Sin(elevation);

            // Position camera on XZ plane at calculated elevation
            Vector3 initialPosition = orbitCenter + new Vector3(0, verticalDistance, horizontalDistance);
            this.transform.Position = initialPosition;
            // Faces the center. Update repeats this call every frame after each rotation step.
            this.transform.LookAt(orbitCenter, Vector3.Up, true);

            this.isOrbiting = true;
        }

        /// <summary>
        /// Called when [attached].
        /// </summary>
        protected override bool OnAttached()
        {
            bool update = base.OnAttached();

            var width = this.camera.Display.Width;
            var height = this.camera.Display.Height;
            // The aspect ratio comes from the display at attach time and is reused by both
            // projection matrices.
            var ratio = (float)width / (float)height;

            // Calculate orthogonal and perspective matrices to blend                      
            this.orthogonalMatrix = Matrix4x4.CreateOrthographic(this.orthoZoom * ratio, this.orthoZoom, camera.NearPlane, camera.FarPlane, renderTargetFlipped: true);
            this.perpectiveMatrix = Matrix4x4.CreatePerspectiveFieldOfView(this.camera.FieldOfView, ratio, camera.NearPlane, camera.FarPlane, true, true);

            return update;
        }

        /// <summary>
        /// Called when the component needs to be updated.
        /// You can't call this method directly. To execute an update use the UpdateManager class instead.
        /// </summary>
        /// <param name="gameTime">The elapsed game time since the last update.</param>
        protected override void Update(TimeSpan gameTime)
        {
            // Skips the whole frame until both bound components are present.
            if (this.transform == null || this.camera == null)
            {
                return;
            }

            // Input is handled only while no automatic motion is active. Centering takes
            // precedence over orbiting if both flags are set.
            if (!this.isCentering && !this.isOrbiting)
            {
                // Cleared first so that values from the previous frame never carry over when no
                // key or button is active.
                this.moveStruct.Clear();

                this.HandleInput();

                this.UpdatePositionAndOrientation((float)gameTime.TotalSeconds);
            }
            else
            {
                if (this.isCentering)
                {
                    this.transform.Position = Vector3.SmoothDamp(this.transform.Position, this.targetPosition, ref this.currentCameraVelocity, this.CenteringTime, (float)gameTime.TotalSeconds);
                    // A squared distance of 0.0001 means within 0.01 units. Once reached, manual
                    // control resumes on the next frame.
                    if (Vector3.DistanceSquared(this.transform.Position, this.targetPosition) < 0.0001f)
                    {
                        this.isCentering = false;
                    }
                }
                else if (this.isOrbiting)
                {
                    // Rotate the camera around the center point
                    float angle = this.orbitSpeed * (float)gameTime.TotalSeconds;
                    // Rotation is about the world Y axis, so both the radius and the 20-degree
                    // elevation stay the same over the orbit.
                    Matrix4x4 rotationMatrix = Matrix4x4.CreateRotationY(angle);

                    // Get current position relative to center
                    Vector3 offset = this.transform.Position - this.orbitCenter;

                    // Rotate the offset
                    offset = Vector3.Transform(offset, rotationMatrix);

                    // Set new position
                    this.transform.Position = this.orbitCenter + offset;

                    // Look at the center
                    this.transform.LookAt(this.orbitCenter, Vector3.Up, true);
                }
            }
        }

        /// <summary>
        /// Caculates the displacement.
        /// </summary>
        /// <param name="director">The director.</param>
        /// <param name="maxCurrentSpeed">The maximum current speed.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="displacement">The displacement.</param>
        private void Displacement(Vector3 director, float maxCurrentSpeed, float amount, ref Vector3 displacement)
        {
            // calculate the new position 
            float offset = maxCurrentSpeed * amount;

            // Example: speed 4, a 0.016 s frame and a Shift amount of 2 give an offset of 0.128
            // units along the direction.
            displacement.X += offset * director.X;
            displacement.Y += offset * director.Y;
            displacement.Z += offset * director.Z;
        }

        /// <summary>
        /// Updates the position and orientation.
        /// </summary>
        /// <param name="elapsed">The elapsed.</param>
        private void UpdatePositionAndOrientation(float elapsed)
        {
            // Movement uses the local axes, so the directions match the camera's own orientation.
            var currentTransform = this.transform.LocalTransform;

            // The per-frame step used by the right-button path only; the middle and scroll path
            // ignores speed and elapsed time.
            var maxCurrentSpeed = elapsed * this.currentSpeed;
            // The right button enables fly mode, combining keyboard translation with mouse or
            // arrow-key rotation.
            if (this.moveStruct.RightMouseButtonPressed)
            {
                if (!this.isMoving)
                {
                    this.isMoving = true;
                }

                Vector3 displacement = Vector3.Zero;

                // move forward/backward
                if (this.moveStruct.MoveForward != 0)
                {
                    this.Displacement(currentTransform.Forward, maxCurrentSpeed, this.moveStruct.MoveForward, ref displacement);
                }
                else if (this.moveStruct.MoveBackward != 0)
                {
                    this.Displacement(currentTransform.Backward, maxCurrentSpeed, this.moveStruct.MoveBackward, ref displacement);
                }

                // move left/right
                if (this.moveStruct.MoveLeft != 0)
                {
                    this.Displacement(currentTransform.Left, maxCurrentSpeed, this.moveStruct.MoveLeft, ref displacement);
                }
                else if (this.moveStruct.MoveRight != 0)
                {
                    this.Displacement(currentTransform.Right, maxCurrentSpeed, this.moveStruct.MoveRight, ref displacement);
                }

                // move up/down
                if (this.moveStruct.MoveUp != 0)
                {
                    this.Displacement(currentTransform.Up, maxCurrentSpeed, this.moveStruct.MoveUp, ref displacement);
                }
                else if (this.moveStruct.MoveDown != 0)
                {
                    this.Displacement(currentTransform.Down, maxCurrentSpeed, this.moveStruct.MoveDown, ref displacement);
                }

                this.transform.LocalPosition += displacement;

                // Camera orientation
                Vector3 orientation = this.transform.LocalRotation;
                // The step is fixed per frame. Example: a 10-pixel mouse move times 0.15 gives a
                // Yaw of 1.5, and 1.5 / 60 = 0.025 radians.
                orientation.Y += this.moveStruct.Yaw * 0.0166666675f; //1 / 60hz                  
                orientation.X += this.moveStruct.Pitch * 0.0166666675f; //1 / 60hz          
                // Clamping pitch keeps the camera from turning past nearly straight up or down.
                orientation.X = MathHelper.Clamp(orientation.X, -MaxPitch, MaxPitch);

                this.transform.LocalRotation = orientation;
            }
            else if (this.moveStruct.MiddleMouseButtonPressed || this.moveStruct.MouseScrolling)
            {
                // move forward/backward
                if (!this.isMoving)
                {
                    this.isMoving = true;
                }

                var displacement = Vector3.Zero;

                if (this.moveStruct.MoveLeft != 0)
                {
                    // A positive X drag moves the camera along its Left axis.
                    displacement += this.moveStruct.MoveLeft * currentTransform.Left;
                }

                if (this.moveStruct.MoveUp != 0)
                {
                    displacement += this.moveStruct.MoveUp * currentTransform.Up;
                }

                if (this.moveStruct.MoveForward != 0)
                {
                    displacement += this.moveStruct.MoveForward * currentTransform.Forward;
                }

                this.transform.LocalPosition += displacement;
            }
            else
            {
                if (this.isMoving)
                {
                    this.isMoving = false;
                }
            }
        }

        /// <summary>
        /// Handles the input.
        /// </summary>
        private void HandleInput()
        {
            this.HandleKeyboard();
            this.HandleMouse();
        }

        /// <summary>
        /// Handles the keyboard.
        /// </summary>
        private void HandleKeyboard()
        {
            var display = this.camera.Display;
            if (display == null)
            {
                return;
            }

            var KeyboardDispatcher = display.KeyboardDispatcher;

            float multiplier = 1.0f;
            // Shift doubles the multiplier and Control halves it. If both are held, Shift wins and
            // the multiplier is 2.
            if (KeyboardDispatcher.IsKeyDown(Keys.LeftShift))
            {
                multiplier *= 2.0f;
            }
            else if (KeyboardDispatcher.IsKeyDown(Keys.LeftControl))
            {
                multiplier /= 2.0f;
            }

            // W is checked before S, so W wins when both are pressed.
            if (KeyboardDispatcher.IsKeyDown(Keys.W))
            {
                this.moveStruct.MoveForward = multiplier;
            }
            else if (KeyboardDispatcher.IsKeyDown(Keys.S))
            {
                this.moveStruct.MoveBackward = multiplier;
            }

            if (KeyboardDispatcher.IsKeyDown(Keys.A))
            {
                this.moveStruct.MoveLeft = multiplier;
            }
            else if (KeyboardDispatcher.IsKeyDown(Keys.D))
            {
                this.moveStruct.MoveRight = multiplier;
            }

            if (KeyboardDispatcher.IsKeyDown(Keys.Q))
            {
                this.moveStruct.MoveUp = multiplier;
            }
            else if (KeyboardDispatcher.IsKeyDown(Keys.E))
            {
                this.moveStruct.MoveDown = multiplier;
            }

            // The arrow keys feed the same Pitch and Yaw values that mouse look writes, but they
            // rotate only while the right button is held.
            if (KeyboardDispatcher.IsKeyDown(Keys.Up))
            {
                this.moveStruct.Pitch = multiplier;
            }
            else if (KeyboardDispatcher.IsKeyDown(Keys.Down))
            {
                this.moveStruct.Pitch = -multiplier;
            }

            if (KeyboardDispatcher.IsKeyDown(Keys.Left))
            {
                this.moveStruct.Yaw = multiplier;
            }
            else if (KeyboardDispatcher.IsKeyDown(Keys.Right))
            {
                this.moveStruct.Yaw = -multiplier;
            }
        }

        /// <summary>
        /// Blends to specified Camera Matrix.
        /// </summary>
        /// <param name="targetMatrix">The target camera matrix.</param>
        /// <param name="duration">Animation duration.</param>
        private void BlendToMatrix(Matrix4x4 targetMatrix, float duration, bool orthoEnable)
        {
            // Cancels a blend that is still running or waiting, so two animations never write the
            // projection at the same time.
            if (this.animation?.State == WorkActionState.Running || this.animation?.State == WorkActionState.Waiting)
            {
                this.animation?.Cancel();
            }

            // Captured at the start, so a blend that interrupts another one starts from the partly
            // blended projection.
            var projection = this.camera.Projection;
            this.animation = new ActionWorkAction(() =>
               {
                   if(!orthoEnable)
                   {
                       // When switching to perspective, the skybox is turned back on before the
                       // blend starts.
                       this.skyboxRenderer.IsEnabled = true;

                   }
               }).ContinueWith(new FloatAnimationWorkAction(this.Owner, 0.0f, 1.0f, TimeSpan.FromSeconds(duration), EaseFunction.QuarticInOut, f =>
                {
                    // Lerps each matrix element from the start projection to the target, with f
                    // eased by QuarticInOut from 0 to 1.
                    var intervalMatrix = Matrix4x4.Lerp(projection, targetMatrix, f);
                    this.camera.SetCustomProjection(ref intervalMatrix);
                }))
                .ContinueWithAction(() =>
                {
                    // Sets the exact target at the end so no easing rounding is left. For the
                    // orthographic case, the skybox is turned off only after the blend finishes.
                    this.camera.SetCustomProjection(ref targetMatrix);
                    if (orthoEnable)
                    {
                        this.skyboxRenderer.IsEnabled = false;
                    }
                });
            this.animation.Run();
        }

        /// <summary>
        /// Handles the mouse.
        /// </summary>
        private void HandleMouse()
        {
            var display = this.camera.Display;
            if (display == null)
            {
                return;
            }

            var mouseDispatcher = display.MouseDispatcher;

            // With the right button held, the wheel changes speed instead of moving the camera.
            if (mouseDispatcher.ReadButtonState(MouseButtons.Right) == ButtonState.Pressed)
            {
                this.moveStruct.RightMouseButtonPressed = true;

                // Camera zoom if the scroll wheel is moved.		
                // Scroll wheel always moved speed and never change displacement. In this way, camera is not
                // affected by previous movements
                if (mouseDispatcher.ScrollDelta.Y != 0)
                {
                    // Example: speed 4 and acceleration 0.5; one scroll step up raises
                    // currentSpeed from 4 to 4.5, and the result is then clamped to the range 0.4
                    // to 80.
                    this.currentSpeed += mouseDispatcher.ScrollDelta.Y * this.SpeedAcceleration;

                    // Check max/min speed
                    this.currentSpeed = MathHelper.Min(this.speed * this.MaxSpeedMultiplier, MathHelper.Max(this.currentSpeed, this.speed * this.MinSpeedMultiplier));
                }

                // Moving the mouse right gives a negative Yaw.
                this.moveStruct.Yaw = -mouseDispatcher.PositionDelta.X * this.RotationSpeed;
                this.moveStruct.Pitch = -mouseDispatcher.PositionDelta.Y * this.RotationSpeed;
            }
            else
            {
                // DisableZoom blocks wheel zoom in both projection modes, but it does not block
                // speed changes made while the right button is held.
                if (mouseDispatcher.ScrollDelta.Y != 0 && !this.DisableZoom)
                {
                    if (this.OrthoEnable == true)
                    {
                        var ratio = (float)display.Width / (float)display.Height;
                        // Scrolling up shrinks the visible height. A step that would bring it to
                        // zero or below is ignored.
                        var newZoom = orthoZoom - mouseDispatcher.ScrollDelta.Y;
                        if (newZoom > 0)
                        {
                            orthoZoom = newZoom;
                        }
                        // The matrix is rebuilt with the current display ratio and applied at
                        // once, without a blend.
                        orthogonalMatrix = Matrix4x4.CreateOrthographic(this.orthoZoom * ratio, this.orthoZoom, camera.NearPlane, camera.FarPlane, renderTargetFlipped: true);
                        this.camera.SetCustomProjection(orthogonalMatrix);
                    }
                    else
                    {
                        // In perspective mode the scroll becomes a forward move, applied through
                        // the middle-button and scroll path of UpdatePositionAndOrientation.
                        this.moveStruct.MouseScrolling = true;
                        this.moveStruct.MoveForward = mouseDispatcher.ScrollDelta.Y;
                    }
                }

                // Movement pressing middle button mouse
                if (mouseDispatcher.ReadButtonState(MouseButtons.Middle) == ButtonState.Pressing)
                {
                    var pos = Vector3.Zero;

                    var plane1Up = pos + this.transform.WorldTransform.Up;
                    // The three points span a plane through the world origin that contains the
                    // camera's up and side axes, so the plane faces the camera.
                    var plane2Up = pos + Vector3.Cross(this.transform.WorldTransform.Up, this.transform.WorldTransform.Forward);
                    var dragPlane = new Plane(
                        pos,
                        plane1Up,
                        plane2Up);

                    // Casts rays from screen x = 0 and x = display width, both at y = 0, to
                    // measure how wide the screen is on the drag plane.
                    var ray1Position = Vector2.Zero;
                    var ray1 = default(Ray);
                    this.camera.CalculateRay(ref ray1Position, ref ray1);
                    ray1.Direction.Normalize();

                    var ray2Position = Vector2.UnitX * this.camera.Display.Width;
                    var ray2 = default(Ray);
                    this.camera.CalculateRay(ref ray2Position, ref ray2);
                    ray2.Direction.Normalize();

                    var dist1 = ray1.Intersects(dragPlane);
                    var dist2 = ray2.Intersects(dragPlane);

                    // When either ray misses the plane, the previous sensitivity is kept.
                    if (!dist1.HasValue || !dist2.HasValue)
                    {
                        return;
                    }

                    var p1 = ray1.Position + ray1.Direction * dist1.Value;
                    var p2 = ray2.Position + ray2.Direction * dist2.Value;

                    var distI = Vector3.Distance(p1, p2);
                    // Example: 10 world units across a 1000-pixel display gives 0.01 units per
                    // pixel, so a 50-pixel drag pans 0.5 units.
                    this.panSensitivity = distI / this.camera.Display.Width;

                }
                else if (mouseDispatcher.ReadButtonState(MouseButtons.Middle) == ButtonState.Pressed)
                {
                    this.moveStruct.MiddleMouseButtonPressed = true;

                    var posDelta = mouseDispatcher.PositionDelta;
                    // A positive Y delta moves the camera along its Up axis by that many pixels
                    // times panSensitivity.
                    this.moveStruct.MoveUp = posDelta.Y * this.panSensitivity;
                    this.moveStruct.MoveLeft = posDelta.X * this.panSensitivity;
                }
            }
        }
    }
}
