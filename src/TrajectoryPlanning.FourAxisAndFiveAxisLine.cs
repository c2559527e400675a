/*
 * Fits a circle to a run of 3-D points and samples it at a fixed arc step, returning both
 * positions and tangents. It also turns a sampled path and its tangents into positions with a C
 * angle, gives each planned point a velocity from its time stamps, and builds a straight five-axis
 * move. The circle fitter fills a tangent list with one entry fewer than its point list.
 * ConvertToXYZC matches this by reading tangentDir for every index but the last, where it uses the
 * final chord. The straight move runs a fixed pipeline: interpolate, build a trapezoidal profile,
 * derive control-point feeds, convert, plan feedrates, then check limits.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// Finds the centre in two stages and then samples. First it solves a sphere through the
        /// points, then fits a plane and drops the sphere centre onto that plane to get the circle
        /// centre and radius. Samples go into output and tangents into tangentDir; the lists are
        /// appended to, not cleared. The interior points, numOfPoints − 2 of them, give one row
        /// each. Returns −1 when the radius comes out NaN and 1 otherwise.
        /// </summary>
        static int DiscardGetCircleFittingCurve2(XYZ[] points, int numOfPoints, double deta, List<XYZ> output, List<XYZ> tangentDir)
        {
            XYZ startPoint = points[0], endPoint = points[numOfPoints - 1];
            // One row per interior point. The closed-curve branch replaces A with a three-column
            // matrix.
            Matrix<double> A = MatrixBuilder.Dense(numOfPoints - 2, 2);
            Vector<double> b = VectorBuilder.Dense(numOfPoints - 2);
            // C and d gather the normal equations of the plane fit. Solution later holds the
            // fitted plane normal.
            Matrix<double> C = MatrixBuilder.Dense(2, 2);
            Vector<double> d = VectorBuilder.Dense(2);

            Vector<double> Solution = VectorBuilder.Dense(3);
            // c2, c1 and a1 end as the centre's x, y and z. a2 first holds k = |c|² − R² of the
            // sphere and becomes the radius further down.
            double a1 = 0;
            double a2 = 0;
            double c1 = 0;
            double c2 = 0;
            // When the curve closes, the end point adds no constraint. The centre therefore comes
            // from subtracting each interior point's sphere equation from the start point's.
            if ((startPoint - endPoint).Norm(2) < 0.0001) //起点终点相同，求出空间圆
            {
                A = MatrixBuilder.Dense(numOfPoints - 2, 3);

                for (int i = 1; i < numOfPoints - 1; i++)
                {
                    // Subtracting |p_i − c|² = R² from |s − c|² = R² cancels R² and leaves 2(s −
                    // p_i)·c = |s|² − |p_i|², which is this row and b.
                    A[i - 1, 0] = 2 * (startPoint.X - points[i].X);
                    A[i - 1, 1] = 2 * (startPoint.Y - points[i].Y);
                    A[i - 1, 2] = 2 * (startPoint.Z - points[i].Z);
                    b[i - 1] = Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2) - (Math.Pow(points[i].X, 2) + Math.Pow(points[i].Y, 2) + Math.Pow(points[i].Z, 2));
                    // The plane through the start point, measured from it: each point gives
                    // nx * dx + ny * dy = dz for the normal (nx, ny, -1).
                    C[0, 0] += Math.Pow(points[i].X - startPoint.X, 2);
                    C[0, 1] += (points[i].X - startPoint.X) * (points[i].Y - startPoint.Y);
                    C[1, 0] += (points[i].X - startPoint.X) * (points[i].Y - startPoint.Y);
                    C[1, 1] += Math.Pow(points[i].Y - startPoint.Y, 2);
                    d[0] += (points[i].Z - startPoint.Z) * (points[i].X - startPoint.X);
                    d[1] += (points[i].Z - startPoint.Z) * (points[i].Y - startPoint.Y);
                }

                // Points on one circle are coplanar with the start point, so A has rank 2 and the
                // sphere centre is any point on the circle's axis; the pseudo-inverse takes one.
                Vector<double> X = A.PseudoInverse() * b;
                c2 = X[0];
                c1 = X[1];
                a1 = X[2];
                // Start point on the sphere gives −|s|² + 2s·c = |c|² − R², which is the k the
                // other branches also store in a2.
                a2 = -(Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2)) + 2 * c2 * startPoint.X + 2 * c1 * startPoint.Y + 2 * a1 * startPoint.Z;

                if (A.Rank() < 2)
                    Solution = C.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(d);
                else
                    Solution = (C.Transpose() * C).Inverse() * C.Transpose() * d;

                // Normal (nx, ny, −1) from the fit. The −1f literal widens to double.
                Solution = VectorBuilder.DenseOfArray(new double[] { Solution[0], Solution[1], -1f });

                // Unit length is needed because the projection below uses Solution·(c − p0) as a
                // true distance.
                Solution = Solution.Normalize(2);
            }
            else if (Math.Abs(startPoint.X - endPoint.X) > 0.0001) //起点终点x不同，在yz平面拟合圆
            {
                for (int i = 1; i < numOfPoints - 1; i++)
                {
                    A[i - 1, 0] = 2 * points[i].X * (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X) - 2 * points[i].Y - 2 * (endPoint.X * startPoint.Y - startPoint.X * endPoint.Y) / (startPoint.X - endPoint.X);
                    A[i - 1, 1] = 2 * points[i].X * (startPoint.Z - endPoint.Z) / (startPoint.X - endPoint.X) - 2 * points[i].Z - 2 * (endPoint.X * startPoint.Z - startPoint.X * endPoint.Z) / (startPoint.X - endPoint.X);

                    b[i - 1] = -Math.Pow(points[i].X, 2) - Math.Pow(points[i].Y, 2) - Math.Pow(points[i].Z, 2) - points[i].X * (Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2) - Math.Pow(startPoint.X, 2) - Math.Pow(startPoint.Y, 2) - Math.Pow(startPoint.Z, 2)) / (startPoint.X - endPoint.X) + (startPoint.X * (Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2)) - endPoint.X * (Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2))) / (startPoint.X - endPoint.X);
                    // With u = py − px(sy−ey)/(sx−ex) and v = pz − px(sz−ez)/(sx−ex), any plane
                    // containing the chord s→e reads v = m·u + q. C and d are the least-squares
                    // normal equations for m and q, and C[1,1] counts the points.
                    C[0, 0] += Math.Pow(-points[i].X * (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X) + points[i].Y, 2);
                    C[0, 1] += (-points[i].X * (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X) + points[i].Y);
                    C[1, 0] += (-points[i].X * (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X) + points[i].Y);
                    C[1, 1] += 1;
                    d[0] += (points[i].Z - points[i].X * (startPoint.Z - endPoint.Z) / (startPoint.X - endPoint.X)) * (points[i].Y - points[i].X * (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X));
                    d[1] += points[i].Z - points[i].X * (startPoint.Z - endPoint.Z) / (startPoint.X - endPoint.X);
                }
                if (A.Rank() < 2)
                    Solution = A.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(b);
                else
                    Solution = (A.Transpose() * A).Inverse() * A.Transpose() * b;
                // Least-squares solution gives the centre's y and z.
                c1 = Solution[0];
                a1 = Solution[1];
                Double A_1 = -(Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2)) + 2 * startPoint.Y * c1 + 2 * startPoint.Z * a1;
                Double B_1 = -(Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2)) + 2 * endPoint.Y * c1 + 2 * endPoint.Z * a1;
                // A_1 = k − 2cx·sx and B_1 = k − 2cx·ex. Subtracting them isolates cx, and
                // substituting back gives k.
                c2 = -(A_1 - B_1) / (2 * (startPoint.X - endPoint.X));
                a2 = -(A_1 * endPoint.X - B_1 * startPoint.X) / (startPoint.X - endPoint.X);
                if (A.Rank() < 2)
                    Solution = C.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(d);
                else
                    Solution = (C.Transpose() * C).Inverse() * C.Transpose() * d;
                // ny = m and nz = −1. nx is chosen so that n·(s − e) = 0, keeping the chord inside
                // the plane.
                Solution = VectorBuilder.DenseOfArray(new double[] { (-Solution[0] * (startPoint.Y - endPoint.Y) + (startPoint.Z - endPoint.Z)) / (startPoint.X - endPoint.X), Solution[0], -1f });
                Solution = Solution.Normalize(2);
            }
            else if (Math.Abs(startPoint.Y - endPoint.Y) > 0.0001) //起点终点y不同，在xz平面拟合圆
            {
                for (int i = 1; i < numOfPoints - 1; i++)
                {
                    // Rows mirror the x branch with x and y swapped: u = px − py(sx−ex)/(sy−ey), v
                    // = pz − py(sz−ez)/(sy−ey).
                    A[i - 1, 0] = 2 * points[i].Y * (startPoint.X - endPoint.X) / (startPoint.Y - endPoint.Y) - 2 * points[i].X - 2 * (endPoint.Y * startPoint.X - startPoint.Y * endPoint.X) / (startPoint.Y - endPoint.Y);
                    A[i - 1, 1] = 2 * points[i].Y * (startPoint.Z - endPoint.Z) / (startPoint.Y - endPoint.Y) - 2 * points[i].Z - 2 * (endPoint.Y * startPoint.Z - startPoint.Y * endPoint.Z) / (startPoint.Y - endPoint.Y);

                    b[i - 1] = -Math.Pow(points[i].X, 2) - Math.Pow(points[i].Y, 2) - Math.Pow(points[i].Z, 2) - points[i].Y * (Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2) - Math.Pow(startPoint.X, 2) - Math.Pow(startPoint.Y, 2) - Math.Pow(startPoint.Z, 2)) / (startPoint.Y - endPoint.Y) + (startPoint.Y * (Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2)) - endPoint.Y * (Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2))) / (startPoint.Y - endPoint.Y);
                    C[0, 0] += Math.Pow(-points[i].Y * (startPoint.X - endPoint.X) / (startPoint.Y - endPoint.Y) + points[i].X, 2);
                    C[0, 1] += (-points[i].Y * (startPoint.X - endPoint.X) / (startPoint.Y - endPoint.Y) + points[i].X);
                    C[1, 0] += (-points[i].Y * (startPoint.X - endPoint.X) / (startPoint.Y - endPoint.Y) + points[i].X);
                    C[1, 1] += 1;
                    d[0] += (points[i].Z - points[i].Y * (startPoint.Z - endPoint.Z) / (startPoint.Y - endPoint.Y)) * (points[i].X - points[i].Y * (startPoint.X - endPoint.X) / (startPoint.Y - endPoint.Y));
                    d[1] += points[i].Z - points[i].Y * (startPoint.Z - endPoint.Z) / (startPoint.Y - endPoint.Y);
                }
                if (A.Rank() < 2)
                    Solution = A.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(b);
                else
                    Solution = (A.Transpose() * A).Inverse() * A.Transpose() * b;
                c2 = Solution[0];
                a1 = Solution[1];
                Double A_1 = -(Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2)) + 2 * startPoint.X * c2 + 2 * startPoint.Z * a1;
                Double B_1 = -(Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2)) + 2 * endPoint.X * c2 + 2 * endPoint.Z * a1;
                c1 = -(A_1 - B_1) / (2 * (startPoint.Y - endPoint.Y));
                a2 = -(A_1 * endPoint.Y - B_1 * startPoint.Y) / (startPoint.Y - endPoint.Y);
                if (A.Rank() < 2)
                    Solution = C.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(d);
                else
                    Solution = (C.Transpose() * C).Inverse() * C.Transpose() * d;
                // nx = m and nz = −1. ny again makes the normal perpendicular to the chord.
                Solution = VectorBuilder.DenseOfArray(new double[] { Solution[0], (-Solution[0] * (startPoint.X - endPoint.X) + (startPoint.Z - endPoint.Z)) / (startPoint.Y - endPoint.Y), -1f });
                Solution = Solution.Normalize(2);
            }
            else if (Math.Abs(startPoint.Z - endPoint.Z) > 0.0001) //起点终点z不同，在xy平面拟合圆
            {
                for (int i = 1; i < numOfPoints - 1; i++)
                {
                    A[i - 1, 0] = 2 * points[i].Z * (startPoint.Y - endPoint.Y) / (startPoint.Z - endPoint.Z) - 2 * points[i].Y - 2 * (endPoint.Z * startPoint.Y - startPoint.Z * endPoint.Y) / (startPoint.Z - endPoint.Z);
                    A[i - 1, 1] = 2 * points[i].Z * (startPoint.X - endPoint.X) / (startPoint.Z - endPoint.Z) - 2 * points[i].X - 2 * (endPoint.Z * startPoint.X - startPoint.Z * endPoint.X) / (startPoint.Z - endPoint.Z);

                    b[i - 1] = -Math.Pow(points[i].X, 2) - Math.Pow(points[i].Y, 2) - Math.Pow(points[i].Z, 2) - points[i].Z * (Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2) - Math.Pow(startPoint.X, 2) - Math.Pow(startPoint.Y, 2) - Math.Pow(startPoint.Z, 2)) / (startPoint.Z - endPoint.Z) + (startPoint.Z * (Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2)) - endPoint.Z * (Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2))) / (startPoint.Z - endPoint.Z);
                    // Here u = py − pz(sy−ey)/(sz−ez) and v = px − pz(sx−ex)/(sz−ez), so the plane
                    // is written as x in terms of y and z.
                    C[0, 0] += Math.Pow(-points[i].Z * (startPoint.Y - endPoint.Y) / (startPoint.Z - endPoint.Z) + points[i].Y, 2);
                    C[0, 1] += (-points[i].Z * (startPoint.Y - endPoint.Y) / (startPoint.Z - endPoint.Z) + points[i].Y);
                    C[1, 0] += (-points[i].Z * (startPoint.Y - endPoint.Y) / (startPoint.Z - endPoint.Z) + points[i].Y);
                    C[1, 1] += 1;
                    d[0] += (points[i].X - points[i].Z * (startPoint.X - endPoint.X) / (startPoint.Z - endPoint.Z)) * (points[i].Y - points[i].Z * (startPoint.Y - endPoint.Y) / (startPoint.Z - endPoint.Z));
                    d[1] += points[i].X - points[i].Z * (startPoint.X - endPoint.X) / (startPoint.Z - endPoint.Z);
                }
                if (A.Rank() < 2)
                    Solution = A.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(b);
                else
                    Solution = (A.Transpose() * A).Inverse() * A.Transpose() * b;
                c1 = Solution[0];
                c2 = Solution[1];
                Double A_1 = -(Math.Pow(startPoint.X, 2) + Math.Pow(startPoint.Y, 2) + Math.Pow(startPoint.Z, 2)) + 2 * startPoint.Y * c1 + 2 * startPoint.X * c2;
                Double B_1 = -(Math.Pow(endPoint.X, 2) + Math.Pow(endPoint.Y, 2) + Math.Pow(endPoint.Z, 2)) + 2 * endPoint.Y * c1 + 2 * endPoint.X * c2;
                a1 = -(A_1 - B_1) / (2 * (startPoint.Z - endPoint.Z));
                a2 = -(A_1 * endPoint.Z - B_1 * startPoint.Z) / (startPoint.Z - endPoint.Z);
                if (A.Rank() < 2)
                    Solution = C.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(d);
                else
                    Solution = (C.Transpose() * C).Inverse() * C.Transpose() * d;
                // Normal is (−1, m, nz), with nz set so the chord lies in the plane.
                Solution = VectorBuilder.DenseOfArray(new double[] { -1f, Solution[0], (-Solution[0] * (startPoint.Y - endPoint.Y) + (startPoint.X - endPoint.X)) / (startPoint.Z - endPoint.Z) });
                Solution = Solution.Normalize(2);
            }

            // Sphere radius R = √(|c|² − k).
            a2 = Math.Sqrt(Math.Pow(c2, 2) + Math.Pow(c1, 2) + Math.Pow(a1, 2) - a2);
            XYZ c = new XYZ(c2, c1, a1);
            // Orients the normal toward the sphere centre as seen from points[0], so the
            // subtraction below moves the centre onto the plane rather than away from it.
            if ((Solution * VectorBuilder.DenseOfArray((c - points[0]).ToArray())) < 0)
                Solution *= -1;

            // dist is how far the sphere centre sits from the fitted plane through points[0].
            // Removing it gives the circle centre, and the circle radius is √(R² − dist²). For
            // example, R = 5 and dist = 3 give r = 4.
            Double dist = Math.Abs(Solution * VectorBuilder.DenseOfArray((c - points[0]).ToArray()));
            c -= dist * new XYZ(Solution);
            a2 = Math.Sqrt(Math.Pow(a2, 2) - Math.Pow(dist, 2));
            // NaN arises when dist exceeds R, or when R itself was already NaN.
            if (double.IsNaN(a2))
                return -1;
            //求起始单位向量
            Vector<double> normalVector = VectorBuilder.DenseOfArray(new double[]{ startPoint.X - c.X,
                                                                            startPoint.Y - c.Y,
                                                                            startPoint.Z - c.Z});
            //求终止单位向量
            Vector<double> normalVector1 = VectorBuilder.DenseOfArray(new double[]{ endPoint.X - c.X,
                                                                            endPoint.Y - c.Y,
                                                                            endPoint.Z - c.Z});

            // Direction from the centre to the first interior point fixes which way the arc runs.
            Vector<double> normalVector2 = VectorBuilder.DenseOfArray(new double[]{ points[1].X - c.X,
                                                                            points[1].Y - c.Y,
                                                                            points[1].Z - c.Z});
             //旋转平面的Solution是和开始圆弧一致方向的，如果相反则是不正常的
            if ((Solution * VectorCross(normalVector, normalVector2, 3)) < 0)
                Solution *= -1;
            //圆弧的单位向量
            normalVector = normalVector.Normalize(2);
            // normalVector3 below is in-plane and perpendicular to the start radius, pointing in
            // the travel direction once Solution has been oriented.
            normalVector1 = normalVector1.Normalize(2);
            //法向量与起始单位向量叉乘，求出另一个方向向量
            Vector<double> normalVector3 = VectorCross(Solution, normalVector, 3).Normalize(2);
            //螺旋角度： 向量夹角 cosθ= a * b / |a| * |b|
            double angle = Math.Acos((normalVector * normalVector1) / normalVector.Norm(2) / normalVector1.Norm(2));
            //判断是顺时针还是逆时针，如果为顺时针则 2π-θ，逆时针则角度为θ
            //逆时针：normalvector * （ normalvector x normalvector1 ） > 0
            if ((Solution * VectorCross(normalVector, normalVector1, 3)) < 0)
                angle = 2 * Math.PI - angle;
            //开始和结束是同一个点，角度为转了一圈
            if ((startPoint - endPoint).Norm(2) < 0.0001)
                angle = 2 * Math.PI;

            // Arc length over step size. A quarter turn at r = 10 with deta = 1 is 15.708 long,
            // which gives 15.
            int numOfInterpPoints = (int)Math.Floor(Math.Abs((angle * a2 / deta)));

            for (int i = 0; i <= numOfInterpPoints; i++)
            {
                // Angle swept after arc length i·deta. In the example the samples sit at 0, 0.1,
                // …, 1.5 rad.
                double t = i * deta / a2;
                // Point at angle t on the circle, measured from the start radius toward
                // normalVector3.
                Solution = a2 * Math.Cos(t) * normalVector + a2 * Math.Sin(t) * normalVector3;
                output.Add(new XYZ(Solution[0] + c.X, Solution[1] + c.Y, Solution[2] + c.Z));
                //圆弧切线
                Solution = a2 * -Math.Sin(t) * normalVector + a2 * Math.Cos(t) * normalVector3;
                // One tangent per sample. The endpoint appended below gets none.
                tangentDir.Add(new XYZ(Solution));
            }
            // The last sample lies less than one deta of arc before the end. When the arc is an
            // exact multiple of deta, that sample can coincide with endPoint.
            output.Add(endPoint);
            return 1;
        }

        //返回y轴控制值
        static XYZABC[] ConvertToXYZC(XYZ[] input, double[] ToolLengthAndStartAngle, List<XYZ> tangentDir, Axis rotateAxis)
        {
            // Each output point gets the angle C at which the dot product of the horizontal
            // tangent with (cos C, dir·sin C) keeps its starting value. Of the solutions, the one
            // nearest the previous C is taken, and the C sequence is unwrapped at the end.
            // ToolLengthAndStartAngle holds the tool length and the start angle in degrees. The
            // array has one entry per input point.
            XYZABC[] motionData = new XYZABC[input.Length];

            double dir = 1;
            double ToolLength = ToolLengthAndStartAngle[0];

            // Dir is read from the class. A clockwise setting flips the sign of the sine term in
            // every angle equation below.
            if (Dir == RotationDirection.Clockwise)
                dir = -1;
            // No tool offset is applied for a Y rotary. Instead, X and Y are replaced by the
            // rotated input in the final loop.
            if (rotateAxis == Axis.Y)
                ToolLength = 0;

            XYZ temp_normal;
            // K, the dot product that every later point must reproduce.
            double temp_normal_cosC_StartAngle = 0;

            double StartAngle = ToolLengthAndStartAngle[1] / 180.0 * Math.PI;
            // Each branch increments count exactly once per point, so count always equals i.
            int count = 0;

            // These keep their values from earlier points when no alternatives are computed;
            // keepDirectSolution guards against that.
            double temp_C1 = 0, temp_C2 = 0;

            double k_cc = 0;
            double k_cn = 0;
            double k_cn1 = 0;

            bool keepDirectSolution = true;

            for (int i = 0; i < input.Length; i++)
            {
                // First point: C is the start angle. The position is pulled back by the tool
                // length along (cos S, sin S).
                if (i == 0)//y轴坐标固定0°，
                {
                    //每一个y轴坐标点对应的x，y，z坐标为：（点坐标x+刀轴向量第一个分量*刀的长度，点坐标y+刀轴向量第二个分量*刀的长度）
                    temp_normal = tangentDir[i];
                    // Only the horizontal direction matters, so the vertical component is dropped
                    // before normalising.
                    temp_normal.Z = 0;
                    temp_normal = temp_normal.Normalize(2);
                    motionData[count] = new XYZABC(input[i].X - ToolLength * Math.Cos(StartAngle), input[i].Y - ToolLength * Math.Sin(StartAngle), input[i].Z, 0, 0, ToolLengthAndStartAngle[1], 0);
                    if (rotateAxis == Axis.Z)
                        temp_normal_cosC_StartAngle = temp_normal.X * Math.Cos(StartAngle) + temp_normal.Y * Math.Sin(StartAngle) * dir;
                    else
                        temp_normal_cosC_StartAngle = temp_normal.X * Math.Cos(StartAngle) - temp_normal.Y * Math.Sin(StartAngle) * dir;
                    count++;
                    continue;
                }

                // The fitter supplies no tangent for the last point, so the final chord stands in
                // for it.
                if (i == (input.Length - 1))
                {
                    temp_normal = input[i] - input[i - 1];
                    temp_normal.Z = 0;
                }
                else
                {
                    temp_normal = tangentDir[i];
                    temp_normal.Z = 0;
                }
                temp_normal = temp_normal.Normalize(2);

                if (rotateAxis == Axis.Y)
                {
                    //每次对于上一次的位置进行一个旋转
                    double temp_cosC = temp_normal.X;
                    double temp_sinC = -temp_normal.Y * dir;
                    double temp_objectY = temp_normal_cosC_StartAngle;
                    double lastPointCAngle = motionData[count - 1].C / 180.0 * Math.PI;
                    // Solves a·cosθ + b·sinθ = K. Writing the left side as ρ·sin(θ + φ) with φ =
                    // atan2(a, b) gives θ = asin(K/ρ) − φ. Since the tangent is a unit vector, ρ
                    // is 1. For K = 0 and a tangent along +x, this yields θ = −π/2, wrapped to
                    // 3π/2.
                    double angle = Math.Asin(temp_objectY / Math.Sqrt(Math.Pow(temp_cosC, 2) + Math.Pow(temp_sinC, 2))) - Math.Atan2(temp_cosC, temp_sinC);
                    // Wraps one turn into [0, 2π].
                    if (angle < 0)
                        angle += Math.PI * 2;
                    else if (angle > (2 * Math.PI))
                        angle -= Math.PI * 2;

                    XYZABC TempXYZC0 = new XYZABC(input[i].X - ToolLength * Math.Cos(angle), input[i].Y - ToolLength * Math.Sin(angle), input[i].Z, 0, 0, angle / Math.PI * 180, 0);

                    // keepDirectSolution true means the direct solution is kept. Only the branch
                    // below can offer the two mirrored alternatives.
                    keepDirectSolution = true;
                    //temp_normal 该点的刀轴方向 lastPointCAngle 前面一个点的C轴坐标
                    temp_normal = new XYZ(temp_normal.X * Math.Cos(angle) - temp_normal.Y * Math.Sin(angle), temp_normal.X * Math.Sin(angle) + temp_normal.Y * Math.Cos(angle), 0);
                    //叉乘判断同号异号 判断转向
                    if ((VectorCross(motionData[count - 1].ToArrayXYZ(), temp_normal.ToArray(), 3)[2] * VectorCross(TempXYZC0.ToArrayXYZ(), temp_normal.ToArray(), 3)[2]) > 0 || Math.Abs(lastPointCAngle - angle) > Math.Acos(temp_objectY))
                    {
                        keepDirectSolution = false;
                        // The equation's second root is π − asin(K) − φ, which equals angle +
                        // 2·acos(K). temp_C2 takes the offset in the other direction. Both are
                        // wrapped.
                        temp_C1 = angle + 2 * Math.Acos(temp_objectY);
                        temp_C2 = angle - 2 * Math.Acos(temp_objectY);
                        if (temp_C1 < 0)
                            temp_C1 += 2 * Math.PI;
                        else if (temp_C1 > 2 * Math.PI)
                            temp_C1 -= 2 * Math.PI;

                        if (temp_C2 < 0)
                            temp_C2 += 2 * Math.PI;
                        else if (temp_C2 > 2 * Math.PI)
                            temp_C2 -= 2 * Math.PI;
                    }

                    // Neither candidate carries a tool offset, which matches ToolLength being zero
                    // for this axis.
                    XYZABC TempXYZC = new XYZABC(input[i].X, input[i].Y, input[i].Z, 0, 0, temp_C1 / Math.PI * 180, 0);
                    XYZABC TempXYZC1 = new XYZABC(input[i].X, input[i].Y, input[i].Z, 0, 0, temp_C2 / Math.PI * 180, 0);

                    // Each score is cos(previous C − candidate), so the highest score marks the
                    // candidate closest to the previous angle around the circle. With a previous C
                    // of 10°, 350° scores cos 20° ≈ 0.94 and beats 90°, which scores cos 80° ≈
                    // 0.17. Among three numbers one is always largest, so every index gets
                    // assigned.
                    k_cc = Math.Cos(lastPointCAngle) * Math.Cos(angle) + Math.Sin(lastPointCAngle) * Math.Sin(angle);
                    k_cn = Math.Cos(lastPointCAngle) * Math.Cos(temp_C1) + Math.Sin(lastPointCAngle) * Math.Sin(temp_C1);
                    k_cn1 = Math.Cos(lastPointCAngle) * Math.Cos(temp_C2) + Math.Sin(lastPointCAngle) * Math.Sin(temp_C2);

                    // When no alternatives were generated, keepDirectSolution forces the direct
                    // solution even if stale temp_C1 and temp_C2 values from an earlier point
                    // would score higher.
                    if (((k_cc >= k_cn) && (k_cc >= k_cn1)) ||
                        keepDirectSolution == true)//与上一次欧拉角相比点积之和最大选择该方案
                    {
                        motionData[count] = TempXYZC0;
                    }
                    else if ((k_cn >= k_cc) && (k_cn >= k_cn1))
                    {
                        motionData[count] = TempXYZC;
                    }
                    else if ((k_cn1 >= k_cn) && (k_cn1 >= k_cc))
                    {
                        motionData[count] = TempXYZC1;
                    }
                    count++;
                }
                else
                {
                    keepDirectSolution = true;

                    // Z rotary: the sine term keeps its sign, and the start equation used a plus.
                    double temp_cosC = temp_normal.X;
                    double temp_sinC = temp_normal.Y * dir;
                    double temp_objectY = temp_normal_cosC_StartAngle;
                    double lastPointCAngle = motionData[count - 1].C / 180.0 * Math.PI;
                    double angle = Math.Asin(temp_objectY / Math.Sqrt(Math.Pow(temp_cosC, 2) + Math.Pow(temp_sinC, 2))) - Math.Atan2(temp_cosC, temp_sinC);

                    if (angle < 0)
                        angle += Math.PI * 2;
                    else if (angle > (2 * Math.PI))
                        angle -= Math.PI * 2;

                    XYZABC TempXYZC0 = new XYZABC(input[i].X - ToolLength * Math.Cos(angle), input[i].Y - ToolLength * Math.Sin(angle), input[i].Z, 0, 0, angle / Math.PI * 180, 0);

                    //叉乘判断同号异号 判断转向
                    if ((VectorCross(motionData[count - 1].ToArrayXYZ(), temp_normal.ToArray(), 3)[2] * VectorCross(TempXYZC0.ToArrayXYZ(), temp_normal.ToArray(), 3)[2]) < 0 || Math.Abs(lastPointCAngle - angle) > Math.Acos(temp_objectY))//异号
                    {
                        keepDirectSolution = false;
                        temp_C1 = angle + 2 * Math.Acos(temp_objectY);
                        temp_C2 = angle - 2 * Math.Acos(temp_objectY);
                        if (temp_C1 < 0)
                            temp_C1 += 2 * Math.PI;
                        else if (temp_C1 > 2 * Math.PI)
                            temp_C1 -= 2 * Math.PI;

                        if (temp_C2 < 0)
                            temp_C2 += 2 * Math.PI;
                        else if (temp_C2 > 2 * Math.PI)
                            temp_C2 -= 2 * Math.PI;
                    }

                    // Unlike the Y branch, each alternative is offset by the tool length along its
                    // own angle.
                    XYZABC TempXYZC = new XYZABC(input[i].X - ToolLength * Math.Cos(temp_C1), input[i].Y - ToolLength * Math.Sin(temp_C1), input[i].Z, 0, 0, temp_C1 / Math.PI * 180, 0);
                    XYZABC TempXYZC1 = new XYZABC(input[i].X - ToolLength * Math.Cos(temp_C2), input[i].Y - ToolLength * Math.Sin(temp_C2), input[i].Z, 0, 0, temp_C2 / Math.PI * 180, 0);

                    k_cc = Math.Cos(lastPointCAngle) * Math.Cos(angle) + Math.Sin(lastPointCAngle) * Math.Sin(angle);
                    k_cn = Math.Cos(lastPointCAngle) * Math.Cos(temp_C1) + Math.Sin(lastPointCAngle) * Math.Sin(temp_C1);
                    k_cn1 = Math.Cos(lastPointCAngle) * Math.Cos(temp_C2) + Math.Sin(lastPointCAngle) * Math.Sin(temp_C2);

                    if (((k_cc >= k_cn) && (k_cc >= k_cn1)) ||
                        keepDirectSolution == true)//与上一次欧拉角相比点积之和最大选择该方案
                    {
                        motionData[count] = TempXYZC0;
                    }
                    else if ((k_cn >= k_cc) && (k_cn >= k_cn1))
                    {
                        motionData[count] = TempXYZC;
                    }
                    else if ((k_cn1 >= k_cn) && (k_cn1 >= k_cc))
                    {
                        motionData[count] = TempXYZC1;
                    }
                    count++;
                }
            }

            // After a jump whose next step reverses it, loopState turns false and no later point
            // is unwrapped.
            bool loopState = true;
            for (int i = 0; i < motionData.Length; i++)
            {
                if (rotateAxis == Axis.Y)
                {
                    // Rotates the input X and Y by C, the angle for this point.
                    motionData[i].X = input[i].X * Math.Cos(motionData[i].C / 180.0 * Math.PI) - input[i].Y * Math.Sin(motionData[i].C / 180.0 * Math.PI);
                    motionData[i].Y = input[i].X * Math.Sin(motionData[i].C / 180.0 * Math.PI) + input[i].Y * Math.Cos(motionData[i].C / 180.0 * Math.PI);
                }

                // Compares against the already adjusted previous C. For C = 10, 350, 20, index 1
                // jumps +340, and the next step is −330, so loopState ends. Index 1 becomes −10
                // and 20 is left alone. For 10, 350, 340, both later points shift and give −10 and
                // −20.
                if ((i >= 1) && ((motionData[i].C - motionData[i - 1].C) > 300 && loopState))
                {
                    if (i < (motionData.Length - 1) && ((motionData[i + 1].C - motionData[i].C) < -300))
                        loopState = false;
                    motionData[i].C -= 360;
                }
                else if ((i >= 1) && ((motionData[i].C - motionData[i - 1].C) < -300 && loopState))
                {
                    if (i < (motionData.Length - 1) && ((motionData[i + 1].C - motionData[i].C) > 300))
                        loopState = false;
                    motionData[i].C += 360;
                }
            }
            return motionData;
        }

        /// <summary>
        /// Fills velocityOf_5Axis on the first numInterpPoints entries of motionData in place and
        /// also collects them into a new list. dvt and motionData must each hold at least that many
        /// entries.
        /// </summary>
        static List<XYZABC> FeedratePlanning4Axis(DisVelTime[] dvt, int numInterpPoints, XYZABC[] motionData, double velStart)
        {
            // Fallback interval. It starts at 0.01 and then tracks the last usable interval.
            double timeNeed = 0.01;//每一小段的加工时间
            List<XYZABC> timeFixedData = new List<XYZABC>();
            for (int i = 0; i < numInterpPoints; i++)
            {
                if (i == 0)
                {
                    motionData[i].velocityOf_5Axis = velStart;
                }
                else
                {
                    // Velocity is the LengthBetween2Points distance to the previous point divided
                    // by the time between their dvt entries.
                    Double length5Axis = LengthBetween2Points(motionData[i], motionData[i - 1],6);
                    double timeInterval = dvt[i].time - dvt[i - 1].time;
                    // A near-zero interval reuses the previous one instead of dividing by it.
                    if (timeInterval < 0.00001)
                        timeInterval = timeNeed;
                    motionData[i].velocityOf_5Axis = length5Axis / timeInterval;
                    timeNeed = timeInterval;
                }
                timeFixedData.Add(motionData[i]);
            }
            return timeFixedData;
        }

        /// <summary>
        /// A straight move from the first key point to the last. The XYZ position is interpolated
        /// linearly, and orientation comes from quaternion interpolation between the first and the
        /// last key point. At least two key points are required.
        /// </summary>
        static ErrorCode StraightTrajectoryOf5Axis(InputParam input, ref OutputParam output)
        {
            // Works on an array built from input.keyPoints, so only the first and last entries
            // shape the move.
            XYZABC[] keyPoints = input.keyPoints.ToArray();
            int keyPointsNum = input.keyPoints.Count();
            for (int i = 0; i < keyPointsNum; i++)
                keyPoints[i].C %= 360;
            XYZABC startPoint = keyPoints[0];
            XYZABC endPoint = keyPoints[keyPointsNum - 1];
            // With A, B and C zeroed, the rotary values stay out of dist and out of the position
            // offset added to each point below.
            startPoint.A = 0;
            startPoint.B = 0;
            startPoint.C = 0;
            endPoint.A = 0;
            endPoint.B = 0;
            endPoint.C = 0;
            double dist = (endPoint - startPoint).Norm(2);
            // For example, dist 10.3 and deta 0.5 give 20 steps. surPoint is then the 10.0 that
            // those steps cover. The 0.3 remainder becomes the final segment added after the loop.
            // A dist shorter than deta still takes one step, the start point, and no travel.
            int numOfInterpPoints = Math.Max((int)Math.Floor(dist / input.deta), 1);
            // Distance actually covered by the full deta steps, along the start-to-end direction.
            // It is zero when dist < deta, so every interpolated point keeps the start position.
            XYZABC surPoint = dist < input.deta ? new XYZABC() : numOfInterpPoints * input.deta * ((endPoint - startPoint) / dist);
            GetDVTpara TempDVT = new GetDVTpara(0, 0, 0);
            DisVelTime DVT = new DisVelTime();
            DisVelTime[] TotalDVT = new DisVelTime[1];
            List<XYZABC> tool5AxisPoint = new List<XYZABC>();
            XYZABC[] motionData;
            // Orientation comes from motionData, while the positions are rebuilt on the next line.
            PositionIntplFor5AxisWithQuaternion(keyPoints[0], keyPoints[keyPointsNum - 1], input.deta_deg, out _, out motionData, numOfInterpPoints);
            for (int i = 0; i <= (motionData.Length - 1); i++)
                tool5AxisPoint.Add(motionData[i] + startPoint + ((1 / (double)numOfInterpPoints) * i * surPoint));
            // One segment length of deta per interpolated point.
            for (int i = 0; i < motionData.Length; i++)		//修改对应区间之间的长度为 input.deta
                TempDVT.lengthBetweenPoints.Add(input.deta);
            TempDVT.Modify(motionData.Length, dist);

            // Keeps C from jumping a full turn at the end. With a last interpolated C of 355 and a
            // key C of 2, the difference is −353, so the end is appended with C = 362.
            if ((keyPoints[keyPoints.Length - 1].C - tool5AxisPoint.Last().C) > 300)
                tool5AxisPoint.Add(keyPoints[keyPoints.Length - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0));
            else if ((keyPoints[keyPoints.Length - 1].C - tool5AxisPoint.Last().C) < -300)
                tool5AxisPoint.Add(keyPoints[keyPoints.Length - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0));
            else
                tool5AxisPoint.Add(keyPoints[keyPoints.Length - 1]);

            int toolpointnumSize = tool5AxisPoint.Count;
            // The length of the final segment, measured between the appended end point and the
            // point before it.
            TempDVT.lengthBetweenPoints.Add(LengthBetween2Points(tool5AxisPoint[toolpointnumSize - 1], tool5AxisPoint[toolpointnumSize - 2],3));
            TempDVT.Modify(1, TempDVT.lengthBetweenPoints.Last());

            // Builds the distance-velocity-time profile over all segment lengths. On failure,
            // nothing has been written to output yet.
            ErrorCode errorCode = Trapezoidal(ref TotalDVT, DVT, input.velParam,
                TempDVT.lengthBetweenPoints, TempDVT.length, (TempDVT.indexOfEnd - TempDVT.indexOfStart));
            if (errorCode != ErrorCode.Success)
                return errorCode;
            // Total length and time come from the profile's last entry. CalculateControlPoints
            // below uses both.
            output.length = TotalDVT.Last().dis;
            output.time = TotalDVT.Last().time;

            //convert controlPoints' velocity to feed value
            CalculateControlPoints(ref input.controlPointsInput, TotalDVT, output.length, output.time);

            // Must run before FeedratePlanning, because it fills output.motionData, which
            // FeedratePlanning then works on.
            errorCode = ConvertToMotionData(input.stationID, tool5AxisPoint, output.motionData, input.baseValue);
            if (errorCode != ErrorCode.Success)
                return errorCode;

            FeedratePlanning(TotalDVT, output.motionData, input.velParam.startVel);

            // The control points modified in place by CalculateControlPoints become the output.
            // They are set even when the limit check below fails.
            output.controlPoints = input.controlPointsInput;

            // Any converted point outside the station's limits turns the whole move into
            // ValuesOutOfLimit, although output stays filled.
            if (!ValueLimit_check(input.stationID, output.motionData))
                return ErrorCode.ValuesOutOfLimit;
            return ErrorCode.Success;
        }
    }
}
