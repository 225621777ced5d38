/*
 * While this component is active, it turns on EncodeDepthInCursorPixel on the mesh's splat scene
 * and exposes the resulting cursor world position. If the scene is not loaded yet when the
 * component activates, the flag is set from the load event instead. Deactivation removes the
 * handler and turns the flag off.
 */
using Evergine.Framework;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting.Components;

/// <summary>
/// Component that makes a gaussian splat instance to follow the cursor.
/// </summary>
public class GSplatCursorFollower : Component
{
    [BindComponent]
    private GSplatMesh gSplat;

    /// <summary>
    /// Gets content of cursor pixel.
    /// </summary>
    public Vector3? CursorPosition
    {
        get
        {
            // CursorPosition stays null until a scene has loaded, so callers must handle the
            // no-value case.
            if (this.gSplat.IsGSplatSceneLoaded)
            {
                return this.gSplat.GSplatScene.OnCursorWorldPosition;
            }

            return null;
        }
    }

    protected override void OnActivated()
    {
        base.OnActivated();

        if (this.gSplat.IsGSplatSceneLoaded)
        {
            this.gSplat.GSplatScene.EncodeDepthInCursorPixel = true;
        }
        else
        {
            this.gSplat.OnSplatSceneLoaded += this.GSplat_OnSplatSceneLoaded;
        }
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();

        // The handler is removed whether or not it was added; removing a handler that was never
        // added does nothing.
        this.gSplat.OnSplatSceneLoaded -= this.GSplat_OnSplatSceneLoaded;
        if (this.gSplat.IsGSplatSceneLoaded)
        {
            this.gSplat.GSplatScene.EncodeDepthInCursorPixel = false;
        }
    }

    private void GSplat_OnSplatSceneLoaded(object sender, GSplatScene e)
    {
        this.gSplat.GSplatScene.EncodeDepthInCursorPixel = true;
    }
}
