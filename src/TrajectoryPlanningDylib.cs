/*
 * Supplies the value types that trajectory planning works with: quaternion arithmetic with SQUAD
 * control-point generation, 2D, 3D and six-coordinate points, per-axis limits, velocity and
 * distance-velocity-time records, and the input and output containers for a planning run. Points
 * convert upward: XY lifts to XYZ or XYZABC with zeros filled in, XYZ lifts to XYZABC, and XYZABC
 * converts back to XYZ, to arrays or to a PositionArray. Several types build MathNet vectors
 * through VectorBuilder.DenseOfArray for norms and products, and tolerant comparisons use
 * MathHelper.Epsilon. Equality differs by type: == is exact for Quaternion, XYZ, XY and
 * DisVelTime, while Equals on XYZ, XY and XYZABC (and == on XYZABC) allows a tolerance. InputParam
 * carries key points, a VelParam and ControlPoints into planning, and OutputParam returns motion
 * data as XYZABC with per-control-point outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Single;
using MathNet.Numerics.Integration;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        public partial class Quaternion
        {
            /// <summary>
            /// 获取控制点使得变成SQUAD的四元数样条
            /// </summary>
            /// <param name="quaternions"></param>
            /// <returns></returns>
            public static Quaternion[] GetControlPointsForSquad(Quaternion[] quaternions)
            {
                // One control point is produced per keyframe; an empty array gives an empty
                // result, and arrays of one or two elements come back as copies of their
                // endpoints, because only interior keyframes have a neighbour on both sides.
                Quaternion[] controlPoints = new Quaternion[quaternions.Count()];
                for (int i = 0; i < quaternions.Count(); i++)
                {
                    // The first and last keyframes lack a neighbour on one side, so each is used
                    // as its own control point.
                    if (i == 0)
                    {
                        controlPoints[0] = quaternions[0];
                    }
                    else if (i == quaternions.Count() - 1)
                    {
                        controlPoints[i] = quaternions[quaternions.Count() - 1];
                    }
                    else
                    {
                        // Interior keyframe: s_i = q_i ⊗ exp(−(log(q_i* ⊗ q_{i−1}) + log(q_i* ⊗
                        // q_{i+1})) / 4), built from the previous, current and next keyframes.
                        Quaternion q0;
                        Quaternion q1;
                        Quaternion q2;
                        q0 = quaternions[i - 1];
                        q1 = quaternions[i];
                        q2 = quaternions[i + 1];

                        // The conjugate equals the inverse only for a unit quaternion, so the
                        // formula expects unit-length keyframes.
                        Quaternion q1_star = q1.Conjugate();

                        // Each logarithm is taken of the relative rotation from q1 to one
                        // neighbour; q1_star must stay the left operand because the Graßmann
                        // product is not commutative.
                        Quaternion q1_star_q0 = Graßmann(q1_star, q0).Log();
                        Quaternion q1_star_q2 = Graßmann(q1_star, q2).Log();
                        // Dividing the sum of the two logarithms by −4 gives minus half of their
                        // average; its exponential is applied on the right of q1, and the product
                        // is passed through Normalized before it is stored.
                        Quaternion p1 = Graßmann(q1, ((q1_star_q0 + q1_star_q2) / -4).Exp()).Normalized();
                        controlPoints[i] = p1;
                    }
                }
                return controlPoints;
            }

            // 运算符重载
            public static Quaternion operator +(Quaternion left, Quaternion right)
            {
                // Componentwise sum; the sum of two unit quaternions is in general not of unit
                // length.
                return new Quaternion(left.W + right.W, left.X + right.X, left.Y + right.Y, left.Z + right.Z);
            }
            public static Quaternion operator -(Quaternion left, Quaternion right)
            {
                return new Quaternion(left.W - right.W, left.X - right.X, left.Y - right.Y, left.Z - right.Z);
            }
            /// <summary>
            /// Hamilton product: scalar part w1·w2 − v1·v2 (MathNet's Vector * Vector returns the
            /// dot product), vector part w1·v2 + w2·v1 plus the VectorCross term; swapping the
            /// operands changes the result.
            /// </summary>
            public static Quaternion operator *(Quaternion left, Quaternion right)
            {
                Quaternion p = new Quaternion();
                // The vector parts are copied into MathNet vectors so scaling, addition and the
                // dot product can use the library operators.
                Vector<double> v1 = VectorBuilder.DenseOfArray(left.V);
                Vector<double> v2 = VectorBuilder.DenseOfArray(right.V);
                p.W = left.W * right.W - v1 * v2;
                p.V = (left.W * v2 + right.W * v1 + VectorCross(v1, v2, 3)).ToArray();
                return p;
            }
            /// <summary>
            /// Scales all four components, so 2 * (1,0,0,0) gives (2,0,0,0); the overload below
            /// does the same with the scalar on the right.
            /// </summary>
            public static Quaternion operator *(double left, Quaternion right)
            {
                return new Quaternion(right.W * left, right.X * left, right.Y * left, right.Z * left);
            }
            public static Quaternion operator *(Quaternion left, double right)
            {
                return new Quaternion(left.W * right, left.X * right, left.Y * right, left.Z * right);
            }
            public static Quaternion operator /(Quaternion left, double right)
            {
                // A zero divisor throws here, whereas XYZ and XY division return a NaN vector
                // instead.
                if (right != 0)
                    return new Quaternion(left.W / right, left.X / right, left.Y / right, left.Z / right);
                else
                    throw new DivideByZeroException();
            }
            /// <summary>
            /// Both null gives true, exactly one null gives false, and otherwise the componentwise
            /// Equals(Quaternion) decides.
            /// </summary>
            public static bool operator ==(Quaternion left, Quaternion right)
            {
                return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
            }
            public static bool operator !=(Quaternion left, Quaternion right)
            {
                // Defined through == so the two operators never disagree.
                return !(left == right);
            }
            /// <summary>
            /// A comparison against null takes the Quaternion overloads above; this one compares
            /// through Equals(object), which is false for anything but an equal quaternion.
            /// </summary>
            public static bool operator ==(Quaternion left, object right)
            {
                return left.Equals(right);
            }
            public static bool operator !=(Quaternion left, object right)
            {
                return !left.Equals(right);
            }
            /// <summary>
            /// 格拉斯曼积Ψ(left⊗right)
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns></returns>
            public static Quaternion Graßmann(Quaternion left, Quaternion right)
            {
                // Computes the same Hamilton product as operator *, with left applied first;
                // GetControlPointsForSquad depends on that order.
                Quaternion p = new Quaternion();
                Vector<double> v1 = VectorBuilder.DenseOfArray(left.V);
                Vector<double> v2 = VectorBuilder.DenseOfArray(right.V);
                p.W = left.W * right.W - v1 * v2;
                p.V = (left.W * v2 + right.W * v1 + VectorCross(v1, v2, 3)).ToArray();
                return p;
            }
            /// <summary>
            /// 返回两个四元数的点积
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns></returns>
            public static double DotProduct(Quaternion left, Quaternion right)
            {
                // Four-dimensional dot product; for two unit quaternions it is the cosine of half
                // the angle between the rotations they represent.
                double d = left.W * right.W + left.X * right.X + left.Y * right.Y + left.Z * right.Z;
                // A value that rounding has pushed within MathHelper.Epsilon of ±1 is snapped to
                // exactly ±1, so it stays inside the domain of Math.Acos.
                if (Math.Abs(d - 1) < MathHelper.Epsilon)
                    d = 1;
                if (Math.Abs(d + 1) < MathHelper.Epsilon)
                    d = -1;
                return d;
            }
            public override string ToString()
            {
                // Prints W first, then X, Y and Z separated by commas, e.g. "1,0,0,0" for the
                // identity rotation.
                return W.ToString() + "," + X.ToString() + "," + Y.ToString() + "," + Z.ToString();
            }
            public bool Equals(Quaternion obj)
            {
                // Exact comparison with no tolerance: components differing by 1e-15 make the
                // quaternions unequal; a null argument returns false.
                if (!ReferenceEquals(obj, null) && this.W == obj.W && this.V[0] == obj.V[0] && this.V[1] == obj.V[1] && this.V[2] == obj.V[2])
                    return true;
                return false;
            }
            public override bool Equals(object obj)
            {
                // The runtime type must be exactly Quaternion, so an instance of a derived class
                // never compares equal through this overload.
                if (!ReferenceEquals(obj, null) && obj.GetType() == typeof(Quaternion))
                    return Equals((Quaternion)obj);
                else
                    return false;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// UPLT的轨迹参数
        /// </summary>
        private struct GetDVTpara
        {
            /// <summary>
            /// Every new value starts with its own empty list, but since the field holds a
            /// reference, copies of the struct share that list.
            /// </summary>
            public GetDVTpara(int start, int end, double len)
            {
                this.lengthBetweenPoints = new List<double>();
                this.indexOfStart = start;
                this.indexOfEnd = end;
                this.length = len;
            }
            public List<double> lengthBetweenPoints;
            public double length;
            public int indexOfStart;
            public int indexOfEnd;
            /// <summary>
            /// Extends the span: end is added to indexOfEnd as an offset rather than assigned, and
            /// len accumulates; e.g. indexOfEnd 4 with Modify(3, 2.5) becomes 7 and length grows by
            /// 2.5.
            /// </summary>
            public void Modify(int end, double len)
            {
                this.indexOfEnd += end;
                this.length += len;
            }
        };
        public enum Axis
        {
            /// <summary>
            /// Member order matches the X, Y, Z, A, B, C fields of XYZABC.
            /// </summary>
            X,
            Y,
            Z,
            A,
            B,
            C
        };
        private struct AxisLimit
        {
            /// <summary>
            /// A default AxisLimit has every minimum and maximum at 0, and nothing here requires a
            /// minimum to stay below its maximum.
            /// </summary>
            private double minPos_X;
            private double maxPos_X;
            private double minPos_Y;
            private double maxPos_Y;
            private double minPos_Z;
            private double maxPos_Z;
            private double minPos_A;
            private double maxPos_A;
            private double minPos_B;
            private double maxPos_B;
            private double minPos_C;
            private double maxPos_C;
            public double GetAxisMin(Axis axis)
            {
                // A value outside the six named members reaches default and reads as 0.
                switch (axis)
                {
                    case Axis.X: return minPos_X;
                    case Axis.Y: return minPos_Y;
                    case Axis.Z: return minPos_Z;
                    case Axis.A: return minPos_A;
                    case Axis.B: return minPos_B;
                    case Axis.C: return minPos_C;
                    default: return 0;
                }
            }
            public double GetAxisMax(Axis axis)
            {
                switch (axis)
                {
                    case Axis.X: return maxPos_X;
                    case Axis.Y: return maxPos_Y;
                    case Axis.Z: return maxPos_Z;
                    case Axis.A: return maxPos_A;
                    case Axis.B: return maxPos_B;
                    case Axis.C: return maxPos_C;
                    default: return 0;
                }
            }
            public void SetAxisMin(Axis axis, double min)
            {
                // An unknown axis leaves every field unchanged; since AxisLimit is a struct, a
                // setter called on a copy changes only that copy.
                switch (axis)
                {
                    case Axis.X: minPos_X = min; break;
                    case Axis.Y: minPos_Y = min; break;
                    case Axis.Z: minPos_Z = min; break;
                    case Axis.A: minPos_A = min; break;
                    case Axis.B: minPos_B = min; break;
                    case Axis.C: minPos_C = min; break;
                }
            }
            public void SetAxisMax(Axis axis, double max)
            {
                switch (axis)
                {
                    case Axis.X: maxPos_X = max; break;
                    case Axis.Y: maxPos_Y = max; break;
                    case Axis.Z: maxPos_Z = max; break;
                    case Axis.A: maxPos_A = max; break;
                    case Axis.B: maxPos_B = max; break;
                    case Axis.C: maxPos_C = max; break;
                }
            }
        };

        /// <summary>
        /// 三维点
        /// </summary>
        [Serializable]
        public struct XYZ
        {
            private double x;
            private double y;
            private double z;
            /// <summary>
            /// Marks a vector known to have unit length so Modulus can return 1 without a square
            /// root; only UnitX, UnitY and UnitZ set it, and every setter and constructor clears
            /// it.
            /// </summary>
            private bool isNormalized;

            public double X
            {
                get { return this.x; }
                set { this.x = value; this.isNormalized = false; }
            }
            public double Y
            {
                get { return this.y; }
                set { this.y = value; this.isNormalized = false; }
            }
            public double Z
            {
                get { return this.z; }
                set { this.z = value; this.isNormalized = false; }
            }

            public bool IsNormalized { get { return this.isNormalized; } }

            public static XYZ Zero { get { return new XYZ(0, 0, 0); } }
            /// <summary>
            /// The object initializer sets the private flag, which is allowed because it runs
            /// inside the XYZ type.
            /// </summary>
            public static XYZ UnitX { get { return new XYZ(1, 0, 0) { isNormalized = true }; } }
            public static XYZ UnitY { get { return new XYZ(0, 1, 0) { isNormalized = true }; } }
            public static XYZ UnitZ { get { return new XYZ(0, 0, 1) { isNormalized = true }; } }
            /// <summary>
            /// Same value that division by zero returns.
            /// </summary>
            public static XYZ NaN { get { return new XYZ(double.NaN, double.NaN, double.NaN); } }

            public static double DotProduct(XYZ u, XYZ v)
            {
                return u.X * v.X + u.Y * v.Y + u.Z * v.Z;
            }
            public static XYZ CrossProduct(XYZ u, XYZ v)
            {
                // Right-handed cross product, e.g. UnitX × UnitY gives (0, 0, 1).
                double x = u.Y * v.Z - u.Z * v.Y;
                double y = u.Z * v.X - u.X * v.Z;
                double z = u.X * v.Y - u.Y * v.X;
                return new XYZ(x, y, z);
            }

            public static XYZ operator +(XYZ left, XYZ right)
            {
                return new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
            }
            /// <summary>
            /// Unary minus built as Zero − u, e.g. −(1, −2, 3) gives (−1, 2, −3).
            /// </summary>
            public static XYZ operator -(XYZ u)
            {
                return XYZ.Zero - u;
            }
            public static XYZ operator -(XYZ left, XYZ right)
            {
                return new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
            }
            /// <summary>
            /// 除数不能为零
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns></returns>
            public static XYZ operator /(XYZ left, double right)
            {
                // A zero divisor yields a NaN vector instead of throwing; the NaN components then
                // propagate, and under == a NaN vector is unequal even to itself.
                if (right == 0)
                    return new XYZ(double.NaN, double.NaN, double.NaN);
                return new XYZ(left.X / right, left.Y / right, left.Z / right);
            }
            public static XYZ operator *(XYZ left, double right)
            {
                return new XYZ(left.X * right, left.Y * right, left.Z * right);
            }
            public static XYZ operator *(double left, XYZ right)
            {
                return right * left;
            }
            /// <summary>
            /// XYZ * XYZ returns the scalar dot product, unlike XY * XY, which multiplies
            /// componentwise.
            /// </summary>
            public static double operator *(XYZ left, XYZ right)
            {
                return XYZ.DotProduct(left, right);
            }
            /// <summary>
            /// 值相同则返回true，否则返回false
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns></returns>
            public static bool operator ==(XYZ left, XYZ right)
            {
                // Exact comparison; Equals below uses a tolerance, so two points can be Equals yet
                // not ==.
                if (left.X == right.X && left.Y == right.Y && left.Z == right.Z)
                    return true;
                return false;
            }
            public static bool operator !=(XYZ left, XYZ right)
            {
                if (left.X == right.X && left.Y == right.Y && left.Z == right.Z)
                    return false;
                return true;
            }

            public double Modulus()
            {
                // e.g. (3, 4, 0) gives 5; a vector still flagged as normalized returns 1 with no
                // computation.
                return this.isNormalized ? 1 : Math.Sqrt(XYZ.DotProduct(this, this));
            }
            public double Distance(XYZ point)
            {
                // Euclidean distance, e.g. from (1, 1, 1) to (4, 5, 1) gives 5.
                return (this - point).Modulus();
            }
            public XYZ(double x, double y, double z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.isNormalized = false;
            }
            /// <summary>
            /// The array needs at least three elements and extra ones are ignored; a shorter array
            /// throws IndexOutOfRangeException.
            /// </summary>
            public XYZ(double[] xyz)
            {
                this.x = xyz[0];
                this.y = xyz[1];
                this.z = xyz[2];
                this.isNormalized = false;
            }
            public XYZ(Vector<double> coor)
            {
                // A vector with fewer than three components gives the origin instead of an
                // exception; components past the third are ignored.
                if (coor.Count < 3)
                {
                    this.x = 0;
                    this.y = 0;
                    this.z = 0;
                    this.isNormalized = false;
                }
                else
                {
                    this.x = coor[0];
                    this.y = coor[1];
                    this.z = coor[2];
                    this.isNormalized = false;
                }
            }
            #region 类型转换
            public double[] ToArray()
            {
                return new double[] { this.X, this.Y, this.Z };
            }
            public XYZABC ToXYZABC()
            {
                // Angles and velocity are all set to 0.
                return new XYZABC(x, y, z, 0, 0, 0, 0);
            }
            public Vector<double> ToVector()
            {
                return VectorBuilder.DenseOfArray(this.ToArray());
            }
            #endregion
            /// <summary>
            /// MathNet p-norm: p = 1 sums absolute values, p = 2 is Euclidean, and p = ∞ takes the
            /// largest absolute value.
            /// </summary>
            public double Norm(double p)
            {
                Vector<double> v = VectorBuilder.DenseOfArray(this.ToArray());
                return v.Norm(p);
            }
            /// <summary>
            /// Divides by the p-norm; the result goes through the Vector constructor, so the
            /// normalized flag stays false even for p = 2 and Modulus recomputes.
            /// </summary>
            public XYZ Normalize(double p)
            {
                Vector<double> v = VectorBuilder.DenseOfArray(this.ToArray());
                return new XYZ(v.Normalize(p));
            }
            public bool Equals(XYZ other)
            {
                // Each component must match within MathHelper.Epsilon, unlike the exact ==
                // operator.
                return MathHelper.IsEqual(other.X, this.x, MathHelper.Epsilon) && MathHelper.IsEqual(other.Y, this.y, MathHelper.Epsilon) && MathHelper.IsEqual(other.Z, this.z, MathHelper.Epsilon);
            }
            public override string ToString()
            {
                // Separates components with the current culture's list separator plus a space,
                // e.g. "1, 2, 3" when the separator is ",".
                return String.Format("{0}{3} {1}{3} {2}", this.x, this.y, this.z, System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);
            }
            public override bool Equals(object obj)
            {
                if (obj is XYZ)
                {
                    XYZ other = (XYZ)obj;
                    return this.Equals(other);
                }
                else
                {
                    return false;
                }
            }
            public override int GetHashCode()
            {
                // XOR of the three component hashes.
                return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
            }
        };
        /// <summary>
        /// 二维点
        /// </summary>
        public struct XY
        {
            private double x;
            private double y;
            /// <summary>
            /// Same unit-length flag as in XYZ; only UnitX and UnitY set it.
            /// </summary>
            private bool isNormalized;

            public double X
            {
                get { return this.x; }
                set { this.x = value; this.isNormalized = false; }
            }
            public double Y
            {
                get { return this.y; }
                set { this.y = value; this.isNormalized = false; }
            }

            public bool IsNormalized { get { return this.isNormalized; } }

            public static XY Zero { get { return new XY(0, 0); } }
            public static XY UnitX { get { return new XY(1, 0) { isNormalized = true }; } }
            public static XY UnitY { get { return new XY(0, 1) { isNormalized = true }; } }
            public static XY NaN { get { return new XY(double.NaN, double.NaN); } }

            public static double DotProduct(XY u, XY v)
            {
                return u.X * v.X + u.Y * v.Y;
            }

            public static XY operator +(XY left, XY right)
            {
                return new XY(left.X + right.X, left.Y + right.Y);
            }
            public static XY operator -(XY u)
            {
                return XY.Zero - u;
            }
            public static XY operator -(XY left, XY right)
            {
                return new XY(left.X - right.X, left.Y - right.Y);
            }
            /// <summary>
            /// 除数不能为零
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns></returns>
            public static XY operator /(XY left, double right)
            {
                // A zero divisor gives a NaN point rather than an exception.
                if (right == 0)
                    return new XY(double.NaN, double.NaN);
                return new XY(left.X / right, left.Y / right);
            }
            public static XY operator *(XY left, double right)
            {
                return new XY(left.X * right, left.Y * right);
            }
            public static XY operator *(double left, XY right)
            {
                return right * left;
            }
            /// <summary>
            /// Componentwise product, e.g. (2, 3) * (4, 5) gives (8, 15), unlike the dot product
            /// returned by XYZ * XYZ.
            /// </summary>
            public static XY operator *(XY left, XY right)
            {
                return new XY(left.X * right.X, left.Y * right.Y);
            }
            /// <summary>
            /// 值相同则返回true，否则返回false
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns></returns>
            public static bool operator ==(XY left, XY right)
            {
                if (left.X == right.X && left.Y == right.Y)
                    return true;
                return false;
            }
            public static bool operator !=(XY left, XY right)
            {
                if (left.X == right.X && left.Y == right.Y)
                    return false;
                return true;
            }

            public double Modulus()
            {
                // e.g. (3, 4) gives 5.
                return this.isNormalized ? 1 : Math.Sqrt(XY.DotProduct(this, this));
            }
            public double Distance(XY point)
            {
                return (this - point).Modulus();
            }
            public XY(double x, double y)
            {
                this.x = x;
                this.y = y;
                this.isNormalized = false;
            }
            /// <summary>
            /// The array needs at least two elements; a shorter one throws
            /// IndexOutOfRangeException.
            /// </summary>
            public XY(double[] xy)
            {
                this.x = xy[0];
                this.y = xy[1];
                this.isNormalized = false;
            }
            public XY(Vector<double> coor)
            {
                // Fewer than two components give the origin; extra components are ignored.
                if (coor.Count < 2)
                {
                    this.x = 0;
                    this.y = 0;
                    this.isNormalized = false;
                }
                else
                {
                    this.x = coor[0];
                    this.y = coor[1];
                    this.isNormalized = false;
                }
            }

            public double[] ToArray()
            {
                return new double[] { X, Y };
            }
            /// <summary>
            /// Lifts the point into 3D with Z = 0; ToXYZ and ToXYZABC below do the same.
            /// </summary>
            public double[] ToArrayXYZ()
            {
                return new double[] { X, Y, 0 };
            }
            public XYZ ToXYZ()
            {
                return new XYZ(new double[] { X, Y, 0 });
            }
            public XYZABC ToXYZABC()
            {
                return new XYZABC(x, y, 0, 0, 0, 0, 0);
            }
            public Vector<double> ToVector()
            {
                return VectorBuilder.DenseOfArray(this.ToArray());
            }
            public double Norm(double p)
            {
                Vector<double> v = VectorBuilder.DenseOfArray(this.ToArray());
                return v.Norm(p);
            }
            public XY Normalize(double p)
            {
                Vector<double> v = VectorBuilder.DenseOfArray(this.ToArray());
                return new XY(v.Normalize(p));
            }
            public bool Equals(XY other)
            {
                // Tolerant per-component comparison, unlike exact ==.
                return MathHelper.IsEqual(other.X, this.x, MathHelper.Epsilon) && MathHelper.IsEqual(other.Y, this.y, MathHelper.Epsilon);
            }
            public override string ToString()
            {
                // Prints a third coordinate of 0 in the same layout as XYZ.ToString, e.g. (1, 2)
                // gives "1, 2, 0" when the separator is ",".
                return String.Format("{0}{3} {1}{3} {2}", this.x, this.y, 0, System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);
            }
            public override bool Equals(object obj)
            {
                if (obj is XY)
                {
                    XY other = (XY)obj;
                    return this.Equals(other);
                }
                else
                {
                    return false;
                }
            }
            public override int GetHashCode()
            {
                return X.GetHashCode() ^ Y.GetHashCode();
            }
        };
        public struct VelParam
        {
            public double startVel;
            public double runningVel;
            public double endVel;
            public double Acc;
            public double Dec;

            public double[] ToArray()
            {
                return new double[] { startVel, runningVel, endVel, Acc, Dec };
            }
            /// <summary>
            /// Inputs are clamped, not rejected: negative start or end speeds become 0, and a
            /// running speed ≤ 0 becomes 1.
            /// </summary>
            public VelParam(double velStart,double vel, double velEnd, double acc, double dec)
            {
                if (velStart < 0)
                    velStart = 0;
                this.startVel = velStart;
                if (vel <= 0)
                    vel = 1;
                this.runningVel = vel;
                if (velEnd < 0)
                    velEnd = 0;
                this.endVel = velEnd;
                // If either rate is negative, both become 0, e.g. acc −2 with dec 5 gives 0 and 0;
                // Math.Abs therefore never changes a value.
                if (acc < 0 || dec < 0)
                {
                    acc = 0;
                    dec = 0;
                }
                this.Acc = Math.Abs(acc);
                this.Dec = Math.Abs(dec);
            }
            /// <summary>
            /// Values from the constructor always pass; only fields written directly afterwards can
            /// fail, and a default VelParam, all zeros, passes too.
            /// </summary>
            public bool Check()
            {
                if (this.startVel < 0 || this.runningVel < 0  || this.endVel < 0 || this.Acc < 0 || this.Dec < 0)
                    return false;
                return true;
            }
        };
        public struct XYZABC
        { 
            public static XYZABC Zero { get { return new XYZABC(0, 0, 0, 0, 0, 0, 0); } }
            /// <summary>
            /// X坐标
            /// </summary>
            public double X;
            /// <summary>
            /// Y坐标
            /// </summary>
            public double Y;
            /// <summary>
            /// Z坐标
            /// </summary>
            public double Z;
            /// <summary>
            /// A角度
            /// </summary>
            public double A;
            /// <summary>
            /// B角度
            /// </summary>
            public double B;
            /// <summary>
            /// C角度
            /// </summary>
            public double C;
            /// <summary>
            /// 该点的5轴速度
            /// </summary>
            public double velocityOf_5Axis;

            /// <summary>
            /// 转换为XYZ
            /// </summary>
            /// <returns></returns>
            public XYZ ToXYZ()
            {
                // Drops A, B, C and the velocity.
                return new XYZ(X, Y, Z);
            }

            /// <summary>
            /// 转换为数组
            /// </summary>
            /// <returns></returns>
            public double[] ToArray()
            {
                return new double[] { this.X, this.Y, this.Z, this.A, this.B, this.C };
            }

            /// <summary>
            /// 转换为数组
            /// </summary>
            /// <returns></returns>
            public double[] ToArrayXYZBC()
            {
                // Five values X, Y, Z, B, C with A left out; ToPositionArray builds from this
                // order.
                return new double[] { this.X, this.Y, this.Z, this.B, this.C };
            }

            /// <summary>
            /// 转换为数组
            /// </summary>
            /// <returns></returns>
            public double[] ToArrayXYZ()
            {
                return new double[] { this.X, this.Y, this.Z };
            }

            public PositionArray ToPositionArray()
            {
                return new PositionArray(ToArrayXYZBC());
            }
            public XYZABC(double[] array,double vel = 0.0)
            {
                // The array needs at least six elements, read as X, Y, Z, A, B, C; the velocity
                // comes from the separate argument.
                this.X = array[0];
                this.Y = array[1];
                this.Z = array[2];
                this.A = array[3];
                this.B = array[4];
                this.C = array[5];
                this.velocityOf_5Axis = vel;
            }
            public XYZABC(double x, double y, double z, double a, double b, double c, double vel = 0.0)
            {
                this.X = x;
                this.Y = y;
                this.Z = z;
                this.A = a;
                this.B = b;
                this.C = c;
                this.velocityOf_5Axis = vel;
            }

            public XYZABC(double x, double y, double z)
            {
                this.X = x;
                this.Y = y;
                this.Z = z;
                this.A = 0;
                this.B = 0;
                this.C = 0;
                this.velocityOf_5Axis = 0;
            }
            public XYZABC(Vector<double> v)
            {
                // Three components give a point with zero angles, six give all coordinates, and
                // any other count falls back to Zero without an exception.
                if (v.Count == 3)
                {
                    this = new XYZABC(v[0], v[1], v[2], 0, 0, 0, 0);
                }
                else if (v.Count == 6)
                {
                    this = new XYZABC(v.ToArray(), 0.0);
                }
                else
                    this = XYZABC.Zero;
            }
            /// <summary>
            /// 求p范数
            /// </summary>
            /// <param name="p"></param>
            /// <returns></returns>
            public double Norm(double p)
            {
                // Norm over the six coordinates; velocityOf_5Axis is not included.
                return VectorBuilder.DenseOfArray(this.ToArray()).Norm(p);
            }

            public static XYZABC operator +(XYZABC left, XYZABC right)
            {
                // Every arithmetic operator on XYZABC resets velocityOf_5Axis to 0 in its result.
                return new XYZABC(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.A + right.A, left.B + right.B, left.C + right.C, 0);
            }
            public static XYZABC operator +(XYZABC left, double right)
            {
                // Adds the scalar to angles as well as positions, e.g. (1, 2, 3, 0, 0, 0) + 1
                // gives (2, 3, 4, 1, 1, 1).
                return new XYZABC(left.X + right, left.Y + right, left.Z + right, left.A + right, left.B + right, left.C + right, 0);
            }
            public static XYZABC operator -(XYZABC left, XYZABC right)
            {
                // Subtraction is addition of the right operand scaled by −1.
                return left + (right * -1.0);                
            }
            public static XYZABC operator -(XYZABC left, double right)
            {
                return left + (right * -1.0);
            }
            public static XYZABC operator *(double left, XYZABC right)
            {
                return new XYZABC(left * right.X, left * right.Y, left * right.Z, left * right.A, left * right.B, left * right.C, 0);
            }
            public static XYZABC operator *(XYZABC left, double right)
            {
                return  right  * left ;
            }
            public static XYZABC operator *(XYZABC left, XYZABC right)
            {
                // Componentwise product over all six coordinates.
                return new XYZABC(left.X * right.X, left.Y * right.Y, left.Z * right.Z, left.A * right.A, left.B * right.B, left.C * right.C, 0);
            }
            public static XYZABC operator /(XYZABC left, double right)
            { 
                // A zero divisor throws; otherwise the point is scaled by the reciprocal.
                if(right == 0)
                    throw new DivideByZeroException();
                return left * (1/right);
            }

            public static bool operator ==(XYZABC left, XYZABC right)
            {
                // Unlike XYZ, == here is tolerant, because it goes through Equals.
                return left.Equals(right);
            }
            public static bool operator !=(XYZABC left, XYZABC right)
            {
                return !left.Equals(right);
            }
            public override string ToString()
            {
                // Six comma-separated values with no velocity.
                return X.ToString() + "," + Y.ToString() + "," + Z.ToString() + "," + A.ToString() + "," + B.ToString() + "," + C.ToString();
            }
            public bool Equals(XYZABC obj)
            {
                // Equal when the Euclidean length of the six-value difference is at most 1e-8,
                // e.g. points differing only in X by 1e-9 compare equal; velocity is ignored.
                if ((this - obj).Norm(2) <= 0.00000001)
                    return true;
                return false;
            }
            public override bool Equals(object obj)
            {
                if (obj != null && obj.GetType() == typeof(XYZABC))
                    return Equals((XYZABC)obj);
                else
                    return false;
            }
            public override int GetHashCode()
            {
                // XOR of the six coordinate hashes; velocity is not included.
                return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ A.GetHashCode() ^ B.GetHashCode() ^ C.GetHashCode();
            }
        };
        public struct DisVelTime
        {
            public double dis;
            public double vel;
            public double time;
            public DisVelTime(double d, double v, double t)
            {
                // Any negative input zeroes all three, e.g. (5, −1, 2) becomes (0, 0, 0).
                if ((d < 0) || (v < 0) || (t < 0))
                {
                    d = 0;
                    v = 0;
                    t = 0;
                }
                dis = d;
                vel = v;
                time = t;
            }
            public static bool operator == (DisVelTime left,DisVelTime right)
            {
                // Exact comparison of all three fields.
                if (left.dis == right.dis && left.vel == right.vel && left.time == right.time)
                    return true;
                else return false;
            }
            public static bool operator != (DisVelTime left, DisVelTime right)
            {
                if ((left.dis == right.dis) && (left.vel == right.vel) && (left.time == right.time))
                    return false;
                else return true;
            }
        };
        /// <summary>
        /// 控制点类
        /// </summary>
        public class ControlPoint
        {
            /// <summary>
            /// Output and Output_pulse are not set here; Output_pulse stays null until assigned
            /// elsewhere.
            /// </summary>
            public ControlPoint(ControlMode mode, double value,int number = 0,double pulse_On = 0,double pulse_Off = 0)
            {
                this.Mode = mode;
                this.Value = value;
                this.Number = number;
                this.pulse_on = pulse_On;
                this.pulse_off = pulse_Off;
            }
            public ControlMode Mode;
            public double Value;
            public double pulse_on;
            public double pulse_off;
            public int Number ;
            public int Output;
            /// <summary>
            /// Per-pulse outputs that GetControlPointOutput reads in 距离脉冲 mode.
            /// </summary>
            public List<int> Output_pulse;
        }
        public class InputParam
        {
            public InputParam()
            {
                // Field initializers have already created a list; this assigns another empty one.
                this.keyPoints = new List<XYZABC>();
            }
            public InputParam(List<XYZABC> Keypoints, double Delta, PathIntplCurveType CurveType)
            {
                // A zero or negative step becomes 0.1.
                if (Delta <= 0)
                    Delta = 0.1;
                // Stores the caller's list itself, so later changes made through either reference
                // are visible in both.
                this.keyPoints = Keypoints;
                this.deta = Delta;
                this.curveType = CurveType;
            }
            public InputParam(List<XYZABC> keyPoints,VelParam velParam, double Delta, RotationDirection rotationDirection, PathIntplCurveType curveType,List<ControlPoint> controlPointsInput)
            {
                this.keyPoints = keyPoints;
                this.rotationDirection = rotationDirection;
                this.curveType = curveType;
                this.controlPointsInput = controlPointsInput;
                this.velParam = velParam;
                // Only a negative step becomes 0.1; unlike the three-argument constructor, a step
                // of 0 is kept.
                if (Delta < 0)
                    Delta = 0.1;
                this.deta = Delta;
            }
            public List<XYZABC> keyPoints = new List<XYZABC>();
            public RotationDirection rotationDirection = RotationDirection.Clockwise;
            public PathIntplCurveType curveType;
            public List<ControlPoint> controlPointsInput = new List<ControlPoint>();
            public double deta;
            public VelParam velParam = new VelParam();
            public int numOfTurns = 0;
            public XY center = XY.Zero;
            public XYZ normal = XYZ.UnitZ;
            public XYZABC BaseMotionValue;
            public Axis RotateAxisConnectWith;
            public double deta_deg;
            public VelParam angVelParam;
            /// <summary>
            /// Both entries start at −1.
            /// </summary>
            public double[] ToolLengthAndStartAngle = { -1, -1 };
            public XYZABC baseValue;
            internal int stationID = 0;
        }
        public class OutputParam
        {
            public OutputParam()
            { }
            public List<XYZABC> motionData = new List<XYZABC>();
            public List<ControlPoint> controlPoints;
            public double length = 0;
            public double time = 0;
            public int GetControlPointOutput(int controlPointNum, int pulse_Num = 0)
            {
                // Returns −1 when no control points are attached or either index is negative.
                if (controlPoints == null)
                    return -1;
                if (controlPointNum < 0 || pulse_Num < 0)
                    return -1;
                // An index at or past the list's Count throws ArgumentOutOfRangeException from the
                // List indexer rather than returning −1.
                ControlPoint cp = controlPoints[controlPointNum];
                //控制点输出
                if (cp.Mode == ControlMode.距离脉冲)
                {
                    // A pulse index past the end gives −1, e.g. with three pulse outputs pulse_Num
                    // 3 returns −1; any other mode returns Output and ignores pulse_Num.
                    if (pulse_Num < cp.Output_pulse.Count)
                        return cp.Output_pulse[pulse_Num];
                    else return -1;
                }
                else
                    return cp.Output;
            }
        }
    }
}
