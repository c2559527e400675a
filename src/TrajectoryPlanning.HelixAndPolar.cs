/*
 * Generates sampled points and matching tangent vectors for spiral, helix and circle trajectories,
 * and converts XYZABC point lists between Cartesian and polar form. GetHelixCurve handles two
 * kinds of input. If the start and end key points coincide, it walks a rising circle. Otherwise it
 * builds a local frame (v1 along the start radius, v2 in the direction of rotation, v3 along the
 * plane normal) and derives the Archimedes spiral parameters a (radius growth per radian) and dz
 * (rise per radian). It then samples at equal arc-length steps by inverting
 * GetLengthOfArchimedesHelix with DichotomySolveHelix. Every generator appends to caller-owned
 * output and tangentDir lists and returns 1 on success or -1 on failure. The two remaining
 * generators build three points on a circle and hand them to GetCircleCurve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Optimization.LineSearch;
using MathNet.Numerics.Optimization;
using MathNet.Numerics;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// Used by the curve generators in this class to create the dense 3-element vectors they
        /// work with.
        /// </summary>
        private static readonly VectorBuilder<double> VectorBuilder;
        /// <summary>
        /// Used to build the rotation matrix whose columns are the local frame axes.
        /// </summary>
        private static readonly MatrixBuilder<double> MatrixBuilder;

        #region private
        /// <summary>
        /// Method to generate a spiral trajectory.
        /// </summary>
        /// <param name="points">Point array</param>
        /// <param name="Center">Center of the arc</param>
        /// <param name="numOfPoints">Number of arc control points</param>
        /// <param name="delta">Step length between generated points</param>
        /// <param name="output">Output List</param>
        /// <param name="numOfTurns">Number of additional turns following the initial arc turn</param>
        /// <param name="normal">Normal of the plane containing the helix. Used only for single key point (see code for details)</param>
        /// <returns>1 if success, failure otherwise</returns>

        private static int GetHelixCurve(XYZ[] points, XYZ Center, int numOfPoints, double delta, List<XYZ> output, int numOfTurns, List<XYZ> tangentDir, RotationDirection rotationDirection = RotationDirection.Clockwise, double[] normal = null)
        {
            // The start is points[0] and the end is points[numOfPoints - 1], so numOfPoints must
            // be between 1 and points.Length.
            Vector<double> vA = VectorBuilder.DenseOfArray(points[0].ToArray());
            Vector<double> vB = VectorBuilder.DenseOfArray(points[numOfPoints - 1].ToArray());
            Vector<double> vPlaneCenter = VectorBuilder.DenseOfArray(Center.ToArray());
            // Moves the center to the start height, so the radius is measured from a center level
            // with the start point.
            vPlaneCenter[2] = vA[2];

            // Start and end coincide, so the trajectory is a closed circle (plus extra turns)
            // around the center instead of a spiral.
            if (GetDistance(vA, vB) < MathHelper.epsilon)
            {
                vPlaneCenter[2] = vA[2];
                // In this branch alpha is the circle radius, not an angle.
                double alpha = (vA - vPlaneCenter).Norm(2);

                Vector<double> vConstZ = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });
                Vector<double> vPolarAxis = (vA - vPlaneCenter).Normalize(2);
                // z × polar turns counterclockwise as seen from +Z; the clockwise case swaps the
                // operands to reverse the sense.
                Vector<double> vRadialAxis = VectorCross(vConstZ, vPolarAxis, 3).Normalize(2);

                if (rotationDirection == RotationDirection.Clockwise)
                {
                    vRadialAxis = VectorCross(vPolarAxis, vConstZ, 3).Normalize(2);
                }

                // Sample count for the closed case: arc length of the first circle and the
                // numOfTurns extra ones divided by delta, plus one for the start point. Example:
                // alpha = 10, delta = 1, no extra turn gives floor(62.83) + 1 = 63 points.
                int num = (int)Math.Floor(2 * Math.PI * (numOfTurns + 1) * alpha / delta) + 1;

                //计算每条边在z轴方向长度及速度
                double totalLength = vB[2] - vA[2];
                // Spreads the Z difference between end and start over num samples, so the last
                // sample (i = num - 1) reaches (num - 1)/num of it.
                double risePerSample = totalLength / num;

                for (int i = 0; i <= num - 1; i++)
                {
                    // Arc length divided by radius gives the angle. With delta = 1 and alpha = 10,
                    // each step adds 0.1 rad.
                    double theta = delta * i / alpha;
                    Vector<double> vPoint = alpha * Math.Cos(theta) * vPolarAxis + alpha *
                        Math.Sin(theta) * vRadialAxis + vPlaneCenter;

                    XYZ point = new XYZ(vPoint);
                    point.Z += i * risePerSample;
                    output.Add(point);

                    // Derivative of the position with respect to theta: its length equals the
                    // radius, and it has no Z component.
                    vPoint = -alpha * Math.Sin(theta) * vPolarAxis + alpha *
                        Math.Cos(theta) * vRadialAxis;
                    tangentDir.Add(new XYZ(vPoint));
                }
                return 1;
            }
            else if ((vA - vPlaneCenter).Norm(2) < MathHelper.epsilon &&
                    (vA - vB).Norm(2) < MathHelper.epsilon)
            {
                return -1;
            }
            else
            {
                #region preprocessing
                Vector<double> vPlaneNormal;
                // Falls back to +Z when no normal is given or when the array does not have exactly
                // three components.
                if (normal == null || normal.Length != 3)
                    vPlaneNormal = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });
                else
                    vPlaneNormal = VectorBuilder.DenseOfArray(normal);

                vPlaneNormal = vPlaneNormal.Normalize(2);

                // Ra is the start radius, a the radius growth per radian and dz the rise per
                // radian. Sa and Sb bound the spiral parameter, and Lb is the arc length between
                // them.
                double Ra = 0, a = 0, dz = 0, radialPerTurn = 0, risePerTurn = 0, Sa = 0, Sb = 0, Lb = 0;
                Vector<double> v1 = VectorBuilder.Dense(3), v2 = VectorBuilder.Dense(3), v3 = VectorBuilder.Dense(3);
                // If the start lies on the center, the spiral grows from radius zero, so Ra stays
                // 0.
                bool startOnCenter = (vA - vPlaneCenter).Norm(2) < MathHelper.epsilon;
                Matrix<double> mtxRotation = MatrixBuilder.Dense(3, 3);
                #endregion

                if (startOnCenter)
                {
                    Vector<double> vZeroVector = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 0 });
                    // Va2O equals vA, so Vb2O is the end point relative to the start.
                    Vector<double> Va2O = vA - vZeroVector;
                    Vector<double> Vb2O = vB - Va2O;

                    const double PI2 = Math.PI * 2;
                    // Spreads the horizontal start-to-end distance over one full turn. A
                    // horizontal offset of 6.2832 gives a = 1, so the radius reaches 2πa at theta
                    // = 2π.
                    a = Math.Sqrt((Math.Pow(Vb2O[0], 2) + Math.Pow(Vb2O[1], 2)) / Math.Pow(PI2, 2));
                    dz = Vb2O[2] / PI2;

                    // Acos yields 0..π, so the next step mirrors the angle into π..2π when the end
                    // lies at negative Y.
                    double alpha = Math.Acos(Vb2O[0] / Math.Sqrt(Math.Pow(Vb2O[0], 2) +
                        Math.Pow(Vb2O[1], 2)));
                    if (Vb2O[1] < 0)
                    {
                        alpha = PI2 - alpha;
                    }

                    // v1 points from the start toward the end's horizontal direction, so at theta
                    // = 2π the point lands at center + Vb2O.
                    v1 = VectorBuilder.DenseOfArray(new double[3] { Math.Cos(alpha), Math.Sin(alpha), 0 });
                    v2 = VectorBuilder.DenseOfArray(new double[3] { -Math.Sin(alpha), Math.Cos(alpha), 0 });
                    if (rotationDirection == RotationDirection.Clockwise)
                        v2 *= -1;
                    v3 = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });

                    radialPerTurn = a * PI2;
                    risePerTurn = dz * PI2;
                    Sa = 0;
                    Sb = PI2;
                    // With Sa = 0, Lb is the length of exactly one turn.
                    Lb = GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, PI2);
                }
                else
                {
                    Vector<double> Va2O = vA - vPlaneCenter;
                    Vector<double> Vb2O = vB - vPlaneCenter;

                    // Projects vA onto the normal line through the center. perVa is the axis point
                    // at the start's height along the normal.
                    double dot = vPlaneNormal * Va2O;
                    Vector<double> perVa = vPlaneCenter + vPlaneNormal * dot;
                    if (!Object.ReferenceEquals(perVa, vPlaneCenter))
                        vPlaneCenter = perVa;
                    // perVb is the axis point at the end's height, so Rb is measured perpendicular
                    // to the normal.
                    dot = vPlaneNormal * (vB - perVa);
                    Vector<double> perVb = vPlaneCenter + vPlaneNormal * dot;

                    Ra = (vA - perVa).Norm(2);
                    double Rb = (vB - perVb).Norm(2);

                    Va2O = vA - perVa;
                    Vb2O = vB - perVb;
                    // Unsigned angle between start and end radii, in 0..π.
                    double alpha = Math.Acos((Va2O * Vb2O) / Va2O.Norm(2) / Vb2O.Norm(2));
                    //判断正逆时针
                    if ((VectorCross(Va2O, Vb2O, 3) * vPlaneNormal) < 0 &&
                        rotationDirection == RotationDirection.CounterClockwise)
                    {
                        // When the shortest sweep runs against the requested direction, the spiral
                        // takes the long way, 2π - alpha.
                        alpha = 2 * Math.PI - alpha;
                    }
                    else if ((VectorCross(Va2O, Vb2O, 3) * vPlaneNormal) > 0 &&
                        rotationDirection == RotationDirection.Clockwise)
                    {
                        alpha = 2 * Math.PI - alpha;
                    }
                    else if (alpha < 1e-6)
                        alpha = 2 * Math.PI;

                    v3 = vPlaneNormal;
                    v1 = Va2O.Normalize(2);
                    // normal × v1 gives the counterclockwise direction around the normal; negating
                    // it for clockwise makes a growing theta turn the requested way.
                    v2 = VectorCross(v3, v1, 3).Normalize(2);
                    if (rotationDirection == RotationDirection.Clockwise)
                        v2 *= -1;

                    // The radius changes linearly with angle. For example, Ra = 10, Rb = 20 and
                    // alpha = π give a ≈ 3.18.
                    a = (Rb - Ra) / alpha;
                    //Ra和Rb相同时，极轴坐标在转换到笛卡尔坐标时，极径逼近于0。
                    //Jacobi矩阵为奇异矩阵。导致问题。
                    //会导致右端矩阵下溢，所以设置a最小值为1e-6
                    if (Math.Abs(a) < 1e-6)
                    {
                        if (a >= 0)
                            a = 1e-6;
                        else
                            a = -1e-6;
                    }

                    // Rise per radian, taken from the Z difference of the two axis points.
                    dz = (perVb[2] - perVa[2]) / alpha;

                    // Places the start where a spiral r = a·s has radius Ra. For example, Ra = 10
                    // and a = 2 give Sa = 5 and Sb = 5 + alpha.
                    Sa = Ra / a;
                    Sb = Sa + alpha;

                    radialPerTurn = a * 2 * Math.PI;
                    risePerTurn = dz * 2 * Math.PI;
                    // The length function takes a magnitude, so a shrinking spiral (negative a)
                    // still yields positive lengths.
                    if (radialPerTurn < 0)
                    {
                        radialPerTurn *= -1;
                    }

                    // Arc length of the traversed piece: the cumulative length at Sb minus the
                    // cumulative length at Sa.
                    Lb = GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, Sb) -
                      GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, Sa);
                }
                #region Generate helix curve
                // Maps local coordinates (x along the start radius, z along the normal) into world
                // directions before the center is added.
                mtxRotation = MatrixBuilder.DenseOfColumnVectors(new Vector<double>[] { v1, v2, v3 });

                // One sample per full delta of length, plus the start. For example, Lb = 10.5 and
                // delta = 1 give 11 samples.
                int num = (int)Math.Floor(Lb / delta) + 1;

                Vector<double> vConstZ = VectorBuilder.Dense(3);

                for (int i = 0; i <= num - 1; i++)
                {
                    double arcLength;
                    // Target length measured from parameter 0, hence the offset by the length
                    // already accumulated at Sa.
                    arcLength = delta * i + GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, Sa);

                    // Bisection on [Sa, Sb] with tolerance 1e-5 finds the parameter whose
                    // cumulative length equals the target. Subtracting Sa turns it into the angle
                    // swept from the start.
                    double theta = DichotomySolveHelix(Sa, Sb, arcLength,
                        1e-5, radialPerTurn, risePerTurn, GetLengthOfArchimedesHelix) - Sa;

                    vConstZ[0] = (Ra + a * theta) * Math.Cos(theta);
                    vConstZ[1] = (Ra + a * theta) * Math.Sin(theta);
                    vConstZ[2] = dz * theta;
                    // The local point is radius (Ra + aθ) at angle θ and height dzθ, rotated into
                    // the world frame and shifted by the center.
                    output.Add(new XYZ(mtxRotation * vConstZ + vPlaneCenter));

                    //r = Ra+a*θ;
                    vConstZ[0] = (Ra + a * theta) * -Math.Sin(theta) + a * Math.Cos(theta);
                    vConstZ[1] = (Ra + a * theta) * Math.Cos(theta) + a * Math.Sin(theta);
                    // Derivative of the local point with respect to θ: radial and angular terms
                    // from r = Ra + aθ, plus a constant rise.
                    vConstZ[2] = dz;
                    tangentDir.Add(new XYZ(mtxRotation * vConstZ));
                }

                // Appends the exact end point, because sampling stops at the last whole delta and
                // can fall short of vB. No tangent is added for it.
                if (numOfTurns <= 0)
                {//not need wound mutile turns, add last point to output
                    output.Add(new XYZ(vB));
                    num += 1;
                }
                else
                {//add wound mutile helix curve at the end of output
                    vConstZ = VectorBuilder.Dense(6);

                    Vector<double> vSecondAxis = VectorBuilder.Dense(6);

                    // The extra turns run at the end point's height.
                    Center.Z = vB[2];

                    Vector<double> vStartPtoC = VectorBuilder.DenseOfArray(new double[3] {
            points[0].X - Center.X,
            points[0].Y - Center.Y,
            0
            });

                    Vector<double> vBPtoC = VectorBuilder.DenseOfArray(new double[3] {
            vB[0] - vPlaneCenter[0],
            vB[1] - vPlaneCenter[1],
            0
            });

                    // The extra turns keep the horizontal distance of the end point from the
                    // center.
                    double radius2Center = vBPtoC.Norm(2);
                    vStartPtoC = vStartPtoC.Normalize(2);
                    vBPtoC = vBPtoC.Normalize(2);

                    vConstZ = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });

                    // radial × Z turns clockwise as seen from +Z. For counterclockwise, delta is
                    // negated below, which flips the sign of theta.
                    vSecondAxis = VectorCross(vBPtoC, vConstZ, 3);

                    vSecondAxis = vSecondAxis.Normalize(2);

                    // Whole delta steps in numOfTurns circles. Radius 10, one turn and delta 1
                    // give floor(62.83) = 62.
                    int numOfTurnPoints = (int)Math.Floor(2 * Math.PI * radius2Center * numOfTurns / delta);

                    // The index num - 1 is the last helix sample only if output was empty when
                    // this method was called.
                    XYZ endPoint = output[num - 1];
                    if (rotationDirection == RotationDirection.CounterClockwise)
                        delta *= -1;
                    // Runs numOfTurnPoints + 1 times, starting at theta = 0, which is the end
                    // point's horizontal direction.
                    for (int i = num; i <= num + numOfTurnPoints; i++)
                    {
                        double theta = (i - num) * delta / radius2Center;
                        vConstZ = radius2Center * Math.Cos(theta) * vBPtoC + radius2Center * Math.Sin(theta) *
                                   vSecondAxis;

                        output.Add(new XYZ(vConstZ[0] + Center.X, vConstZ[1] + Center.Y, vConstZ[2] + Center.Z));

                        vConstZ = radius2Center * -Math.Sin(theta) * vBPtoC + radius2Center * Math.Cos(theta) *
                            vSecondAxis;

                        tangentDir.Add(new XYZ(vConstZ));
                    }

                    // Replaces the first circle sample with the last helix point and appends that
                    // point once more after the turns.
                    output[num] = endPoint;
                    output.Add(output[num - 1]);//for linear correction

                    num = num + numOfTurnPoints + 1;
                }
                #endregion
                return 1;
            }
        }

        /// <summary>
        /// Stores the radius in X and the angle in degrees in C, in (-180, 180]; Z and velocity are
        /// kept and Y, A, B are zeroed. For example, (0, 5) gives X = 5 and C = 90.
        /// </summary>
        private static List<XYZABC> ConvertToPolar(List<XYZABC> input)
        {
            List<XYZABC> tmpList = new List<XYZABC>();

            foreach (var pt in input)
            {
                tmpList.Add(new XYZABC(Math.Sqrt(Math.Pow(pt.X, 2) + Math.Pow(pt.Y, 2)),
                  0, pt.Z, 0, 0, Math.Atan2(pt.Y, pt.X) * 180 / Math.PI, pt.velocityOf_5Axis));
            }

            return tmpList;
        }

        /// <summary>
        /// Inverse of ConvertToPolar: it reads the radius from X and the angle in degrees from C,
        /// ignores Y, A and B, and writes zeros for A, B and C.
        /// </summary>
        private static List<XYZABC> PolarToCart(List<XYZABC> input)
        {
            List<XYZABC> result = new List<XYZABC>();

            foreach (var item in input)
            {
                result.Add(new XYZABC(item.X * Math.Cos(item.C * Math.PI / 180),
                    item.X * Math.Sin(item.C * Math.PI / 180), item.Z, 0, 0, 0, item.velocityOf_5Axis));
            }

            return result;
        }

        //DiscardGetEvolventCurve 弃用，比较笨，实现方法应该是找到一个圆心圆，然后旋转
        private static int DiscardGetEvolventCurve(XYZ[] keyPoints, XYZ Center,
            int numOfPoints, double deta, List<XYZ> output,
            List<XYZ> tangentDir, int numOfTurns = 1,
            RotationDirection rotationDirection = RotationDirection.Clockwise, bool isClose = false)
        {
            // Builds an involute of the circle whose radius is the shorter of the two key radii,
            // optionally followed by a circle at the final radius.
            int num = 0;

            Vector<double> vA = VectorBuilder.DenseOfArray(keyPoints[0].ToArray());
            // The end is the second-to-last key point, so numOfPoints must be at least 2.
            Vector<double> vB = VectorBuilder.DenseOfArray(keyPoints[numOfPoints - 2].ToArray());
            Vector<double> vO = VectorBuilder.DenseOfArray(Center.ToArray());

            Vector<double> voa = VectorBuilder.Dense(new double[3] { vA[0] - vO[0], vA[1] - vO[1], vA[2] - vO[2] });
            Vector<double> vob = VectorBuilder.Dense(new double[3] { vB[0] - vO[0], vB[1] - vO[1], vB[2] - vO[2] });

            // The shorter radius becomes the base circle, so the involute always unwinds outward.
            if (voa.Norm(2) >= vob.Norm(2))
            {
                MathHelper.Swap(ref voa, ref vob);
            }

            Vector<double> voaxvob = VectorCross(voa, vob, 3);
            Vector<double> axis = voaxvob;

            double radius = voa.Norm(2);
            double theta = Math.Acos((voa * vob) / (voa.Norm(2) * vob.Norm(2)));
            // An involute's distance from the center is radius·sqrt(1 + t²), so this is the
            // parameter where it reaches |ob|. For example, radius 1 and |ob| = 2 give sqrt(3) ≈
            // 1.732.
            double deltaTheta = Math.Sqrt(Math.Pow(vob.Norm(2) / radius, 2) - 1);

            //控制螺线旋转方向，根据叉乘向量Z值定坐标轴正负
            if (((int)rotationDirection < 0) && (voaxvob[2] < 0))
            {
                theta = 2 * Math.PI - theta;
                axis *= -1;
            }
            else if (rotationDirection == RotationDirection.Clockwise)
            {
                if (voaxvob[2] < 0)
                    axis *= -1;
                else if (voaxvob[2] > 0)
                    theta = 2 * Math.PI - theta;
            }

            // The last parameter adds the swept angle and numOfTurns - 1 extra full turns.
            double end = deltaTheta + theta + 2 * Math.PI * (numOfTurns - 1);

            Vector<double> GXvL = VectorCross(voa, axis, 3);//渐开线法平面x轴轴向量

            Vector<double> evolvent_X_Axis = voa.Normalize(2);
            Vector<double> evolvent_Y_Axis = GXvL.Normalize(2);
            if (rotationDirection == RotationDirection.CounterClockwise)
                evolvent_Y_Axis *= -1;

            Vector<double> evolvent_Z_Axis = axis.Normalize(2);


            Matrix<double> mtxEvolventEvolvent2O = MatrixBuilder.DenseOfColumnVectors(evolvent_X_Axis
                , evolvent_Y_Axis, evolvent_Z_Axis);

            //translate max theta to length
            num = (int)Math.Floor(LengthOfEvolvent(end, radius) / deta);

            Vector<double> constThreed = VectorBuilder.Dense(3);
            // The start point is added as is, and num++ counts it among the samples.
            output.Add(new XYZ(vA[0], vA[1], vA[2]));
            num++;

            double curTheta = 0, curLength = 0;

            for (int i = 1; i <= num - 1; i++)
            {
                curLength = i * deta;

                // Bisection over [0, end] finds the involute parameter whose arc length equals
                // curLength.
                curTheta = DichotomySolveEvolvent(0, end, curLength,
                    1e-5, radius, LengthOfEvolvent);

                // Standard involute of a circle with base radius radius, in the local frame's XY
                // plane.
                constThreed[0] = radius * (Math.Cos(curTheta) + curTheta * Math.Sin(curTheta));
                constThreed[1] = radius * (Math.Sin(curTheta) - curTheta * Math.Cos(curTheta));
                constThreed[2] = 0;
                output.Add(new XYZ(mtxEvolventEvolvent2O * constThreed + vO));

                //R*Q*cos(Q);
                constThreed[0] = radius * curTheta * Math.Cos(curTheta);
                constThreed[1] = radius * curTheta * Math.Sin(curTheta);
                constThreed[2] = 0;
                tangentDir.Add(new XYZ(mtxEvolventEvolvent2O * constThreed));
            }

            int numOfCircle = 0;
            // Appends a circle at the final radius, drawn through the last involute point and two
            // points 1 and 2 rad further along.
            if (isClose)
            {
                XYZ last = output.Last<XYZ>();
                vB[0] = last.X;
                vB[1] = last.Y;
                vB[2] = last.Z;

                vob = vB - vO;

                Vector<double> viewport = VectorCross(voa, vob, 3);
                Vector<double> v = VectorCross(vob, viewport, 3);
                double alpha = vob.Norm(2);

                vob = vob.Normalize(2);
                v = v.Normalize(2);
                Vector<double> vS = alpha * Math.Cos(1) * vob + alpha * Math.Sin(1) * v;
                Vector<double> vE = alpha * Math.Cos(2) * vob + alpha * Math.Sin(2) * v;

                numOfCircle = (int)Math.Floor(2 * numOfTurns * Math.PI * alpha / deta);
                List<XYZ> circleOutput = new List<XYZ>();
                XYZ[] circleInput = new XYZ[3] {
         new XYZ(vB[0],vB[1],vB[2]),
         new XYZ(vS[0],vS[1],vS[2]),
         new XYZ(vE[0],vE[1],vE[2]),
               };
                // GetCircleCurve appends tangents straight into tangentDir; its points go to
                // circleOutput and are copied onto output after it.
                GetCircleCurve(circleInput, 3, deta, circleOutput, 1, tangentDir);
                foreach (var item in circleOutput)
                {
                    output.Add(item);
                }
            }
            return 1;
        }

        private static int DiscardGetCircleFittingCurve(XYZ[] points, int numOfPoints, double deta
      , List<XYZ> output, List<XYZ> tangentDir)
        {
            // Passed to Fitting by reference.
            double[] arg = new double[3];

            int size = points.Length;

            // One row per point, with X, Y and Z as columns.
            double[,] sampleData = new double[size, 3];

            for (int i = 0; i < size; i++)
            {
                sampleData[i, 0] = points[i].X;
                sampleData[i, 1] = points[i].Y;
                sampleData[i, 2] = points[i].Z;
            }

            Matrix<double> sampleMatrix = MatrixBuilder.DenseOfArray(sampleData);

            double[] result = Fitting(sampleMatrix, numOfPoints, ref arg);

            if (result == null)
            {
                // Returns -1 when the fit produces no result.
                return -1;
            }

            // The fit result is read as center (0-2), two in-plane axes (3-5, 6-8) and radius (9).
            Vector<double> O = VectorBuilder.DenseOfArray(new double[3] { result[0], result[1], result[2] });
            Vector<double> F = VectorBuilder.DenseOfArray(new double[3] { result[3], result[4], result[5] });
            Vector<double> G = VectorBuilder.DenseOfArray(new double[3] { result[6], result[7], result[8] });

            // Three points 120° apart on the fitted circle, which fully define it for
            // GetCircleCurve.
            Vector<double> p1 = O + F * result[9] * Math.Cos(0) + G * result[9] * Math.Sin(0);
            Vector<double> p2 = O + F * result[9] * Math.Cos(Math.PI * 2 / 3) + G * result[9] * Math.Sin(Math.PI * 2 / 3);
            Vector<double> p3 = O + F * result[9] * Math.Cos(Math.PI * 4 / 3) + G * result[9] * Math.Sin(Math.PI * 4 / 3);

            XYZ[] fitting = new XYZ[3];
            fitting[0] = new XYZ(p1[0], p1[1], p1[2]);
            fitting[1] = new XYZ(p2[0], p2[1], p2[2]);
            fitting[2] = new XYZ(p3[0], p3[1], p3[2]);
            GetCircleCurve(fitting, 3, deta, output, 1, tangentDir);
            return 1;
        }

        #endregion
    }
}
