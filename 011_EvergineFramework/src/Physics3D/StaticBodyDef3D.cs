/*
 * Definition for a static body, bound to IStaticBody3D, with no settings beyond its base.
 */
using Evergine.Framework;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class StaticBodyDef3D : PhysicBodyDef3D<IStaticBody3D>
{
}
