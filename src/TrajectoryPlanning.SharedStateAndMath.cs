using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// 已登记的工站参数
        /// </summary>
        private static Dictionary<int, StationParam> Stations_Param;
        /// <summary>
        /// Lcoef17 read from the parameter file and the Lcoef28 derived from it. Both start as
        /// 12x12 zero matrices.
        /// </summary>
        private static Matrix<double> Lcoef17ParamSave;
        private static Matrix<double> Lcoef28ParamSave;
        /// <summary>
        /// Per-axis sign between the 3D model and the machine: A and C turn the other way round.
        /// Applying it twice gives the pose back.
        /// </summary>
        private static XYZABC InverseAxis;
        /// <summary>
        /// Rotation direction of the 4-axis path, read by ConvertToXYZC.
        /// </summary>
        private static RotationDirection Dir;

        static TrajectoryPlanning()
        {
            VectorBuilder = Vector<double>.Build;
            MatrixBuilder = Matrix<double>.Build;
            Stations_Param = new Dictionary<int, StationParam>();
            Lcoef17ParamSave = MatrixBuilder.Dense(12, 12);
            Lcoef28ParamSave = MatrixBuilder.Dense(12, 12);
            InverseAxis = new XYZABC(1, 1, 1, -1, 1, -1, 0);
        }

        /// <summary>
        /// 复制矩阵
        /// </summary>
        private static Matrix<double> MatrixCopy(Matrix<double> matrix)
        {
            return MatrixBuilder.DenseOfMatrix(matrix);
        }

        /// <summary>
        /// 三维向量叉乘, the result has n entries: the cross product of the first three, then zeros.
        /// </summary>
        private static Vector<double> VectorCross(Vector<double> left, Vector<double> right, int n)
        {
            Vector<double> result = VectorBuilder.Dense(n);
            result[0] = left[1] * right[2] - left[2] * right[1];
            result[1] = left[2] * right[0] - left[0] * right[2];
            result[2] = left[0] * right[1] - left[1] * right[0];
            return result;
        }
        private static Vector<double> VectorCross(XYZ left, XYZ right)
        {
            return XYZ.CrossProduct(left, right).ToVector();
        }
        private static Vector<double> VectorCross(double[] left, double[] right, int n)
        {
            return VectorCross(VectorBuilder.DenseOfArray(left), VectorBuilder.DenseOfArray(right), n);
        }

        /// <summary>
        /// 绕坐标轴旋转的4x4齐次矩阵
        /// </summary>
        private static Matrix<double> RotateMatrixByAxis(Axis axis, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Matrix<double> matrix = MatrixBuilder.DenseIdentity(4);
            // The two coordinates turned by the rotation, in right-handed order.
            int i = axis == Axis.X ? 1 : axis == Axis.Y ? 2 : 0;
            int j = axis == Axis.X ? 2 : axis == Axis.Y ? 0 : 1;
            matrix[i, i] = c;
            matrix[i, j] = -s;
            matrix[j, i] = s;
            matrix[j, j] = c;
            return matrix;
        }

        /// <summary>
        /// 平移的4x4齐次矩阵
        /// </summary>
        private static Matrix<double> TranslationMatrix(XYZ offset)
        {
            Matrix<double> matrix = MatrixBuilder.DenseIdentity(4);
            matrix[0, 3] = offset.X;
            matrix[1, 3] = offset.Y;
            matrix[2, 3] = offset.Z;
            return matrix;
        }

        /// <summary>
        /// The 9 entries, row by row, of Rz(a)·Ry(b)·Rx(c), angles in degrees.
        /// </summary>
        private static Vector<double> RTvector_ZYX_(double a, double b, double c)
        {
            Matrix<double> rotation = RotateMatrixByAxis(Axis.Z, a * Math.PI / 180) * RotateMatrixByAxis(Axis.Y, b * Math.PI / 180)
                * RotateMatrixByAxis(Axis.X, c * Math.PI / 180);
            return VectorBuilder.Dense(9, k => rotation[k / 3, k % 3]);
        }

        /// <summary>
        /// 两点间距离
        /// </summary>
        private static double LengthBetween2Points(XYZ p1, XYZ p2)
        {
            return p1.Distance(p2);
        }
        /// <summary>
        /// Distance over the first n coordinates: 3 for XYZ, 6 for XYZABC.
        /// </summary>
        private static double LengthBetween2Points(XYZABC p1, XYZABC p2, int n)
        {
            return VectorBuilder.DenseOfArray((p1 - p2).ToArray().Take(n).ToArray()).Norm(2);
        }

        /// <summary>
        /// 标记与前一个保留点相同的点, and returns how many points stay.
        /// </summary>
        private static int FindRepeatNeighbor(XYZABC[] points, ref bool[] delete)
        {
            return FindRepeatNeighbor(points, ref delete, (a, b) => a.Equals(b));
        }
        private static int FindRepeatNeighbor(XYZ[] points, ref bool[] delete)
        {
            return FindRepeatNeighbor(points, ref delete, (a, b) => a.Equals(b));
        }
        private static int FindRepeatNeighbor<T>(T[] points, ref bool[] delete, Func<T, T, bool> equals)
        {
            int kept = 0, last = -1;
            for (int i = 0; i < points.Length; i++)
            {
                delete[i] = last >= 0 && equals(points[i], points[last]);
                if (!delete[i])
                {
                    last = i;
                    kept++;
                }
            }
            return kept;
        }
    }

    /// <summary>
    /// 数学辅助
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Tolerance for equal coordinates and for a quaternion dot product at ±1.
        /// </summary>
        public const double Epsilon = 1e-9;
        /// <summary>
        /// Tolerance for a point lying on a centre or on another point of a curve.
        /// </summary>
        public const double epsilon = 1e-6;

        public static bool IsEqual(double a, double b, double eps)
        {
            return Math.Abs(a - b) <= eps;
        }
        public static double Mean(Vector<double> values)
        {
            return values.Sum() / values.Count;
        }
        public static void Swap<T>(ref T left, ref T right)
        {
            T temp = left;
            left = right;
            right = temp;
        }
    }
}
