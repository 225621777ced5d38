/*
 * Initial settings for creating a rigid body, kept as plain fields like the joint definitions. By
 * default the body is dynamic with mass 1, zero local inertia and unit linear and angular factors.
 * Additional damping is off, but its factors and squared-named thresholds are preset.
 */
using Evergine.Framework;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D;

public class RigidBodyDef3D : PhysicBodyDef3D<IRigidBody3D>
{
    public RigidBodyType3D Type = RigidBodyType3D.Dynamic;
    public float Mass = 1f;
    public Vector3 LocalInertia = Vector3.Zero;
    public float LinearDamping;
    public float AngularDamping;
    public float LinearSleepingThreshold = 0.8f;
    public float AngularSleepingThreshold = 1f;
    public Vector3 LinearFactor = Vector3.One;
    public Vector3 AngularFactor = Vector3.One;
    public Vector3 LinearVelocity;
    public Vector3 AngularVelocity;
    public bool OverrideGravity;
    public Vector3 Gravity;
    public bool AdditionalDamping;
    public float AdditionalDampingFactor = 0.005f;
    public float AdditionalLinearDampingThresholdSqr = 0.01f;
    public float AdditionalAngularDampingThresholdSqr = 0.01f;
    public float AdditionalAngularDampingFactor = 0.01f;
}
