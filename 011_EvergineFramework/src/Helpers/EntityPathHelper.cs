using System;
using System.Linq;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Helpers
{
    /// <summary>
    /// Resolves entity paths (names joined by <see cref="Entity.PathSeparatorString"/>).
    /// </summary>
    public static class EntityPathHelper
    {
        /// <summary>
        /// Finds the entity of a path, from the root entities of a manager.
        /// </summary>
        /// <param name="entityPath">The path.</param>
        /// <param name="entityManager">The manager.</param>
        /// <returns>The entity, or null.</returns>
        public static Entity EntityFromPath(string entityPath, EntityManager entityManager)
        {
            var names = entityPath.Split(new[] { Entity.PathSeparatorString }, StringSplitOptions.None);
            var entity = entityManager.EntityGraph.FirstOrDefault(e => e.Name == names[0]);
            for (int i = 1; i < names.Length && entity != null; i++)
            {
                entity = entity.FindChild(names[i], false);
            }

            return entity;
        }
    }
}
