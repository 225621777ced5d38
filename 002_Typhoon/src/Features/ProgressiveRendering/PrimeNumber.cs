/*
 * Picks a prime p with p mod 4 = 3 and uses it to shuffle indices. PreviousPrimeCongruent3Mod4
 * steps down from a count, testing candidates with IsPrime. PermuteI then maps each value up to p
 * by squaring mod p.
 */
using System.Runtime.CompilerServices;

namespace Typhoon.Features.ProgressiveRendering
{
    internal static class PrimeNumber
    {
        public static ulong PreviousPrimeCongruent3Mod4(ulong start)
        {
            // Starts below start, so start itself is never returned, except that a start of 4 or
            // less gives 3, which maps 0..2 onto themselves.
            var n = start > 4 ? start - 1 : 3;
            while (true)
            {
                if(n % 4 == 3 && IsPrime(n))
                {
                    return n;
                }

                n--;
            }
        }

        public static ulong PermuteI(ulong number, ulong prime)
        {
            if (number > prime)
            {
                return number;
            }

            // Squares and reduces mod prime by hand. With prime 7, 2 gives 4 and is kept. 5 gives
            // 25 mod 7 = 4, which is mirrored to 7 - 4 = 3, so the two halves land on distinct
            // values.
            var mod_sq = number * number;
            var bound = mod_sq / prime;
            var residue = mod_sq - bound * prime;
            if (number <= prime / 2)
            {
                return residue;
            }
            else
            {
                return prime - residue;
            }
        }
        
        static bool IsPrime(ulong n)
        {
            if (n <= 3)
            {
                return n > 1;
            }
                
            if(n % 2 == 0 || n % 3 == 0)
            {
                return false;
            }

            // Tries only divisors 6k-1 and 6k+1 (a and a + 2), since multiples of 2 and 3 are
            // already excluded.
            for (ulong a = 5; a * a <= n; a += 6)
            {
                if (n % a == 0 || n % (a + 2) == 0)
                {
                    return false;
                }
            }
            
            return true;
        }
    }
}
