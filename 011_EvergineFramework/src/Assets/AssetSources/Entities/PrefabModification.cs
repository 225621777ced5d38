namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System;
    using System.Collections.Generic;
    using Evergine.Common.Attributes;

    /// <summary>
    /// Base prefab modification.
    /// </summary>
    public abstract class PrefabModification
    {
        /// <summary>
        /// Caches the closed generic type for each value type, so MakeGenericType runs once per
        /// type. This cache is not locked either.
        /// </summary>
        private static Dictionary<Type, Type> genericTypeDictionary = new Dictionary<Type, Type>();

        /// <summary>
        /// Gets or sets value of the Modification.
        /// </summary>
        [IgnoreEvergine]
        public abstract object Value { get; set; }

        /// <summary>
        /// Gets or sets Target.
        /// </summary>
        public Guid Target;

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name;

        /// <summary>
        /// Create a new concrete <see cref="PrefabModification"/>.
        /// </summary>
        /// <param name="name">Target name of the property modified.</param>
        /// <param name="target">Target <see cref="PrefabModification"/> with the modification.</param>
        /// <param name="type">Type of the modification.</param>
        /// <param name="modifiedValue">Value of the modifications.</param>
        /// <returns>The prefab modification.</returns>
        public static PrefabModification CreateModification(string name, Guid target, Type type, object modifiedValue)
        {
            if (!genericTypeDictionary.TryGetValue(type, out Type genericType))
            {
                // Example: a value type of bool gives PrefabModification<bool>.
                genericType = typeof(PrefabModification<>).MakeGenericType(new Type[] { type });
                genericTypeDictionary[type] = genericType;
            }

            var instance = Activator.CreateInstance(genericType) as PrefabModification;
            instance.Target = target;
            instance.Name = name;
            // The value must be castable to the given type, or the setter's cast throws. Null is
            // only accepted for reference or nullable types.
            instance.Value = modifiedValue;

            return instance;
        }
    }

    /// <summary>
    /// Prefab modification of a specific component.
    /// </summary>
    /// <typeparam name="T">Prefab Modification type.</typeparam>
    public class PrefabModification<T> : PrefabModification
    {
        /// <summary>
        /// Gets or sets Value of the prefab modification.
        /// </summary>
        public T TypedValue;

        /// <summary>
        /// Gets the value.
        /// </summary>
        [IgnoreEvergine]
        public override object Value
        {
            get { return this.TypedValue; }
            // The unchecked cast throws InvalidCastException when the value does not match T.
            set { this.TypedValue = (T)value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabModification{T}"/> class.
        /// </summary>
        public PrefabModification()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabModification{T}" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="target">The target.</param>
        /// <param name="propertyValue">The property value.</param>
        public PrefabModification(string name, Guid target, T propertyValue)
        {
            this.Name = name;
            this.Target = target;
            this.TypedValue = propertyValue;
        }
    }
}
