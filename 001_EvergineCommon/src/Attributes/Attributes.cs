using System;
using System.Collections.Generic;
using System.Reflection;
using Evergine.Common.Attributes.Converters;
using Evergine.Common.Helpers;
using Evergine.Mathematics;

namespace Evergine.Common.Attributes
{    /// <summary>
     /// Marks Native function to support reverse Native==>Managed callback
     /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the type of the delegate.
        /// </summary>
        /// <value>The type of the delegate.</value>
        public Type DelegateType { get; set; }
        /// <summary>
        /// Creates action.
        /// </summary>
        /// <param name="t">The type of the delegate</param>
        public MonoPInvokeCallbackAttribute(Type t)
        {
            this.DelegateType = t;
        }
    }

    //-------------------------- EVERGINE CONSTRUCTION --------------------------

    /// <summary>
    /// Evergine Helpers members Attribute
    /// Use this Attribute to field or properties to force srialize everything
    /// This attribute is inherited by sons
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class EvergineMemberAttribute : EvergineAttributeBase
    {
        public int? Order { get; }
        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineMemberAttribute"/> class.
        /// </summary>
        public EvergineMemberAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineMemberAttribute"/> class.
        /// </summary>
        /// <param name="order">The reflection order.</param>
        public EvergineMemberAttribute(int order)
        {
            this.Order = order;
        }
    }

    /// <summary>
    /// Evergine Helpers members Ignore Attribute.
    /// Use this Attribute to ignore field or properties in case the class name is EvergineHelpers decorated
    /// This attribute is inherited by sons
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreEvergineAttribute : EvergineAttributeBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IgnoreEvergineAttribute"/> class.
        /// </summary>
        public IgnoreEvergineAttribute()
        {
        }
    }

    /// <summary>
    /// Evergine Helpers base Attribute
    /// Use this Attribute to decorate classes inherited from this class to just take into acount EvergineMember attributed fields or properties
    /// This attribute is inherited by sons
    /// </summary>
    public abstract class EvergineAttributeBase : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineAttributeBase"/> class.
        /// </summary>
        protected EvergineAttributeBase()
        {
        }
    }

    /// <summary>
    /// A Class/Property/Attribute decorated by this Attribute will not be rendered on properties view
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DontRenderProperty : Attribute
    {

        /// <summary>
        /// Creates the attribute
        /// </summary>        
        public DontRenderProperty()
        {
        }
    }


    public enum RenderPosition
    {
        Default,
        /// <summary>
        /// The group of properties in this position will be located at the beginning of the view
        /// </summary>
        Start,
        /// <summary>
        /// The group of properties in this position will be located at the end of the view
        /// </summary>
        End,
    };

    /// <summary>
    /// A Class/Property/Attribute decorated by this Attribute will be rendered on properties view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderProperty : Attribute
    {
        /// <summary>
        /// Only the constructor taking a type checks for IConverter; assigning this field directly
        /// skips that check.
        /// </summary>
        public Type ConverterType;
        public RenderPosition RenderPosition;
        /// <summary>
        /// Property's tag. If several properties have the same tag then they will be grouped on Eval UI. 
        /// Use tag -1 for properties which do no need to be grouped
        /// </summary>
        public int Tag;
        public int AttachToTag;
        public object AttachToValue;
        /// <summary>
        /// Hover tooltip.
        /// </summary>
        public string Tooltip;
        public string CustomPropertyName;
        public string ShowConditionFunction;
        public object DefaultValue;

        /// <summary>
        /// Creates the attribute
        /// </summary>        
        public RenderProperty()
        {
            // The converter constructor leaves RenderPosition at the enum's zero value, which is
            // also Default.
            RenderPosition = RenderPosition.Default;
        }

        public RenderProperty(Type converterType)
        {
            if (ReflectionHelper.IsAssignableFrom(typeof(IConverter), converterType))
            {
                this.ConverterType = converterType;
            }
            else
            {
                throw new ArgumentException("Converter doesn't implement IConverter interface");
            }
        }
    }

    /// <summary>
    /// A Property/Attribute decorated by this Attribute will be rendered as an input num.
    /// Attribute minLimit, maxLimit, desiredChange, desiredLargeChange
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsInput : RenderProperty
    {
        /// <summary>
        /// Limits not passed default to Int32.MinValue and Int32.MaxValue. The remaining fields are
        /// set only as named arguments and default to 0 and false.
        /// </summary>
        public int MinLimit;
        public int MaxLimit;
        public int DesiredChange;
        public int DesiredLargeChange;
        public bool AsSlider;

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsInput() : this(Int32.MinValue)
        {

        }

        /// <summary>
        /// The chained constructor already sets MinLimit; this assignment repeats the same value.
        /// </summary>
        public RenderPropertyAsInput(int minLimit) : this(minLimit, Int32.MaxValue)
        {
            this.MinLimit = minLimit;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsInput(int minLimit, int maxLimit)
        {
            // This path does not call the converter constructor, so ConverterType stays null and
            // DefaultValue stays null.
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsInput(Type converterType) : this(converterType, Int32.MinValue)
        {
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsInput(Type converterType, int minLimit) : this(converterType, minLimit, Int32.MaxValue)
        {
            this.MinLimit = minLimit;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsInput(Type converterType, int minLimit, int maxLimit) : this(converterType, minLimit, maxLimit, 0)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }

        /// <summary>
        /// Every converter overload ends here. Omitting defaultValue stores a boxed int 0, unlike
        /// the non-converter overloads which leave DefaultValue null.
        /// </summary>
        public RenderPropertyAsInput(Type converterType, int minLimit, int maxLimit, int defaultValue) : base(converterType)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
            this.DefaultValue = defaultValue;
        }
    }

    /// <summary>
    /// A Property/Attribute decorated by this Attribute will be rendered as an input num.
    /// Attribute minLimit, maxLimit, desiredChange, desiredLargeChange
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsFInput : RenderProperty
    {
        /// <summary>
        /// Limits not passed default to Single.MinValue and Single.MaxValue, the full finite float
        /// range.
        /// </summary>
        public float MinLimit;
        public float MaxLimit;
        public float DesiredChange; //Arrows    
        public float DesiredLargeChange; //Page up and page down
        public bool AsSlider;

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsFInput() : this(Single.MinValue)
        {

        }

        public RenderPropertyAsFInput(float minLimit) : this(minLimit, Single.MaxValue)
        {
            this.MinLimit = minLimit;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsFInput(float minLimit, float maxLimit)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsFInput(Type converterType) : this(converterType, Single.MinValue)
        {
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsFInput(Type converterType, float minLimit) : this(converterType, minLimit, Single.MaxValue)
        {
            this.MinLimit = minLimit;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsFInput(Type converterType, float minLimit, float maxLimit) : this(converterType, minLimit, maxLimit, 0.0f)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
        }

        /// <summary>
        /// Every converter overload ends here. Omitting defaultValue stores a boxed float 0f, not
        /// an int.
        /// </summary>
        public RenderPropertyAsFInput(Type converterType, float minLimit, float maxLimit, float defaultValue) : base(converterType)
        {
            this.MinLimit = minLimit;
            this.MaxLimit = maxLimit;
            this.DefaultValue = defaultValue;
        }
    }

    /// <summary>
    /// A Property/Attribute decorated by this Attribute will be rendered as Vector2 input.
    /// Attribute minX, minY, maxX, maxY
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsVector2Input : RenderProperty
    {
        /// <summary>
        /// Unset minimums are Single.MinValue and unset maximums Single.MaxValue. No overload sets
        /// DefaultValue.
        /// </summary>
        public float MinX;
        public float MinY;
        public float MaxX;
        public float MaxY;

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsVector2Input() : this(Single.MinValue, Single.MinValue)
        {
        }

        /// <summary>
        /// The chained constructor already assigns MinX and MinY; these lines repeat them.
        /// </summary>
        public RenderPropertyAsVector2Input(float minX, float minY) : this(minX, minY, Single.MaxValue, Single.MaxValue)
        {
            this.MinX = minX;
            this.MinY = minY;
        }


        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsVector2Input(float minX, float minY, float maxX, float maxY)
        {
            this.MinX = minX;
            this.MinY = minY;
            this.MaxX = maxX;
            this.MaxY = maxY;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsVector2Input(Type converterType) : this(converterType, Single.MinValue, Single.MinValue)
        {
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsVector2Input(Type converterType, float minX, float minY) : this(converterType, minX, minY, Single.MaxValue, Single.MaxValue)
        {
            this.MinX = minX;
            this.MinY = minY;
        }

        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsVector2Input(Type converterType, float minX, float minY, float maxX, float maxY) : base(converterType)
        {
            this.MinX = minX;
            this.MinY = minY;
            this.MaxX = maxX;
            this.MaxY = maxY;
        }
    }

    /// <summary>
    /// A Property/Attribute decorated by this Attribute will be rendered as an input text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsTextBox : RenderProperty
    {
        /// <summary>
        /// Creates the attribute
        /// </summary> 
        public RenderPropertyAsTextBox()
        {

        }
    }

    /// <summary>
    /// A Property/Attribute decorated by this Attribute will be painted as a list. 
    /// This property must be of type IList 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsList : RenderProperty
    {
        public bool IsItemEditable;
        public bool UseNameKey;
        public bool IsReorderable;
        public string ItemsToSelect;
        public string AddItemAction;
        public string RemoveItemAction;
        public string Legend;
        public string CanDeleteItem;
        public string SelectItemTitle;

        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="isItemEditable">Flag which determines if items can be edited.</param>
        /// <param name="isReorderable">Flag which determines if items can be reordered.</param>
        /// <param name="useNameKey">Flag which determines if if NameKey attribute is used to get display name.</param>
        /// <param name="legend">The legend of the grouped properties. It is always required.</param>
        /// <param name="selectItemTitle">The title of the select item popup when it is added.</param>
        /// <param name="itemsToSelect">This property must references to a List of objects.</param>
        /// <param name="canDeleteItem">The name of a property or method (CanDeleteItemCallback are recomended), 
        /// which contains/implements a boolean function (receive object-item, return bool), to determine if a item may be deleted.</param>
        /// <param name="onAddedItemAction">An action name that will be called when a new item is added to the list.</param>
        /// <param name="onRemovedItemAction">An action name that will be called when an item is removed from the list.</param>
        public RenderPropertyAsList(
            bool isItemEditable = true,
            bool isReorderable = true,
            bool useNameKey = false,
            string legend = null,
            string selectItemTitle = null,
            string itemsToSelect = null,
            string canDeleteItem = null,
            string onAddedItemAction = null,
            string onRemovedItemAction = null)
        {
            // Parameter and field names differ: onAddedItemAction goes to AddItemAction and
            // onRemovedItemAction to RemoveItemAction.
            this.IsItemEditable = isItemEditable;
            this.IsReorderable = isReorderable;
            this.ItemsToSelect = itemsToSelect;
            this.UseNameKey = useNameKey;
            this.SelectItemTitle = selectItemTitle;
            this.Legend = legend;
            this.CanDeleteItem = canDeleteItem;
            this.AddItemAction = onAddedItemAction;
            this.RemoveItemAction = onRemovedItemAction;
        }
    }

    /// <summary>
    /// Used with RenderProperty as
    /// RenderProperty.CustomPropertyName 
    /// This attribute is used to make a standarization of the properties display names organizing all in resources file
    /// </summary>
    public class NameKey : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameKey"/> class.
        /// </summary>
        public NameKey()
        {
        }
    }

    /// <summary>
    /// This enum describes all asset types supported. Every asset type is a flag to be combined.
    /// </summary>
    public enum AssetType
    {
        /// <summary>
        /// Every named value is a single bit, so they combine with |, for example Model | Material
        /// is 0x05. Unknown is 0 and adds nothing to a combination.
        /// </summary>
        Unknown = 0x00,
        Model = 0x01,
        SkinnedModel = 0x02,
        Material = 0x04,
        Sound = 0x08,
        Texture = 0x10,
        Cubemap = 0x20,
        Spritesheet = 0x40,
        Entity = 0x80,
        Font = 0x100,
        Prefab = 0x200
    }

    /// <summary>
    /// Decorates classes to force update the entity view every time an RenderProperty on this instance changes
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RefreshEntityRequired : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshEntityRequired"/> class.
        /// </summary>
        public RefreshEntityRequired()
        {
        }
    }

    /// <summary>
    /// Evergine assembly types based on its functionality.
    /// </summary>
    public enum EvergineAssemblyUsage
    { 
        /// <summary>
        /// Core based assembly.
        /// </summary>
        Core = 0x01,

        /// <summary>
        /// Extension based assembly.
        /// </summary>
        Extension = 0x02,

        /// <summary>
        /// User project based assembly.
        /// </summary>
        UserProject = 0x04,

        /// <summary>
        /// Editor project based assembly.
        /// </summary>
        Editor = 0x08
    }

    /// <summary>
    /// Decorates a assembly as Evergine assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class EvergineAssembly : Attribute
    {
        /// <summary>
        /// Default assembly type if the Attribute does not contain any value. This field is static
        /// and all instances of EvergineAssembly share same data.
        /// </summary>
        public static EvergineAssemblyUsage DefaultUsage = EvergineAssemblyUsage.UserProject;

        /// <summary>
        /// Gets the assembly type.
        /// </summary>
        public EvergineAssemblyUsage Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineAssembly"/> class.
        /// </summary>
        public EvergineAssembly()
        {
            // Reads the static when the attribute instance is created, and reflection creates
            // instances when they are retrieved. A later change to DefaultUsage affects attributes
            // read afterwards.
            Type = DefaultUsage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineAssembly"/> class.
        /// </summary>
        /// <param name="type">Assembly type.</param>
        public EvergineAssembly(EvergineAssemblyUsage type)
        {
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineAssembly"/> class.
        /// </summary>
        /// <param name="type">Assembly type in string format.</param>
        public EvergineAssembly(string type)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name. It
            // also accepts numeric strings and comma-separated names, so "Core, Editor" gives
            // 0x09.
            Type = (EvergineAssemblyUsage) Enum.Parse(typeof(EvergineAssemblyUsage), type);
        }
    }

    /// <summary>
    /// Marks a method as a callback for the changes of a collection property.
    /// </summary>        
    [AttributeUsage(AttributeTargets.Method)]
    public class CollectionChangeCallback : Attribute
    {
        /// <summary>
        /// Leaves PropertyName null and Type at Addition, the enum's zero value.
        /// </summary>
        public CollectionChangeCallback()
        { 
        }

        public CollectionChangeCallback(string propertyName, OperationType operationType)
        {
            this.PropertyName = propertyName;
            this.Type = operationType;
        }

        public string PropertyName { get; set; }
        public OperationType Type { get; set; }

        public class CollectionItem
        {
            /// <summary>
            /// Pairs an item with its index; both are fixed once constructed.
            /// </summary>
            public CollectionItem(object item, int index)
            {
                Item = item;
                Index = index;
            }

            public object Item { get; private set; }

            public int Index { get; private set; }
        }

        public enum OperationType
        {
            /// <summary>
            /// Values come from declaration order, Addition being 0; inserting a member shifts the
            /// numbers of those after it.
            /// </summary>
            Addition, Update, Deletion, Reordering, NewItemInstance
        }
    }

}
