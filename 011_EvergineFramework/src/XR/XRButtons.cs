namespace Evergine.Framework.XR
{
    /// <summary>
    /// The XR input buttons
    /// </summary>
    public enum XRButtons
    {
        /// <summary>
        /// The ThumbStick
        /// </summary>
        ThumbStick = 0,

        /// <summary>
        /// The Trigger
        /// </summary>
        Trigger,

        /// <summary>
        /// The Menu button
        /// </summary>
        Menu,

        /// <summary>
        /// The grip
        /// </summary>
        Grip,

        /// <summary>
        /// The button 1 
        /// </summary>
        Button1,

        /// <summary>
        /// The button 2
        /// </summary>
        Button2,
    }
}
