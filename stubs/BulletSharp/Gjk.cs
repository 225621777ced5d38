// Plain stand-in: convex cast (ray and sweep) by the GJK ray-cast method, so ray and sweep tests are computed for real.
using System;

namespace BulletSharp
{
    internal delegate V3d SupportFunc(V3d direction);

    internal static class Gjk
    {
        private static readonly int[][] SubsetOrder = BuildSubsetOrder();

        /// <summary>
        /// Casts the ray s + lambda * r (lambda in [0, maxLambda]) against the convex set C.
        /// supportC gives the point of C farthest along a direction and, in aux, the matching point
        /// on the target body (for a ray they are the same). The normal points out of C.
        /// </summary>
        public static bool Cast(SupportFunc supportC, SupportFunc supportAux, V3d s, V3d r, double maxLambda, double eps, out double lambda, out V3d normal, out V3d hitPoint)
        {
            lambda = 0;
            normal = V3d.Zero;
            hitPoint = s;
            var x = s;
            var pts = new V3d[4];
            var aux = new V3d[4];
            var y = new V3d[4];
            var w = new double[4];
            int count = 0;

            var p0 = supportC(r.LengthSq > 0 ? -r : new V3d(1, 0, 0));
            var v = x - p0;
            double eps2 = eps * eps;

            for (int iteration = 0; iteration < 96; iteration++)
            {
                if (v.LengthSq <= eps2)
                {
                    break;
                }

                var p = supportC(v);
                var q = supportAux(v);
                var wv = x - p;
                double vw = V3d.Dot(v, wv);
                if (vw > 0)
                {
                    double vr = V3d.Dot(v, r);
                    if (vr >= 0)
                    {
                        return false;
                    }

                    lambda -= vw / vr;
                    if (lambda > maxLambda)
                    {
                        return false;
                    }

                    x = s + (r * lambda);
                    normal = v;
                }

                // The new support point joins the simplex unless it is already there.
                bool duplicate = false;
                for (int i = 0; i < count; i++)
                {
                    if ((pts[i] - p).LengthSq <= eps2 * 1e-4)
                    {
                        duplicate = true;
                    }
                }

                if (!duplicate)
                {
                    if (count == 4)
                    {
                        // A full simplex that did not contain x: keep the newest point only.
                        count = 0;
                    }

                    pts[count] = p;
                    aux[count] = q;
                    count++;
                }
                else if (vw <= 0)
                {
                    // No progress can be made: x lies on the boundary within tolerance.
                    break;
                }

                for (int i = 0; i < count; i++)
                {
                    y[i] = x - pts[i];
                }

                int mask = Closest(y, count, w, out v);
                int n = 0;
                for (int i = 0; i < count; i++)
                {
                    if ((mask & (1 << i)) != 0)
                    {
                        pts[n] = pts[i];
                        aux[n] = aux[i];
                        w[n] = w[i];
                        n++;
                    }
                }

                count = n;
            }

            var point = V3d.Zero;
            double total = 0;
            for (int i = 0; i < count; i++)
            {
                point = point + (aux[i] * w[i]);
                total += w[i];
            }

            hitPoint = total > 0 ? point / total : x;
            return true;
        }

        /// <summary>
        /// Closest point to the origin of the convex hull of y[0..n); returns the mask of the points
        /// that support it and their weights (in w at the same indices).
        /// </summary>
        public static int Closest(V3d[] y, int n, double[] w, out V3d closest)
        {
            double best = double.MaxValue;
            int bestMask = 1;
            closest = y[0];
            var lambdas = new double[4];
            var bestLambdas = new double[4];
            bestLambdas[0] = 1;

            foreach (int mask in SubsetOrder[n])
            {
                int m = 0;
                var idx = new int[4];
                for (int i = 0; i < n; i++)
                {
                    if ((mask & (1 << i)) != 0)
                    {
                        idx[m++] = i;
                    }
                }

                if (!Project(y, idx, m, lambdas))
                {
                    continue;
                }

                var pnt = V3d.Zero;
                for (int k = 0; k < m; k++)
                {
                    pnt = pnt + (y[idx[k]] * lambdas[k]);
                }

                double d = pnt.LengthSq;
                if (d < best * (1 - 1e-9))
                {
                    best = d;
                    bestMask = mask;
                    closest = pnt;
                    Array.Clear(bestLambdas, 0, 4);
                    for (int k = 0; k < m; k++)
                    {
                        bestLambdas[idx[k]] = lambdas[k];
                    }
                }
            }

            Array.Copy(bestLambdas, w, 4);
            return bestMask;
        }

        private static bool Project(V3d[] y, int[] idx, int m, double[] lambdas)
        {
            if (m == 1)
            {
                lambdas[0] = 1;
                return true;
            }

            // Minimise |y0 + sum mu_j d_j| with d_j = y_j - y0 through the normal equations.
            int k = m - 1;
            var a = new double[3, 4];
            var y0 = y[idx[0]];
            double scale = 0;
            for (int j = 0; j < k; j++)
            {
                var dj = y[idx[j + 1]] - y0;
                for (int l = 0; l < k; l++)
                {
                    a[j, l] = V3d.Dot(dj, y[idx[l + 1]] - y0);
                }

                a[j, k] = -V3d.Dot(dj, y0);
                scale = Math.Max(scale, a[j, j]);
            }

            for (int c = 0; c < k; c++)
            {
                int piv = c;
                for (int r = c + 1; r < k; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c]))
                    {
                        piv = r;
                    }
                }

                if (Math.Abs(a[piv, c]) <= 1e-13 * scale || scale == 0)
                {
                    return false;
                }

                for (int l = 0; l <= k; l++)
                {
                    (a[c, l], a[piv, l]) = (a[piv, l], a[c, l]);
                }

                for (int r = 0; r < k; r++)
                {
                    if (r != c)
                    {
                        double f = a[r, c] / a[c, c];
                        for (int l = c; l <= k; l++)
                        {
                            a[r, l] -= f * a[c, l];
                        }
                    }
                }
            }

            double sum = 0;
            for (int j = 0; j < k; j++)
            {
                double mu = a[j, k] / a[j, j];
                if (mu <= 0)
                {
                    return false;
                }

                lambdas[j + 1] = mu;
                sum += mu;
            }

            lambdas[0] = 1 - sum;
            return lambdas[0] > 0;
        }

        private static int[][] BuildSubsetOrder()
        {
            var result = new int[5][];
            for (int n = 0; n <= 4; n++)
            {
                var list = new System.Collections.Generic.List<int>();
                for (int bits = 1; bits <= 4; bits++)
                {
                    for (int mask = 1; mask < (1 << n); mask++)
                    {
                        int c = 0;
                        for (int i = 0; i < n; i++)
                        {
                            c += (mask >> i) & 1;
                        }

                        if (c == bits)
                        {
                            list.Add(mask);
                        }
                    }
                }

                result[n] = list.ToArray();
            }

            return result;
        }
    }
}
