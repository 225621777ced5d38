/*
 * Six-degree-of-freedom joint with an optional spring on each of its six axes. Spring settings
 * live in four arrays indexed by slot: 0 to 2 for translation X, Y and Z, and 3 to 5 for rotation
 * X, Y and Z. Each property reads and writes one slot and forwards the value to the live joint
 * when one exists. InitJoint replays every slot onto a newly created joint, since the definition
 * carries no spring data.
 */
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Extends GenericAbstract6DofJoint3D by adding spring forces to the generic 6dof joint.
    /// </summary>
    public class SpringJoint3D : GenericAbstract6DofJoint3D<IGeneric6DofSpringJoint3D, Generic6DofSpringJointDef3D>
    {
        /// <summary>
        /// Per-slot on/off switches, all false after construction.
        /// </summary>
        private bool[] springEnabled;
        /// <summary>
        /// Per-slot rest positions passed to SetEquilibriumPoint, 0 by default.
        /// </summary>
        private float[] equilibriumPoint;
        /// <summary>
        /// Per-slot stiffness, 0 by default.
        /// </summary>
        private float[] springStiffness;
        /// <summary>
        /// Per-slot damping, 1 by default, the only array with a non-zero starting value.
        /// </summary>
        private float[] springDamping;

        // Offsets
        [RenderProperty(Tag = 5)]
        public bool UseSpringTranslationX
        {
            get
            {
                // Slot 0 pairs with DOFType.TranslationX here and in the InitJoint loop, which
                // reaches it through (DOFType)0, so the two must stay in step.
                return this.springEnabled[0];
            }

            set
            {
                this.springEnabled[0] = value;
                // Before a joint exists only the array changes, and InitJoint applies the stored
                // value when the joint is built.
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.TranslationX, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 5, AttachToValue = true)]
        public float EquilibriumPointTranslationX
        {
            get
            {
                return this.equilibriumPoint[0];
            }

            set
            {
                // Stored even without a joint, so an equilibrium set in the editor before Start is
                // not lost.
                this.equilibriumPoint[0] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.TranslationX, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 5, AttachToValue = true)]
        public float SpringStiffnessTranslationX
        {
            get
            {
                return this.springStiffness[0];
            }

            set
            {
                this.springStiffness[0] = value;
                if (this.joint != null)
                {
                    // The value reaches the joint unchanged, because this setter does no clamping.
                    this.joint.SetStiffness(DOFType.TranslationX, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 5, AttachToValue = true)]
        public float SpringDampingTranslationX
        {
            get
            {
                return this.springDamping[0];
            }

            set
            {
                // Replaces the default damping of 1 for this slot only.
                this.springDamping[0] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.TranslationX, value);
                }
            }
        }

        [RenderProperty(Tag = 6)]
        public bool UseSpringTranslationY
        {
            get
            {
                // Slot 1 is translation Y, and its three value properties share AttachToTag 6 with
                // this switch.
                return this.springEnabled[1];
            }

            set
            {
                this.springEnabled[1] = value;
                if (this.joint != null)
                {
                    // Toggling only enables or disables the spring; this call does not change the
                    // stored equilibrium, stiffness or damping for the slot.
                    this.joint.EnableSpring(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 6, AttachToValue = true)]
        public float EquilibriumPointTranslationY
        {
            get
            {
                return this.equilibriumPoint[1];
            }

            set
            {
                // Written to slot 1, the same index UseSpringTranslationY reads.
                this.equilibriumPoint[1] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 6, AttachToValue = true)]
        public float SpringStiffnessTranslationY
        {
            get
            {
                return this.springStiffness[1];
            }

            set
            {
                this.springStiffness[1] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 6, AttachToValue = true)]
        public float SpringDampingTranslationY
        {
            get
            {
                return this.springDamping[1];
            }

            set
            {
                this.springDamping[1] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(Tag = 7)]
        public bool UseSpringTranslationZ
        {
            get
            {
                // Slot 2 is translation Z, the last of the three translation slots.
                return this.springEnabled[2];
            }

            set
            {
                this.springEnabled[2] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public float EquilibriumPointTranslationZ
        {
            get
            {
                return this.equilibriumPoint[2];
            }

            set
            {
                // Kept in slot 2 whether or not the spring for that slot is enabled.
                this.equilibriumPoint[2] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public float SpringStiffnessTranslationZ
        {
            get
            {
                return this.springStiffness[2];
            }

            set
            {
                this.springStiffness[2] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public float SpringDampingTranslationZ
        {
            get
            {
                return this.springDamping[2];
            }

            set
            {
                this.springDamping[2] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(Tag = 8)]
        public bool UseSpringRotationX
        {
            get
            {
                // Slot 3 begins the rotational half of the arrays, paired with DOFType.RotationX.
                return this.springEnabled[3];
            }

            set
            {
                this.springEnabled[3] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.RotationX, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float EquilibriumPointRotationX
        {
            get
            {
                return this.equilibriumPoint[3];
            }

            set
            {
                // Kept in slot 3 whether or not the spring for that slot is enabled.
                this.equilibriumPoint[3] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.RotationX, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float SpringStiffnessRotationX
        {
            get
            {
                return this.springStiffness[3];
            }

            set
            {
                this.springStiffness[3] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.RotationX, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float SpringDampingRotationX
        {
            get
            {
                return this.springDamping[3];
            }

            set
            {
                this.springDamping[3] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.RotationX, value);
                }
            }
        }

        [RenderProperty(Tag = 9)]
        public bool UseSpringRotationY
        {
            get
            {
                // Slot 4 is rotation Y, and its value properties share AttachToTag 9 with this
                // switch.
                return this.springEnabled[4];
            }

            set
            {
                this.springEnabled[4] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public float EquilibriumPointRotationY
        {
            get
            {
                return this.equilibriumPoint[4];
            }

            set
            {
                this.equilibriumPoint[4] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public float SpringStiffnessRotationY
        {
            get
            {
                return this.springStiffness[4];
            }

            set
            {
                // Written to slot 4, matching the index the InitJoint loop uses for
                // DOFType.RotationY.
                this.springStiffness[4] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public float SpringDampingRotationY
        {
            get
            {
                return this.springDamping[4];
            }

            set
            {
                this.springDamping[4] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(Tag = 10)]
        public bool UseSpringRotationZ
        {
            get
            {
                // Slot 5 is rotation Z, the last index of the six-element arrays.
                return this.springEnabled[5];
            }

            set
            {
                this.springEnabled[5] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.RotationZ, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 10, AttachToValue = true)]
        public float EquilibriumPointRotationZ
        {
            get
            {
                return this.equilibriumPoint[5];
            }

            set
            {
                this.equilibriumPoint[5] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.RotationZ, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 10, AttachToValue = true)]
        public float SpringStiffnessRotationZ
        {
            get
            {
                return this.springStiffness[5];
            }

            set
            {
                // Written to slot 5, so InitJoint replays it as (DOFType)5 on rebuild.
                this.springStiffness[5] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.RotationZ, value);
                }
            }
        }

        [RenderProperty(AttachToTag = 10, AttachToValue = true)]
        public float SpringDampingRotationZ
        {
            get
            {
                return this.springDamping[5];
            }

            set
            {
                this.springDamping[5] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.RotationZ, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpringJoint3D" /> class.
        /// </summary>
        public SpringJoint3D()
        {
            this.springEnabled = new bool[6];
            this.equilibriumPoint = new float[6];
            this.springStiffness = new float[6];
            this.springDamping = new float[6];

            // new already yields false and 0, so the loop's only effect beyond those defaults is
            // damping 1 in every slot.
            for (int i = 0; i < 6; i++)
            {
                this.springEnabled[i] = false;
                this.equilibriumPoint[i] = 0.0f;
                this.springStiffness[i] = 0.0f;
                this.springDamping[i] = 1.0f;
            }
        }

        /// <summary>
        /// Init joint values
        /// </summary>
        protected override void InitJoint()
        {
            // base.InitJoint runs first, setting the draw size and break handler before the
            // springs are configured.
            base.InitJoint();

            for (int i = 0; i < 6; i++)
            {
                // The cast pairs slot i with DOFType value i, so the slot order used by the
                // properties must match the enum's values 0 to 5.
                this.joint.EnableSpring((DOFType)i, this.springEnabled[i]);
                this.joint.SetEquilibriumPoint((DOFType)i, this.equilibriumPoint[i]);
                this.joint.SetStiffness((DOFType)i, this.springStiffness[i]);
                this.joint.SetDamping((DOFType)i, this.springDamping[i]);
            }
        }

        protected override bool FillJointDef(Generic6DofSpringJointDef3D jointDef)
        {
            // Adds nothing to the base definition, because springs are configured only after
            // creation, in InitJoint.
            return base.FillJointDef(jointDef);
        }
    }
}
