/*
 * An undo command for one Transform3D that holds two snapshots of position, orientation and scale.
 * Do applies the next snapshot and Undo restores the previous one. It keeps a reference to the
 * transform object, so both act on the live transform.
 */
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Typhoon.Features.Undo;

namespace Typhoon.Features.Manipulation;

internal class ManipulationCommand : IUndoCommand
{
    private readonly Transform3D transform3D;
    private readonly Vector3 previousPosition;
    private readonly Quaternion previousOrientation;
    private readonly Vector3 previousScale;
    private readonly Vector3 nextPosition;
    private readonly Quaternion nextOrientation;
    private readonly Vector3 nextScale;

    public ManipulationCommand(Transform3D transform3D, Vector3 previousPosition, Quaternion previousOrientation, Vector3 previousScale, Vector3 nextPosition, Quaternion nextOrientation, Vector3 nextScale)
    {
        this.transform3D = transform3D;
        this.previousPosition = previousPosition;
        this.previousOrientation = previousOrientation;
        this.previousScale = previousScale;
        this.nextPosition = nextPosition;
        this.nextOrientation = nextOrientation;
        this.nextScale = nextScale;
    }

    public void Do()
    {
        // All three properties are assigned, so after Do the transform matches the recorded end
        // state exactly, whatever changes were made in between.
        this.transform3D.Position = this.nextPosition;
        this.transform3D.Orientation = this.nextOrientation;
        this.transform3D.Scale = this.nextScale;
    }

    public void Undo()
    {
        // Restores the values captured when the drag began.
        this.transform3D.Position = this.previousPosition;
        this.transform3D.Orientation = this.previousOrientation;
        this.transform3D.Scale = this.previousScale;
    }
}
