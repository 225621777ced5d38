/*
 * Records how an entity instantiated from a Prefab differs from the prefab's own model, and
 * rebuilds such an entity from that record. The constructor walks the prefab's RawEntity model and
 * the live entity in parallel. It stores changed members as modifications, missing components and
 * children as removed ids, extra components and children as entity links keyed by prefab element
 * id, and maps prefab element ids to instance ids. RecreateEntity reverses this: it instantiates
 * Source without the removed items, restores ids, applies the modifications by reflection and
 * attaches the extra items. Nested walks pass a root, so all records land on one outer instance.
 */
namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using Evergine.Common.Attributes;
    using Evergine.Framework.Assets.AssetSources.Entities;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Prefabs;

    /// <summary>
    /// Model object to define a Prefab Instance.
    /// </summary>
    public class PrefabInstanceModel : SceneItemModel
    {
        /// <summary>
        /// A dictionary to Cache a component properties and fields.
        /// </summary>
        private static Dictionary<Type, IEnumerable<PropertyInfo>> propertiesDictionary = new Dictionary<Type, IEnumerable<PropertyInfo>>();
        /// <summary>
        /// Per-component-type lists of fields to compare, looked up by ProcessComponent; the
        /// dictionary is static and shared by every instance.
        /// </summary>
        private static Dictionary<Type, IEnumerable<FieldInfo>> fieldDictionary = new Dictionary<Type, IEnumerable<FieldInfo>>();

        /// <summary>
        /// The prefab source.
        /// </summary>
        private Prefab source;
        /// <summary>
        /// Filled by Source.Instantiate with prefab element id to created object; RecreateEntity
        /// uses it to find the targets of modifications and entity links.
        /// </summary>
        private Dictionary<Guid, PrefabInstanceObject> elementDictionary = new Dictionary<Guid, PrefabInstanceObject>();

        /// <summary>
        /// Gets or sets Source.
        /// </summary>
        public Prefab Source
        {
            get => this.source;
            set
            {
                // Clearing the entity makes the next read of Entity call RecreateEntity, so the
                // entity is rebuilt from the new source.
                this.source = value;
                this.entity = null;
            }
        }

        /// <summary>
        /// Gets or sets RemovedComponents.
        /// </summary>
        public List<Guid> RemovedComponents { get; set; } = new List<Guid>();

        /// <summary>
        /// Gets or sets RemovedEntities.
        /// </summary>
        public List<Guid> RemovedEntities { get; set; } = new List<Guid>();

        /// <summary>
        /// Gets or sets Modifications.
        /// </summary>
        public List<PrefabModification> Modifications { get; set; } = new List<PrefabModification>();

        /// <summary>
        /// Gets or sets EntityLinks.
        /// </summary>
        public Dictionary<Guid, PrefabEntityLink> EntityLinks { get; set; } = new Dictionary<Guid, PrefabEntityLink>();

        /// <summary>
        /// Gets or sets IdDictionary.
        /// </summary>
        public Dictionary<Guid, Guid> IdDictionary { get; set; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabInstanceModel"/> class.
        /// </summary>
        public PrefabInstanceModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabInstanceModel"/> class.
        /// </summary>
        /// <param name="entity">Entity containing a valid reference to a prefab.</param>
        /// <param name="root">Root prefab instance.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public PrefabInstanceModel(Entity entity, PrefabInstanceModel root = null)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Only entities created from a prefab carry a PrefabSource, so there is nothing to
            // compare against without one.
            if (entity.PrefabSource == null)
            {
                throw new ArgumentException("entity is not a prefab instance.");
            }

            this.entity = entity;
            this.source = entity.PrefabSource;
            this.id = entity.Id;

            // The walk starts by pairing the prefab's root model with this entity. When no outer
            // root is given, this instance collects the records itself.
            this.ProcessEntityModel(this.Source.RawEntity, entity, root ?? this);
        }

        /// <inheritdoc/>
        public override void Clean()
        {
        }

        private void ProcessEntityModel(EntityItemModel entityModel, Entity entity, PrefabInstanceModel root)
        {
            // Each entity in the walk must be the instance of the model element it is paired with;
            // its PrefabElementId names that element.
            if (entityModel.Id != entity.PrefabElementId)
            {
                throw new InvalidOperationException("Mismatch creating PrefabInstance.");
            }

            // Lets ApplyIds give the rebuilt entity the same id this instance had.
            this.IdDictionary[entityModel.Id] = entity.Id;

            // Only these four entity members are compared; each difference becomes a modification
            // targeted at the entity's prefab element id.
            this.CheckAndAddModification(entity, nameof(Entity.Name), typeof(string), entityModel.Name, entity.Name, root);
            this.CheckAndAddModification(entity, nameof(Entity.Tag), typeof(string), entityModel.Tag, entity.Tag, root);
            this.CheckAndAddModification(entity, nameof(Entity.IsStatic), typeof(bool), entityModel.IsStatic, entity.IsStatic, root);
            this.CheckAndAddModification(entity, nameof(Entity.IsEnabled), typeof(bool), entityModel.IsEnabled, entity.IsEnabled, root);

            // Starts with every source component; matched ones are removed, and the leftovers are
            // the components the user deleted. Example: the source has A and B, the instance has A
            // and an added C. C becomes a new component, A is matched, and B's id goes into
            // RemovedComponents.
            var differences = new List<Component>(entityModel.Components);
            foreach (var component in entity.Components)
            {
                var sourceComponent = entityModel.Components.Where(c => c.Id == component.PrefabElementId).FirstOrDefault();

                if (component.IsPrefabInstance && sourceComponent != null)
                {
                    this.ProcessComponent(sourceComponent, component, root);
                }
                else
                {
                    this.NewComponent(component, root);
                }

                // For a component with no source match this removes null and leaves the list
                // unchanged.
                differences.Remove(sourceComponent);
            }

            if (differences.Count > 0)
            {
                root.RemovedComponents.AddRange(differences.Select(c => c.Id));
            }

            // Children
            var remainingChildren = new List<Guid>(entityModel.Children.Select(c => c.Id));
            foreach (var child in entity.ChildList)
            {
                // Only children created from the same prefab can correspond to elements of this
                // model; other children are extra items.
                if (child.IsPrefabInstance && child.PrefabSource == entity.PrefabSource)
                {
                    // A entity from the same prefab source
                    var sourceElement = entityModel.Children.Where(c => c.Id == child.PrefabElementId).FirstOrDefault();
                    // The matching model child is either a plain entity model, which is walked
                    // recursively, or a nested prefab instance, which is first turned into an
                    // entity model.
                    if (sourceElement as EntityItemModel is EntityItemModel sourceItemModel)
                    {
                        remainingChildren.Remove(sourceElement.Id);
                        this.ProcessEntityModel(sourceItemModel, child, root);
                    }
                    else if (sourceElement as PrefabInstanceModel is PrefabInstanceModel nestedPrefab)
                    {
                        remainingChildren.Remove(sourceElement.Id);
                        this.ProcessNestedPrefab(child, nestedPrefab, root);
                    }
                    else
                    {
                        // A child from the same prefab with no matching model element is recorded
                        // as an added child.
                        this.NewChild(child, root);
                    }
                }
                else if (!child.Flags.HasFlag(HideFlags.DontSave))
                {
                    // Not a child prefabInstance or Prefab instance from other source
                    this.NewChild(child, root);
                    remainingChildren.Remove(child.Id);
                }
            }

            // Remaining children (from the same prefab source) are entitites removed by user
            root.RemovedEntities.AddRange(remainingChildren);
        }

        /// <summary>
        /// Gets a fresh entity from the nested prefab instance by clearing its cached entity and
        /// reading Entity. It then strips the prefab links of the part that belongs to that nested
        /// prefab and captures the result as a plain EntityItemModel. The live child is compared
        /// against that model. The cached entity is cleared again, so the nested instance rebuilds
        /// later instead of keeping the stripped entity.
        /// </summary>
        private void ProcessNestedPrefab(Entity child, PrefabInstanceModel nestedPrefabInstance, PrefabInstanceModel root)
        {
            nestedPrefabInstance.entity = null;
            var nestedEntity = nestedPrefabInstance.Entity;
            this.ToEntityModel(nestedEntity, nestedEntity.PrefabSource);
            EntityItemModel newSourceEntity = new EntityItemModel(nestedEntity);
            nestedPrefabInstance.entity = null;

            this.ProcessEntityModel(newSourceEntity, child, root);
        }

        private void ToEntityModel(Entity nestedEntity, Prefab rootSource)
        {
            // The recursion stops at any entity whose source differs from rootSource, so deeper
            // nested prefabs keep their links.
            if (nestedEntity.PrefabSource != rootSource)
            {
                return;
            }

            if (nestedEntity.PrefabSource != null)
            {
                // Clearing these makes EntityItemModel and GetSceneItem treat the entity and its
                // components as plain objects rather than prefab instances.
                nestedEntity.PrefabElementId = Guid.Empty;
                nestedEntity.PrefabSource = null;

                foreach (var component in nestedEntity.Components)
                {
                    component.PrefabSource = null;
                    component.PrefabElementId = Guid.Empty;
                }
            }

            foreach (var child in nestedEntity.ChildEntities)
            {
                this.ToEntityModel(child, rootSource);
            }
        }

        /// <summary>
        /// Added children are grouped under the parent's prefab element id, which is where
        /// RecreateEntity reattaches them. GetSceneItem decides whether a child is kept as a nested
        /// prefab instance or as a plain entity model.
        /// </summary>
        private void NewChild(Entity child, PrefabInstanceModel root = null)
        {
            var parentEntity = child.Parent;

            if (!root.EntityLinks.TryGetValue(parentEntity.PrefabElementId, out PrefabEntityLink links))
            {
                links = new PrefabEntityLink();
                root.EntityLinks[parentEntity.PrefabElementId] = links;
            }

            var item = SceneItemModel.GetSceneItem(child);
            links.AddChild(item);
        }

        /// <summary>
        /// Added components are grouped under the owner's prefab element id, creating the link
        /// entry on first use.
        /// </summary>
        private void NewComponent(Component component, PrefabInstanceModel root = null)
        {
            var entity = component.Owner;

            if (!root.EntityLinks.TryGetValue(entity.PrefabElementId, out PrefabEntityLink links))
            {
                links = new PrefabEntityLink();
                root.EntityLinks[entity.PrefabElementId] = links;
            }

            links.AddComponent(component);
        }

        /// <summary>
        /// Maps the source component's id to the instance's id, then compares every selected
        /// property and field between the two by reflection.
        /// </summary>
        private void ProcessComponent(Component sourceComponent, Component component, PrefabInstanceModel root)
        {
            this.IdDictionary[sourceComponent.Id] = component.Id;

            // When the type is not in the dictionary, the property list is built by reflection
            // over public and non-public instance properties.
            if (!propertiesDictionary.TryGetValue(component.GetType(), out IEnumerable<PropertyInfo> properties))
            {
                List<PropertyInfo> props = new List<PropertyInfo>();
                foreach (var property in component.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    // The Id property is skipped because instance ids always differ from the
                    // source; IdDictionary carries them instead.
                    if (property.Name == "Id" && property.PropertyType == typeof(Guid))
                    {
                        // Ignore component identifier
                        continue;
                    }

                    if (Attribute.IsDefined(property, typeof(IgnoreEvergineAttribute)))
                    {
                        // Ignore properties with IgnoreEvergineAttribute
                        continue;
                    }

                    var isEvergineProperty = Attribute.IsDefined(property, typeof(EvergineMemberAttribute));
                    if (!isEvergineProperty)
                    {
                        // GetGetMethod and GetSetMethod without arguments return only public
                        // accessors, so a property without the member attribute is compared only
                        // when both its getter and its setter are public.
                        var getMethod = property.GetGetMethod();
                        var setMethod = property.GetSetMethod();
                        isEvergineProperty = getMethod != null && setMethod != null;
                    }

                    if (isEvergineProperty)
                    {
                        props.Add(property);
                    }
                }

                properties = props;
            }

            foreach (var property in properties)
            {
                this.CheckAndAddModification(
                    component,
                    property.Name,
                    property.PropertyType,
                    property.GetValue(sourceComponent),
                    property.GetValue(component),
                    root);
            }

            if (!fieldDictionary.TryGetValue(component.GetType(), out IEnumerable<FieldInfo> fields))
            {
                List<FieldInfo> props = new List<FieldInfo>();
                foreach (var property in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (property.Name == "Id" && property.FieldType == typeof(Guid))
                    {
                        // Ignore component identifier
                        continue;
                    }

                    if (Attribute.IsDefined(property, typeof(IgnoreEvergineAttribute)))
                    {
                        // Ignore fields with IgnoreEvergineAttribute
                        continue;
                    }

                    // Fields are compared when they carry EvergineMemberAttribute or are public.
                    if (Attribute.IsDefined(property, typeof(EvergineMemberAttribute)) || property.IsPublic)
                    {
                        props.Add(property);
                    }
                }

                fields = props;
            }

            foreach (var fieldInfo in fields)
            {
                this.CheckAndAddModification(
                    component,
                    fieldInfo.Name,
                    fieldInfo.FieldType,
                    fieldInfo.GetValue(sourceComponent),
                    fieldInfo.GetValue(component),
                    root);
            }
        }

        /// <summary>
        /// A value counts as new when exactly one of the two values is null, or when Equals says
        /// they differ. For example, source "Box" against instance "Box" adds nothing, while source
        /// "Box" against instance null adds a modification with a null value. The LocalPosition of
        /// the Transform3D owned by this instance's own entity is always recorded, even when
        /// unchanged.
        /// </summary>
        private void CheckAndAddModification(PrefabInstanceObject element, string name, Type type, object sourceValue, object value, PrefabInstanceModel root)
        {
            // Hack for Transform
            bool isNotInheritedTransform = element is Transform3D transform && this.entity == transform.Owner && name == nameof(Transform3D.LocalPosition);
            bool hasNewValue = (value == null && sourceValue != null) || (value != null && !value.Equals(sourceValue));

            if (isNotInheritedTransform || hasNewValue)
            {
                // The target is the element's prefab element id, which RecreateEntity looks up in
                // elementDictionary.
                var modification = PrefabModification.CreateModification(name, element.PrefabElementId, type, value);
                root.Modifications.Add(modification);
            }
        }

        /// <inheritdoc/>
        public override void RecreateEntity()
        {
            if (this.Source != null)
            {
                // Cleared so that only the elements of the new instantiation are matched.
                this.elementDictionary.Clear();
                // The removed lists keep deleted components and entities out of the new entity,
                // and this.id becomes the root entity's id.
                this.entity = this.Source.Instantiate(
                    this.elementDictionary,
                    this.RemovedComponents,
                    this.RemovedEntities,
                    this.id);

                // Ids are restored before modifications and links are applied.
                this.ApplyIds(this.entity);

                foreach (var modification in this.Modifications)
                {
                    // A modification whose target is not in the new instantiation is skipped.
                    if (this.elementDictionary.TryGetValue(modification.Target, out PrefabInstanceObject elementTarget))
                    {
                        this.ApplyModification(elementTarget, modification);
                    }
                }

                foreach (var additionalElement in this.EntityLinks)
                {
                    Guid elementId = additionalElement.Key;
                    PrefabEntityLink additional = additionalElement.Value;
                    if (this.elementDictionary.TryGetValue(elementId, out PrefabInstanceObject elementTarget))
                    {
                        if (elementTarget is Entity entityTarget)
                        {
                            foreach (var component in additional.AdditionalComponents)
                            {
                                // Remove their references to other entity
                                if (component.Owner != null)
                                {
                                    // Don't detach - datamodel file for prefab, detach after save
                                    component.Owner.RemoveComponent(component);
                                }

                                // Unless the component's type allows multiple instances, an
                                // existing component of the same type is replaced. Its prefab
                                // element id is added to RemovedComponents.
                                var allowMultipleInstances = component.GetType().GetCustomAttribute<AllowMultipleInstances>(true) != null;
                                var overlappedComponent = entityTarget.FindComponent(component.GetType());

                                if (overlappedComponent != null && !allowMultipleInstances)
                                {
                                    entityTarget.RemoveComponent(overlappedComponent);
                                    this.RemovedComponents.Add(overlappedComponent.PrefabElementId);
                                }

                                entityTarget.AddComponent(component);
                            }

                            foreach (var child in additional.AdditionalChildren)
                            {
                                // Remove their references to other entity
                                var childEntity = child.Entity;
                                // The child entity is taken from its previous parent before it is
                                // attached to the target.
                                if (childEntity.Parent != null)
                                {
                                    // Don't detach - datamodel file for prefab, detach after save
                                    childEntity.Parent.DetachChild(childEntity);
                                }

                                entityTarget.AddChild(child.Entity);
                            }
                        }
                    }
                }
            }
            else
            {
                // Invalid prefab.
                var name = (this.Modifications.Where(m => m.Name == nameof(EntityItemModel.Name) && m is PrefabModification<string>).FirstOrDefault() as PrefabModification<string>)?.TypedValue ?? "missing";
                this.entity = new Entity(name);
            }

            // The base class raises Recreated after the entity exists.
            base.RecreateEntity();
        }

        /// <summary>
        /// Walks the entity tree. Elements found in IdDictionary get their recorded instance id,
        /// and every other entity or component gets a new Guid.
        /// </summary>
        private void ApplyIds(Entity entity)
        {
            if (this.IdDictionary.TryGetValue(entity.PrefabElementId, out Guid entityId))
            {
                entity.Id = entityId;
            }
            else
            {
                entity.Id = Guid.NewGuid();
            }

            foreach (var component in entity.Components)
            {
                if (this.IdDictionary.TryGetValue(component.PrefabElementId, out Guid componentId))
                {
                    component.Id = componentId;
                }
                else
                {
                    component.Id = Guid.NewGuid();
                }
            }

            foreach (var child in entity.ChildEntities)
            {
                this.ApplyIds(child);
            }
        }

        private void ApplyModification(PrefabInstanceObject element, PrefabModification modification)
        {
            // The member is found by name on the target's runtime type, taking the first match; a
            // member that is neither a property nor a field is ignored.
            MemberInfo memberInfo = element.GetType().GetMember(modification.Name).FirstOrDefault();
            object value = modification.Value;

            if (memberInfo is PropertyInfo propertyInfo)
            {
                try
                {
                    propertyInfo.SetValue(element, value);
                }
                catch (Exception ex)
                {
                    // A value that cannot be assigned is reported through Trace, and the remaining
                    // modifications still run.
                    Trace.TraceError(ex.Message);
                }
            }

            if (memberInfo is FieldInfo fieldInfo)
            {
                try
                {
                    fieldInfo.SetValue(element, value);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.Message);
                }
            }
        }

        /// <inheritdoc/>
        public override void RandomizeId()
        {
            this.id = System.Guid.NewGuid();

            // With the map empty, the next RecreateEntity gives every prefab element a new id
            // through ApplyIds. Added components get new ids here, and added children randomize
            // their own trees.
            this.IdDictionary?.Clear();
            foreach (var nestedInstance in this.EntityLinks.Values)
            {
                foreach (var component in nestedInstance.AdditionalComponents)
                {
                    component.Id = System.Guid.NewGuid();
                }

                foreach (var child in nestedInstance.AdditionalChildren)
                {
                    child.RandomizeId();
                }
            }
        }
    }
}
