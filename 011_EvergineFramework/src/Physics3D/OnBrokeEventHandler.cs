/*
 * Callback signature that receives the sender and a float joint error.
 */
namespace Evergine.Framework.Physics3D
{
    public delegate void OnBrokeEventHandler(object sender, float jointError);
}
