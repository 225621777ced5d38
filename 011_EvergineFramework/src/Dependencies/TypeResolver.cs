/*
 * Finds every field and property carrying BindObject across a type's inheritance chain and uses
 * them to fill those members on an instance. The constructor builds one resolver per bound member.
 * Arrays and generic enumerables with one type argument get a CollectionResolver, and all other
 * members get a ValueResolver. ResolveDependencies runs the resolvers in that stored order and
 * reports whether all of them succeeded. CollectionResolver fills its member with a new array or
 * List<T> of every match and registers a DependencyLink for each DependencyObject target; Delete
 * rebuilds the collection without a removed target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evergine.Framework.Exceptions;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Holds the resolvers of the bound members of one type and resolves them on an instance.
    /// </summary>
    public class TypeResolver
    {
        /// <summary>
        /// Base-type members come before derived ones, and within each type fields come before
        /// properties; ResolveDependencies runs them in this order.
        /// </summary>
        private readonly List<Resolver> resolvers = new List<Resolver>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeResolver"/> class.
        /// </summary>
        /// <param name="type">The type whose bound fields and properties are collected.</param>
        public TypeResolver(Type type)
        {
            // DeclaredOnly stops each level from also listing public members it inherits, so a
            // base member is not collected again at every derived level.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            // Base types are walked one by one, since private members are only listed by the type
            // that declares them. Base members come first.
            var hierarchy = new Stack<Type>();
            // The walk stops before object. For C : B : A it pushes C, B, A, and enumerating the
            // stack yields A, B, C.
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                hierarchy.Push(current);
            }

            foreach (var current in hierarchy)
            {
                foreach (var field in current.GetFields(flags))
                {
                    var bind = field.GetCustomAttribute<BindObject>(true);
                    if (bind != null)
                    {
                        this.resolvers.Add(CreateResolver(field.FieldType, bind, new FieldAccessor(field)));
                    }
                }

                foreach (var property in current.GetProperties(flags))
                {
                    var bind = property.GetCustomAttribute<BindObject>(true);
                    if (bind != null)
                    {
                        this.resolvers.Add(CreateResolver(property.PropertyType, bind, new PropertyAccessor(property)));
                    }
                }
            }
        }

        /// <summary>
        /// Resolves every bound member of the instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>False when a required member could not be resolved.</returns>
        public bool ResolveDependencies(DependencyObject instance)
        {
            bool result = true;
            foreach (var resolver in this.resolvers)
            {
                // A failed member does not stop the loop, so the remaining members are still
                // resolved.
                if (!resolver.Resolve(instance))
                {
                    result = false;
                    // Only PrefabInstanceObject has an Id here; other instances are reported with
                    // Guid.Empty. The exception is never thrown and only supplies the warning
                    // text.
                    var id = (instance as PrefabInstanceObject)?.Id ?? Guid.Empty;
                    var exception = new BindingException(id, instance.GetType(), resolver.BindType, resolver.ValueAccessor.MemberName);
                    System.Diagnostics.Trace.TraceWarning(exception.Message);
                }
            }

            return result;
        }

        private static Resolver CreateResolver(Type memberType, BindObject bind, ValueAccessor accessor)
        {
            var elementType = GetElementType(memberType);
            return elementType != null
                ? new CollectionResolver(memberType, elementType, bind, accessor)
                : (Resolver)new ValueResolver(memberType, bind, accessor);
        }

        private static Type GetElementType(Type memberType)
        {
            if (memberType.IsArray)
            {
                return memberType.GetElementType();
            }

            // For example, List<Foo> yields Foo. Dictionary<K,V> has two type arguments and string
            // is not generic, so both return null and get a ValueResolver.
            if (memberType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(memberType) && memberType.GetGenericArguments().Length == 1)
            {
                return memberType.GetGenericArguments()[0];
            }

            return null;
        }

        /// <summary>
        /// Resolves a list or array member with every match.
        /// </summary>
        private class CollectionResolver : Resolver
        {
            private readonly Type memberType;
            private readonly Type elementType;

            public CollectionResolver(Type memberType, Type elementType, BindObject bindAttribute, ValueAccessor valueAccessor)
                : base(bindAttribute, valueAccessor)
            {
                this.memberType = memberType;
                this.elementType = elementType;
            }

            /// <summary>
            /// Reports the element type rather than the collection type, so a binding warning names
            /// the element type.
            /// </summary>
            public override Type BindType => this.elementType;

            public override object ResolveObject(DependencyObject instance)
            {
                var items = this.BindAttribute.ResolveCollection(instance, this.elementType).ToList();
                // With no matches the method returns null rather than an empty collection.
                if (items.Count == 0)
                {
                    return null;
                }

                foreach (var target in items.OfType<DependencyObject>())
                {
                    // Each DependencyObject among the matches is linked to this instance, and the
                    // link carries this resolver.
                    new DependencyLink(instance, target, this).Register();
                }

                return this.CreateCollection(items);
            }

            public override void Delete(DependencyObject instance, DependencyObject instanceToDelete, bool checkRequired)
            {
                // The removed target is filtered out by reference, and the result is copied into a
                // list before the member is reassigned.
                var items = (this.ValueAccessor.GetValue(instance) as IEnumerable)?.Cast<object>().Where(i => i != instanceToDelete).ToList();
                // A missing collection or a removed last item clears the member. DependencyBroken
                // runs only when checkRequired is set and the binding is required.
                if (items == null || items.Count == 0)
                {
                    if (checkRequired && this.BindAttribute.IsRequired)
                    {
                        instance.DependencyBroken();
                    }

                    this.ValueAccessor.SetValue(instance, null);
                }
                else
                {
                    // A new collection is built instead of editing the old one, so an array member
                    // gets the new, shorter length.
                    this.ValueAccessor.SetValue(instance, this.CreateCollection(items));
                }
            }

            private object CreateCollection(List<object> items)
            {
                // Only array members get an array of exact length; any other member type receives
                // a List<T>, e.g. IEnumerable<Foo> gets List<Foo>.
                if (this.memberType.IsArray)
                {
                    var array = Array.CreateInstance(this.elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }

                    return array;
                }

                // The non-generic IList lets items typed as object be added, and List<T> still
                // checks each item's type when it is added.
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(this.elementType));
                foreach (var item in items)
                {
                    list.Add(item);
                }

                return list;
            }
        }
    }
}
