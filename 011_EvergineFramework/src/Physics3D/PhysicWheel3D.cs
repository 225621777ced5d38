using Evergine.Common.Attributes;
using Evergine.Components.Graphics3D;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// PhysicWheel3D Component. If you want to use a wheel you have to add this component as a child of a model.
    /// </summary>
    public class PhysicWheel3D : Component
    {
        /// <summary>
        /// The rotation axis in LocalSpace
        /// </summary>
        private Vector3 rotationAxis = Vector3.Right;
        /// <summary>
        /// The suspension direction in LocalSpace
        /// </summary>
        private Vector3 suspensionDirection = Vector3.Down;

        /// <summary>
        /// Indicate if this wheel is located in the front side of the car.
        /// </summary>
        [RenderProperty(Tooltip = "Indicate if this wheel is located in the front side of the car.")]
        public bool IsFrontWheel = false;

        /// <summary>
        /// Indicate if this wheel is driven by engine forces.
        /// </summary>
        [RenderProperty(Tooltip = "The wheel is driven by engine forces.")]
        public bool IsDriveWheel = true;

        /// <summary>
        /// Indicate if this wheel is affected by steering value.
        /// </summary>
        [RenderProperty(Tooltip = "Indicate if this wheel will be affeced by steering value.")]
        public bool IsSteerableWheel = false;

        /// <summary>
        /// Indicate if this wheel is affected by brake forces.
        /// </summary>
        [RenderProperty(Tooltip = "This wheel is affected by brake forces.")]
        public bool IsBrakableWheel = true;

        /// <summary>
        /// The PhysicVehicle3D father component.
        /// </summary>
        [BindComponent(isExactType: true, isRequired: false, source: BindComponentSource.ParentsSkipOwner)]
        private PhysicVehicle3D parentsPhysicVehicle = null;

        /// <summary>
        /// The PhysicVehicle3D that contains this wheel.
        /// </summary>
        private PhysicVehicle3D physicVehicle = null;
        /// <summary>
        /// Which PhysicVehicle3D this wheel registers with is chosen from these two fields.
        /// Changing either after Start re-runs RefreshVehicleEntity, so the wheel leaves its old
        /// vehicle before joining the new one.
        /// </summary>
        private PhysicVehicleSearchType searchVehicle = PhysicVehicleSearchType.ParentsSkipOwner;
        private string physicVehicleEntityPath = null;

        /// <summary>
        /// Indicate if you want to override the values of the physic vehicle for this wheel.
        /// </summary>
        [RenderProperty(Tag = 2)]
        public bool OverrideVehicleSettings = false;

        /// <summary>
        /// The max suspension force when OverrideVehicleSettings=true
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float MaxSuspensionForce = 6000;

        /// <summary>
        /// The max suspension travel when OverrideVehicleSettings=true
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float MaxSuspensionTravel = 5f;

        /// <summary>
        /// The suspension stiffness when OverrideVehicleSettings=true
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float SuspensionStiffness = 20f;

        /// <summary>
        /// The suspension compression when OverrideVehicleSettings=true
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float SuspensionCompression = 4.4f;

        /// <summary>
        /// The suspension damping when OverrideVehicleSettings=true
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float SuspensionDamping = 2.3f;

        /// <summary>
        /// The friction slip when OverrideVehicleSettings=true
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float FrictionSlip = 1000f;

        /// <summary>
        /// Gets or sets the SuspensionRestLength
        /// </summary>
        public float SuspensionRestLength { get; set; } = 0.2f;

        /// <summary>
        /// Gets the max suspension force
        /// </summary>
        internal float InternalMaxSuspensionForce => this.OverrideVehicleSettings ?
                                                   this.MaxSuspensionForce :
                                                   this.physicVehicle.MaxSuspensionForce;

        /// <summary>
        /// Gets the max suspension travel
        /// </summary>
        internal float InternalMaxSuspensionTravel => this.OverrideVehicleSettings ?
                                                    this.MaxSuspensionTravel :
                                                    this.physicVehicle.MaxSuspensionTravel;

        /// <summary>
        /// Gets the suspension stiffness
        /// </summary>
        internal float InternalSuspensionStiffness => this.OverrideVehicleSettings ?
                                                    this.SuspensionStiffness :
                                                    this.physicVehicle.SuspensionStiffness;

        /// <summary>
        /// Gets the suspension compression
        /// </summary>
        internal float InternalSuspensionCompression => this.OverrideVehicleSettings ?
                                                      this.SuspensionCompression :
                                                      this.physicVehicle.SuspensionCompression;

        /// <summary>
        /// Gets the suspension damping
        /// </summary>
        internal float InternalSuspensionDamping => this.OverrideVehicleSettings ?
                                                  this.SuspensionDamping :
                                                  this.physicVehicle.SuspensionDamping;

        /// <summary>
        /// Gets the friction slip
        /// </summary>
        internal float InternalFrictionSlip => this.OverrideVehicleSettings ?
                                                  this.FrictionSlip :
                                                  this.physicVehicle.FrictionSlip;

        /// <summary>
        /// Indicate how the physic vehicle will be searched.
        /// </summary>
        [RenderProperty(Tag = 1)]
        public PhysicVehicleSearchType SearchVehicle
        {
            get => searchVehicle;
            set
            {
                // Setting the same mode again is a no-op, so the wheel is not removed from and
                // re-added to its vehicle for nothing.
                if (searchVehicle != value)
                {
                    searchVehicle = value;
                    // Before Start the new mode is only stored. Start calls RefreshVehicleEntity
                    // itself, and the bound parent component may not be resolved yet.
                    if (IsStarted)
                    {
                        RefreshVehicleEntity();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the entity path to the PhysicsVehicle. Valid whe SearchVehicle is PhysicVehicleSearchType.FromEntityPath.
        /// </summary>
        [RenderProperty(AttachToTag = 1, AttachToValue = PhysicVehicleSearchType.FromEntityPath)]
        public string PhysicVehicleEntityPath
        {
            get => physicVehicleEntityPath;
            set
            {
                // The path is compared as a string, so setting an equal path does not search the
                // entity tree again.
                if (physicVehicleEntityPath != value)
                {
                    physicVehicleEntityPath = value;
                    // The path matters only when the search mode is FromEntityPath. A change still
                    // triggers a refresh, which also detaches and re-attaches the wheel when the
                    // mode is ParentsSkipOwner.
                    if (IsStarted)
                    {
                        RefreshVehicleEntity();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the internal wheel radius
        /// </summary>
        internal float InternalWheelRadius;

        /// <summary>
        /// Gets or sets the radius of the wheel (in local coordinates, before applying the scale)
        /// </summary>
        public float WheelRadius
        {
            get => this.wheelRadius;
            set
            {
                // InternalWheelRadius depends on this value, so it is recomputed only when the
                // value really changes and the component has started.
                if (this.wheelRadius != value)
                {
                    this.wheelRadius = value;
                    if (this.IsStarted)
                    {
                        this.RefreshWheelRadius();
                    }
                }
            }
        }
        /// <summary>
        /// This is a factor on the model's largest bounding-box side, not a length in world units.
        /// With a model, a box 0.8 units across scaled by 1 gives 0.5 * 0.8 = 0.4.
        /// </summary>
        private float wheelRadius = 0.5f;

        /// <summary>
        /// Gets or sets the rotation axis of the wheel
        /// </summary>
        public Vector3 RotationAxis
        {
            get => this.rotationAxis;
            set
            {
                // The axle is derived from this axis and the current chassis pose. A changed axis
                // is pushed into WheelAxleCS right away once the component has started.
                if (this.rotationAxis != value)
                {
                    this.rotationAxis = value;
                    if (this.IsStarted && this.physicVehicle != null)
                    {
                        this.RefreshWheelConnectionPoints();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the suspension direction
        /// </summary>
        public Vector3 SuspensionDirection
        {
            get => this.suspensionDirection;
            set
            {
                if (this.suspensionDirection != value)
                {
                    this.suspensionDirection = value;

                    // Before Start there may be no vehicle, and RefreshWheelConnectionPoints reads
                    // physicVehicle without a null check, so it is only called after Start and
                    // with a vehicle.
                    if (this.IsStarted && this.physicVehicle != null)
                    {
                        this.RefreshWheelConnectionPoints();
                    }
                }
            }
        }

        /// <summary>
        /// The model is optional. Without one, WheelRadius is used unscaled as the internal radius.
        /// </summary>
        [BindComponent(isExactType: false, isRequired: false)]
        private BaseModel model = null;

        /// <summary>
        /// The Transform3D component.
        /// </summary>
        [BindComponent]
        public Transform3D Transform3D = null;

        /// <summary>
        /// The MeshRenderer component.
        /// </summary>
        [BindComponent(isExactType: true, isRequired: false)]
        public MeshRenderer MeshRenderer = null;

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            if (this.model != null)
            {
                // This subscription lets a model change, such as a new mesh or bounds, rescale
                // InternalWheelRadius. OnDetached removes it, so the pair must stay together.
                this.model.Refreshed += this.MeshComponent_Refreshed;
            }

            return base.OnAttached();
        }

        /// <inheritdocs />
        protected override void OnActivated()
        {
            base.OnActivated();

            // On the first activation the wheel is added by Start through RefreshVehicleEntity.
            // This only re-adds it after a deactivate and reactivate cycle, to avoid adding it
            // twice.
            if (this.IsStarted)
            {
                this.AddWheelToVehicle();
            }
        }

        /// <summary>
        /// The forward direction in world space. Used by the physicsVehicle for apply correctlty the engine force
        /// </summary>
        internal Vector3 forwardWS;

        /// <summary>
        /// The axle in world space. Used by the physicsVehicle for apply correctlty the engine force
        /// </summary>
        internal Vector3 axle;

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();

            // The authored local orientation is kept so UpdateWheel can apply the simulated
            // rotation on top of it. This is read before the vehicle first moves the wheel.
            this.offsetOrientation = this.Transform3D.LocalOrientation;

            this.RefreshVehicleEntity();
        }

        private Quaternion offsetOrientation;

        /// <inheritdoc />
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            // The wheel always leaves its vehicle on deactivation. OnActivated adds it back if the
            // component has started.
            this.RemoveWheelFromVehicle();
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            base.OnDetached();

            if (this.model != null)
            {
                this.model.Refreshed -= MeshComponent_Refreshed;
            }
        }

        /// <summary>
        /// Searchs the physicVehicle entity.
        /// </summary>
        private void RefreshVehicleEntity()
        {
            // The old vehicle is released first, so a change of search mode or path never leaves
            // the wheel registered with two vehicles.
            this.RemoveWheelFromVehicle();

            if (this.searchVehicle == PhysicVehicleSearchType.ParentsSkipOwner)
            {
                this.physicVehicle = this.parentsPhysicVehicle;
            }
            else if (this.searchVehicle == PhysicVehicleSearchType.FromEntityPath)
            {
                // The lookup may return null, for example with a null or wrong path.
                // AddWheelToVehicle then returns early and the wheel stays unattached.
                this.physicVehicle = this.Managers.EntityManager.FindComponentFromEntityPath<PhysicVehicle3D>(this.physicVehicleEntityPath);
            }

            this.AddWheelToVehicle();
        }

        /// <summary>
        /// When the MeshComponent is refreshed, refresh the wheel radius.
        /// </summary>
        private void MeshComponent_Refreshed(object sender, EventArgs e)
        {
            this.RefreshWheelRadius();
        }

        /// <summary>
        /// Refreshes the wheel radius.
        /// </summary>
        private void RefreshWheelRadius()
        {
            float radius = this.WheelRadius;

            // The bounding box is nullable, and a model with no bounds keeps the plain
            // WheelRadius.
            if (this.model != null && this.model.BoundingBox != null)
            {
                // Full size is taken per axis, including the transform scale. For example, a half
                // extent of (0.2, 0.5, 0.5) with scale 2 gives (0.8, 2, 2).
                var boundingBox = this.model.BoundingBox.Value.HalfExtent * 2 * this.Transform3D.Scale;
                // The largest side is used, so the axis the wheel turns around does not matter. In
                // the example above this gives 0.5 * 2 = 1.
                radius = radius * Math.Max(boundingBox.X, Math.Max(boundingBox.Y, boundingBox.Z));
            }

            this.InternalWheelRadius = radius;
        }


        /// <summary>
        /// Adds the wheel to the actual PhysicVehicle.
        /// </summary>
        private void AddWheelToVehicle()
        {
            // With no vehicle there is nothing to attach to. This is also the guard that lets
            // RefreshWheelConnectionPoints assume a vehicle exists.
            if (this.physicVehicle == null)
            {
                return;
            }

            this.RefreshWheelRadius();
            // Driving state is reset on every attach, so a wheel moved to another vehicle does not
            // carry over steering, force or rotation.
            this.Steering = 0;
            this.EngineForce = 0;
            this.Rotation = 0;
            this.DeltaRotation = 0;
            this.Brake = 0;

            // Roll influence is set to 0.1 here on each attach. The field's own summary says the
            // default is 1, but the code sets 0.1.
            this.RollInfluence = 0.1f;

            // Connection points must be set before AddWheel, since they are expressed in the space
            // of this vehicle's chassis.
            this.RefreshWheelConnectionPoints();

            this.physicVehicle.AddWheel(this);
        }

        /// <summary>
        /// Refresh the wheel direction and axle, using local to Chassis transforms.
        /// </summary>
        private void RefreshWheelConnectionPoints()
        {
            // The wheel's world pose is brought into chassis space using only the chassis position
            // and orientation. Chassis scale is left out of the inverse.
            var chassisTransform = this.physicVehicle.Transform3D;

            Vector3 chassisPos = chassisTransform.Position;
            Quaternion chassisOrientation = chassisTransform.Orientation;

            Matrix4x4 invChassisMatrix = default;
            Matrix4x4.CreateFromTR(ref chassisPos, ref chassisOrientation, out invChassisMatrix);
            invChassisMatrix.Invert();

            // This matrix takes wheel-local directions into chassis space and is used for both the
            // suspension direction and the axle.
            Matrix4x4 localToChassisMatrix = (this.Transform3D.WorldTransform * invChassisMatrix);
            Vector3 localPosition = Vector3.Transform(this.Transform3D.Position, invChassisMatrix);

            var suspensionDirectionLocal = Vector3.TransformNormal(this.SuspensionDirection, localToChassisMatrix);
            // The axis is negated before the transform. The sign test below may flip it back, so
            // the final sign is decided only by that test.
            var rotationAxis = Vector3.TransformNormal(-this.RotationAxis, localToChassisMatrix);

            var chassisForward = Vector3.Forward;

            // This side vector is taken from the chassis-space suspension direction and the
            // chassis forward vector in chassis space.
            var chassesSide = Vector3.Cross(suspensionDirectionLocal, chassisForward);
            float dotAxlewithSide = Vector3.Dot(chassesSide, rotationAxis);
            // The axle is made to point the same way as the side vector. Wheels on both sides of
            // the car then share one spin convention, whatever their model's axis sign is.
            if (dotAxlewithSide < 0)
            {
                rotationAxis *= -1.0f;
            }

            // Connection point of wheel in chassis space
            this.ChassisConnectionPointCS = localPosition;
            this.WheelDirectionCS = suspensionDirectionLocal;
            this.WheelAxleCS = rotationAxis;
        }

        /// <summary>
        /// Removes the wheel from the actual PhysicVehicle.
        /// </summary>
        private void RemoveWheelFromVehicle()
        {
            // If no vehicle was ever found, there is nothing to remove. This makes repeated
            // deactivation or refresh harmless.
            if (this.physicVehicle == null)
            {
                return;
            }

            this.physicVehicle.RemoveWheel(this);
        }

        /// <summary>
        /// The wheel engine force
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float EngineForce;

        /// <summary>
        /// The wheel steering
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float Steering;

        /// <summary>
        /// The wheel brake
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float Brake;

        /// <summary>
        /// The wheel delta rotation. (only need by the vehicle raycast)
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float DeltaRotation;

        /// <summary>
        /// The wheel absolute rotation. (only need by the vehicle raycast)
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float Rotation;

        /// <summary>
        /// The forward impulse of this wheel
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float ForwardImpulse;

        /// <summary>
        /// The side impulse of this wheel
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float SideImpulse;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public Vector3 ChassisConnectionPointCS;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        internal float ClippedInvContactDotSuspension;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public WheelRaycastInfo RaycastInfo;

        /// <summary>
        /// Wheel roll influence (default is 1, bigger values will make the chassis more bumpy, less values will smoothen the chassis roll)
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        internal float RollInfluence;

        /// <summary>
        /// HPP - skid on the ground = how much did the tires scrub? Range from 0 to 1
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        internal float SkidInfo;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float SuspensionRelativeVelocity;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public Vector3 WheelAxleCS;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public Vector3 WheelDirectionCS;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float WheelsSuspensionForce;

        /// <summary>
        /// For internal use.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public Matrix4x4 WheelTransform;

        /// <summary>
        /// Updates the wheel.
        /// </summary>
        internal void UpdateWheel()
        {
            // WheelTransform is written by the vehicle simulation. This method only copies it onto
            // the entity.
            var wheelTransform = this.WheelTransform;
            var up = wheelTransform.Up;
            var fwd = wheelTransform.Forward;

            Quaternion newOrienation = default;
            // Only the forward and up vectors are used, so any scale or shear in WheelTransform is
            // dropped from the orientation.
            Quaternion.CreateFromLookAt(ref fwd, ref up, out newOrienation);


            this.Transform3D.Position = wheelTransform.Translation;
            // The authored offset is applied after the simulated rotation, so a model built with a
            // different rest pose still lines up.
            this.Transform3D.Orientation = newOrienation * this.offsetOrientation;
        }

        /// <summary>
        /// Data of raycast information for wheel
        /// </summary>
        public struct WheelRaycastInfo
        {
            /// <summary>
            /// The contact normal in world space.
            /// </summary>
            public Vector3 ContactNormalWS;

            /// <summary>
            /// The contact position in world space.
            /// </summary>
            public Vector3 ContactPointWS;

            /// <summary>
            /// The ground object reference that touches the wheel.
            /// </summary>
            public IPhysicBody3D GroundObject;

            /// <summary>
            /// Hardpoint position in world space.
            /// </summary>
            public Vector3 HardPointWS;

            /// <summary>
            /// Indicates if wheel is in contact with the ground or not. 
            /// </summary>
            public bool IsInContact;

            /// <summary>
            /// The suspension length.
            /// </summary>
            public float SuspensionLength;

            /// <summary>
            /// The wheel axle in world space.
            /// </summary>
            public Vector3 WheelAxleWS;

            /// <summary>
            /// The wheel direction in world space.
            /// </summary>
            public Vector3 WheelDirectionWS;
        }
    }
}
