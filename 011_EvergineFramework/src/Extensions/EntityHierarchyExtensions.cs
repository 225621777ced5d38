using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Extensions;

/// <summary>
/// Helpers class with extensions for the Entity class.
/// </summary>
public static class EntityHierarchyExtensions
{
    /// <summary>
    /// Move the entity "child" before other entity in the hierarchy.
    /// </summary>
    /// <param name="entityManager">entityManager.</param>
    /// <param name="sourceChildId">SourceChild Id.</param>
    /// <param name="targetChildId">TargetChild Id.</param>
    public static void MoveEntityBefore(this EntityManager entityManager, Guid sourceChildId, Guid? targetChildId)
    {
        CheckEntities(sourceChildId, targetChildId, entityManager, out var sourceEntity, out var targetEntity);

        InnerMoveEntity(sourceEntity, targetEntity, entityManager.EntitiesList, true);
    }

    /// <summary>
    /// Move the entity "child" before other entity in the entity's child hierarchy.
    /// </summary>
    /// <param name="entity">This Entity.</param>
    /// <param name="sourceChildId">SourceChild Id.</param>
    /// <param name="targetChildId">TargetChild Id.</param>
    public static void MoveEntityBefore(this Entity entity, Guid sourceChildId, Guid? targetChildId)
    {
        CheckEntities(sourceChildId, targetChildId, entity, out var sourceEntity, out var targetEntity);

        InnerMoveEntity(sourceEntity, targetEntity, entity.ChildList, true);
    }

    /// <summary>
    /// Move the entity "child" after other entity in the hierarchy.
    /// </summary>
    /// <param name="entityManager">entityManager.</param>
    /// <param name="sourceChildId">SourceChild Id.</param>
    /// <param name="targetChildId">TargetChild Id.</param>
    public static void MoveEntityAfter(this EntityManager entityManager, Guid sourceChildId, Guid? targetChildId)
    {
        targetChildId = FixtargetChildId(targetChildId, entityManager.EntitiesList);

        CheckEntities(sourceChildId, targetChildId, entityManager, out var sourceEntity, out var targetEntity);

        InnerMoveEntity(sourceEntity, targetEntity, entityManager.EntitiesList, false);
    }

    /// <summary>
    /// Move the entity "child" after other entity in the entity's child hierarchy.
    /// </summary>
    /// <param name="entity">This Entity.</param>
    /// <param name="sourceChildId">SourceChild Id.</param>
    /// <param name="targetChildId">TargetChild Id.</param>
    public static void MoveEntityAfter(this Entity entity, Guid sourceChildId, Guid? targetChildId)
    {
        targetChildId = FixtargetChildId(targetChildId, entity.ChildList);

        CheckEntities(sourceChildId, targetChildId, entity, out var sourceEntity, out var targetEntity);

        InnerMoveEntity(sourceEntity, targetEntity, entity.ChildList, false);
    }

    private static void InnerMoveEntity(Entity sourceEntity, Entity targetEntity, List<Entity> childList, bool moveBefore)
    {
        // A reference comparison of the source with itself makes a move onto itself
        // return before anything changes.
        if (sourceEntity == targetEntity)
        {
            return;
        }

        // The source is removed first, so IndexOf gives the target's position in the list without
        // the source.
        childList.Remove(sourceEntity);

        // A null target means "end of list": moving before it appends the source.
        int targetIndex = targetEntity is not null ?
            childList.IndexOf(targetEntity) :
            childList.Count;

        int insertIndex = moveBefore
            ? targetIndex
            : targetIndex + 1;

        // Add covers the insert index equal to Count, for a move after the last item or with no
        // target.
        if (insertIndex < childList.Count)
        {
            childList.Insert(insertIndex, sourceEntity);
        }
        else
        {
            childList.Add(sourceEntity);
        }

        // Only entities with a parent fire the event; root entities change order without any
        // notification.
        sourceEntity.Parent?.FireChildOrderChangedEvent(sourceEntity);
    }

    private static void CheckEntities(Guid sourceChildId, Guid? targetChildId, Entity entity, out Entity sourceEntity, out Entity targetEntity)
    {
        targetEntity = null;
        // The raise helper always throws, so after this check the source is never null.
        if (!entity.TryGetChildById(sourceChildId, out sourceEntity))
        {
            RaiseEntityNotFoundException(sourceChildId);
        }

        if (targetChildId is not null && !entity.TryGetChildById(targetChildId.Value, out targetEntity))
        {
            RaiseEntityNotFoundException(targetChildId);
        }
    }

    private static void CheckEntities(Guid sourceChildId, Guid? targetChildId, EntityManager entityManager, out Entity sourceEntity, out Entity targetEntity)
    {
        if (!entityManager.EntityIdDictionary.TryGetValue(sourceChildId, out sourceEntity))
        {
            RaiseEntityNotFoundException(sourceChildId);
        }

        targetEntity = null;
        if (targetChildId is not null && !entityManager.EntityIdDictionary.TryGetValue(targetChildId.Value, out targetEntity))
        {
            RaiseEntityNotFoundException(targetChildId);
        }
    }

    /// <summary>
    /// For an "after" move, a null target becomes the first item; when the list is empty it stays
    /// null and the source is appended.
    /// </summary>
    private static Guid? FixtargetChildId(Guid? targetChildId, List<Entity> childList)
    {
        if (targetChildId is null)
        {
            targetChildId = childList.FirstOrDefault()?.Id;
        }

        return targetChildId;
    }

    private static void RaiseEntityNotFoundException(Guid? childId)
    {
        // The message takes the nullable id as is, so a null would print as empty quotes.
        throw new InvalidOperationException($"This entity does not contain an entity with the id (\"{childId}\").");
    }
}
