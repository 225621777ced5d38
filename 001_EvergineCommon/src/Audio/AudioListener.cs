namespace Evergine.Common.Audio;

using System;
using Evergine.Mathematics;

/// <summary>
/// Represents the current audio listener
/// </summary>
public abstract class AudioListener
{
    /// <summary>
    /// These fields hold the last value set. Each setter forwards it to the subclass right after
    /// storing it.
    /// </summary>
    private Matrix4x4 worldTransform;
    private Vector3 velocity;
    private float dopplerFactor;

    /// <summary>
    /// Updates the world transform
    /// </summary>
    /// <param name="worldTransform">World transform</param>
    protected abstract void UpdateWorldTransform(ref Matrix4x4 worldTransform);

    /// <summary>
    /// Updates the velocity
    /// </summary>
    /// <param name="velocity">Velocity</param>
    protected abstract void UpdateVelocity(ref Vector3 velocity);

    /// <summary>
    /// Updates the doppler factor
    /// </summary>
    /// <param name="dopplerFactor">Doppler factor</param>
    protected abstract void UpdateDopplerFactor(float dopplerFactor);

    /// <summary>
    /// Gets or sets the world transform
    /// </summary>
    public Matrix4x4 WorldTransform
    {
        get => this.worldTransform;

        set
        {
            this.worldTransform = value;
            // Passed by ref to the stored field, so any change the override makes is what the
            // getter returns.
            this.UpdateWorldTransform(ref this.worldTransform);
        }
    }

    /// <summary>
    /// Gets or sets the velocity
    /// </summary>
    public Vector3 Velocity
    {
        get => this.velocity;

        set
        {
            this.velocity = value;
            this.UpdateVelocity(ref this.velocity);
        }
    }

    /// <summary>
    /// Gets or sets the doppler factor [0.0f-n]
    /// </summary>
    public float DopplerFactor
    {
        get => this.dopplerFactor;

        set
        {
            // Negative factors are stored as their magnitude: -0.5 becomes 0.5.
            this.dopplerFactor = Math.Abs(value);
            this.UpdateDopplerFactor(this.dopplerFactor);
        }
    }

    /// <summary>
    /// Defaults go to the fields only, so no Update override runs before the subclass constructor.
    /// </summary>
    public AudioListener()
    {
        this.worldTransform = Matrix4x4.Identity;
        this.velocity = Vector3.Zero;
        this.dopplerFactor = 1.0f;
    }
}
