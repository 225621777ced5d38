namespace Evergine.Framework.Physics3D
{
    public enum PhysicVehicleSearchType
    {
        /// <summary>
        /// If Physic3DVehicle is not registered in the expected entity, search in the parents entities 
        /// </summary>
        ParentsSkipOwner,

        /// <summary>
        /// If Physic3DVehicle component is not registered in the expected entity, it will search in the full path looking for a components
        /// </summary>
        FromEntityPath
    }
}
