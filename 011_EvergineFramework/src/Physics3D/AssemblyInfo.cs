using System.Runtime.CompilerServices;

// The physics backend raises the collision events and reads the internals of the Physics3D
// components.
[assembly: InternalsVisibleTo("Evergine.Bullet")]
