/*
 * Compares directive arrays element by element in order, so [A,B] and [B,A] differ; it is used to
 * deduplicate directive combinations.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    public class StringArrayComparer : IEqualityComparer<string[]>
    {
        public bool Equals(string[] x, string[] y)
        {
            return x.SequenceEqual(y);
        }

        public int GetHashCode(string[] obj)
        {
            int hash = 17;
            for (int i = 0; i < obj.Length; i++)
            {
                hash *= 23 + obj[i].GetHashCode();
            }

            return hash;
        }
    }
}
