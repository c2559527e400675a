using System;
using System.Collections.Generic;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// 四元数 W + Xi + Yj + Zk
        /// </summary>
        public partial class Quaternion
        {
            public double W;
            public double X;
            public double Y;
            public double Z;

            public Quaternion() { }
            public Quaternion(double w, double x, double y, double z)
            {
                this.W = w;
                this.X = x;
                this.Y = y;
                this.Z = z;
            }
            /// <summary>
            /// 虚部 (X, Y, Z)
            /// </summary>
            public double[] V
            {
                get { return new double[] { X, Y, Z }; }
                set { X = value[0]; Y = value[1]; Z = value[2]; }
            }
            public Quaternion Conjugate()
            {
                return new Quaternion(W, -X, -Y, -Z);
            }
            public Quaternion Normalized()
            {
                return this / Math.Sqrt(DotProduct(this, this));
            }
            /// <summary>
            /// ln|q| + v/|v|·acos(W/|q|); a unit quaternion gives a pure one.
            /// </summary>
            public Quaternion Log()
            {
                double norm = Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
                double vNorm = Math.Sqrt(X * X + Y * Y + Z * Z);
                double k = vNorm < MathHelper.Epsilon ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, W / norm))) / vNorm;
                return new Quaternion(Math.Log(norm), X * k, Y * k, Z * k);
            }
            /// <summary>
            /// e^W·(cos|v| + v/|v|·sin|v|), the inverse of Log.
            /// </summary>
            public Quaternion Exp()
            {
                double vNorm = Math.Sqrt(X * X + Y * Y + Z * Z);
                double k = vNorm < MathHelper.Epsilon ? 1 : Math.Sin(vNorm) / vNorm;
                return Math.Exp(W) * new Quaternion(Math.Cos(vNorm), X * k, Y * k, Z * k);
            }

            /// <summary>
            /// 球面线性插值: n divisions give n + 1 quaternions from a to b inclusive, taken the
            /// short way round. A negative n gives none.
            /// </summary>
            public static List<Quaternion> Slerp(Quaternion a, Quaternion b, int n)
            {
                List<Quaternion> result = new List<Quaternion>();
                double dot = DotProduct(a, b);
                if (dot < 0)
                {
                    b = -1.0 * b;
                    dot = -dot;
                }
                double theta = Math.Acos(Math.Min(1, dot));
                for (int i = 0; i <= n; i++)
                {
                    double t = n == 0 ? 0 : (double)i / n;
                    if (theta < MathHelper.Epsilon)
                        result.Add(a * (1 - t) + b * t);
                    else
                        result.Add(a * (Math.Sin((1 - t) * theta) / Math.Sin(theta)) + b * (Math.Sin(t * theta) / Math.Sin(theta)));
                }
                return result;
            }
        }

        /// <summary>
        /// 欧拉角转四元数: degrees, ZYX order, C about Z, B about Y and A about X.
        /// </summary>
        private static Quaternion EulerToQuaterion(double c, double b, double a)
        {
            c = c * Math.PI / 360;
            b = b * Math.PI / 360;
            a = a * Math.PI / 360;
            return new Quaternion(Math.Cos(c), 0, 0, Math.Sin(c)) * new Quaternion(Math.Cos(b), 0, Math.Sin(b), 0)
                * new Quaternion(Math.Cos(a), Math.Sin(a), 0, 0);
        }

        /// <summary>
        /// 四元数转欧拉角: { C, B, A } in radians, the inverse of EulerToQuaterion for |B| &lt; 90.
        /// </summary>
        private static double[] QuaterionToEuler(Quaternion q)
        {
            double c = Math.Atan2(2 * (q.W * q.Z + q.X * q.Y), 1 - 2 * (q.Y * q.Y + q.Z * q.Z));
            double b = Math.Asin(Math.Max(-1, Math.Min(1, 2 * (q.W * q.Y - q.Z * q.X))));
            double a = Math.Atan2(2 * (q.W * q.X + q.Y * q.Z), 1 - 2 * (q.X * q.X + q.Y * q.Y));
            return new double[] { c, b, a };
        }
    }
}
