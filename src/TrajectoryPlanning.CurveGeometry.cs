using System;
using MathNet.Numerics.Integration;
using MathNet.Numerics.LinearAlgebra;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        #region 阿基米德螺线
        /// <summary>
        /// Arc length from parameter 0 to theta of r = p·t/2π, z = d·t/2π, where p is the radial
        /// growth and d the rise per turn. The speed is sqrt(a²t² + a² + c²) with a = p/2π and
        /// c = d/2π, so the length is odd in theta.
        /// </summary>
        private static double GetLengthOfArchimedesHelix(double radialPerTurn, double risePerTurn, double theta)
        {
            double a = Math.Abs(radialPerTurn) / (2 * Math.PI);
            double c = risePerTurn / (2 * Math.PI);
            double k = Math.Sqrt(a * a + c * c);
            if (a < 1e-12)
                return k * theta;
            return 0.5 * (theta * Math.Sqrt(a * a * theta * theta + k * k) + k * k / a * Math.Asinh(a * theta / k));
        }

        /// <summary>
        /// 二分法求螺线参数: the t in [lo, hi] whose length equals targetLength.
        /// </summary>
        private static double DichotomySolveHelix(double lo, double hi, double targetLength, double eps, double radialPerTurn, double risePerTurn, Func<double, double, double, double> length)
        {
            return Dichotomy(lo, hi, targetLength, eps, t => length(radialPerTurn, risePerTurn, t));
        }
        #endregion

        #region 渐开线
        /// <summary>
        /// Arc length of the involute of a circle of the given radius up to theta: r·θ²/2.
        /// </summary>
        private static double LengthOfEvolvent(double theta, double radius)
        {
            return radius * theta * theta / 2;
        }

        private static double DichotomySolveEvolvent(double lo, double hi, double targetLength, double eps, double radius, Func<double, double, double> length)
        {
            return Dichotomy(lo, hi, targetLength, eps, t => length(t, radius));
        }
        #endregion

        /// <summary>
        /// Bisection on an increasing function, down to an interval of width eps.
        /// </summary>
        private static double Dichotomy(double lo, double hi, double target, double eps, Func<double, double> f)
        {
            while (hi - lo > eps)
            {
                double mid = (lo + hi) / 2;
                if (f(mid) < target)
                    lo = mid;
                else
                    hi = mid;
            }
            return (lo + hi) / 2;
        }

        #region Cardinal样条
        /// <summary>
        /// 样条上一个坐标: the point between p1 and p2 at u in [0, 1]. A tension of 0.5 is the
        /// Catmull-Rom spline; the tangent at p1 is tension·(p2 - p0).
        /// </summary>
        private static double CalculateAxisCoordinate(double p0, double p1, double p2, double p3, double tension, double u)
        {
            double s = tension;
            return p1 + (-s * p0 + s * p2) * u + (2 * s * p0 + (s - 3) * p1 + (3 - 2 * s) * p2 - s * p3) * u * u
                + (-s * p0 + (2 - s) * p1 + (s - 2) * p2 + s * p3) * u * u * u;
        }
        /// <summary>
        /// 样条坐标对u的导数
        /// </summary>
        private static double CalculateAxisCoordinate_de(double p0, double p1, double p2, double p3, double tension, double u)
        {
            double s = tension;
            return (-s * p0 + s * p2) + 2 * (2 * s * p0 + (s - 3) * p1 + (3 - 2 * s) * p2 - s * p3) * u
                + 3 * (-s * p0 + (2 - s) * p1 + (s - 2) * p2 + s * p3) * u * u;
        }
        /// <summary>
        /// Speed |dP/du| of the segment given by the 4x3 control array.
        /// </summary>
        private static double CardinalSplineSpeed(double[,] points, double tension, double u)
        {
            double sum = 0;
            for (int k = 0; k < 3; k++)
                sum += Math.Pow(CalculateAxisCoordinate_de(points[0, k], points[1, k], points[2, k], points[3, k], tension, u), 2);
            return Math.Sqrt(sum);
        }
        /// <summary>
        /// 高斯-勒让德积分求样条弧长 from lo to hi.
        /// </summary>
        private static double CardinalSplineGuassLengendre(double lo, double hi, double[,] points, double tension)
        {
            return GaussLegendreRule.Integrate(u => CardinalSplineSpeed(points, tension, u), lo, hi, 32);
        }
        /// <summary>
        /// 牛顿迭代求样条参数: the u whose arc length from lo is targetLength, to within eps.
        /// </summary>
        private static double NewtonIteration_SolveCardinalSplinePoint(double lo, double hi, double targetLength, double eps, double[,] points, double tension)
        {
            double total = CardinalSplineGuassLengendre(lo, hi, points, tension);
            double u = total > 0 ? lo + (hi - lo) * Math.Min(1, targetLength / total) : lo;
            for (int i = 0; i < 50; i++)
            {
                double error = CardinalSplineGuassLengendre(lo, u, points, tension) - targetLength;
                double speed = CardinalSplineSpeed(points, tension, u);
                if (Math.Abs(error) < eps || speed < MathHelper.Epsilon)
                    break;
                u = Math.Max(lo, Math.Min(hi, u - error / speed));
            }
            return u;
        }
        /// <summary>
        /// 二分法求样条参数
        /// </summary>
        private static double DichotomySolveSpline(double lo, double hi, double targetLength, double eps, double[,] points, double tension)
        {
            return Dichotomy(lo, hi, targetLength, eps, u => CardinalSplineGuassLengendre(lo, u, points, tension));
        }
        #endregion

        /// <summary>
        /// 空间圆拟合: the circle closest to the n points (rows of pts). Returns the centre [0..2],
        /// two orthonormal axes of its plane F [3..5] and G [6..8] and the radius [9], or null when
        /// the points lie on a line. Points that all coincide give a circle of radius 0 there.
        /// sigma[0] is the root mean square distance of the points from the circle.
        /// </summary>
        private static double[] Fitting(Matrix<double> pts, int n, ref double[] sigma)
        {
            if (n < 3)
                return null;
            Matrix<double> points = pts.SubMatrix(0, n, 0, 3);
            Vector<double> mean = points.ColumnSums() / n;
            Matrix<double> centred = points - MatrixBuilder.Dense(n, 3, (i, j) => mean[j]);
            var svd = centred.Svd(true);
            Vector<double> F = svd.VT.Row(0), G = svd.VT.Row(1), normal = svd.VT.Row(2);
            double spread = svd.S[0] / Math.Sqrt(n);
            if (spread >= MathHelper.epsilon && svd.S[1] / Math.Sqrt(n) < MathHelper.epsilon)
                return null;
            Vector<double> u = centred * F, v = centred * G;
            // x² + y² = 2ax + 2by + c in the plane, with the centre at (a, b).
            Vector<double> solution = VectorBuilder.Dense(3);
            if (spread >= MathHelper.epsilon)
            {
                Matrix<double> A = MatrixBuilder.Dense(n, 3, (i, j) => j == 0 ? 2 * u[i] : j == 1 ? 2 * v[i] : 1);
                solution = A.QR().Solve(VectorBuilder.Dense(n, i => u[i] * u[i] + v[i] * v[i]));
            }
            double radius = Math.Sqrt(solution[2] + solution[0] * solution[0] + solution[1] * solution[1]);
            if (double.IsNaN(radius))
                return null;
            Vector<double> center = mean + solution[0] * F + solution[1] * G;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double w = centred.Row(i) * normal;
                double rho = Math.Sqrt(Math.Pow(u[i] - solution[0], 2) + Math.Pow(v[i] - solution[1], 2));
                sum += Math.Pow(rho - radius, 2) + w * w;
            }
            sigma[0] = Math.Sqrt(sum / n);
            return new double[] { center[0], center[1], center[2], F[0], F[1], F[2], G[0], G[1], G[2], radius };
        }
    }
}
