using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Class which represents an attribute to allow a class to be deployed multiple times
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowMultipleInstances : Attribute
    {
    }
}
