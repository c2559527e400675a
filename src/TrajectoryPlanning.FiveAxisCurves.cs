/*
 * Turns a list of five-axis key points (X, Y, Z positions plus A, B, C tool angles) into a densely
 * sampled path and a velocity profile, using one of four curves: a cardinal spline, a circular arc
 * through the first three distinct positions, a fitted circle or a helix. Each method builds
 * XYZABC samples about input.deta apart, with position from the curve and orientation from
 * quaternion interpolation, then appends the last key point. The spacings are collected in a
 * GetDVTpara and passed to Trapezoidal, whose DisVelTime profile sets output.length and
 * output.time and feeds CalculateControlPoints and FeedratePlanning. ConvertToMotionData fills
 * output.motionData, and ValueLimit_check runs last, so a fully built path can still be rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using static Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// Spline path through every key point. Neighbours that repeat in all six values are
        /// dropped first, and m counts the survivors. Among those, steps whose XYZ repeats
        /// (orientation-only moves) are flagged separately, and n counts the distinct positions.
        /// </summary>
        private static ErrorCode SplineTrajectoryOf5Axis(InputParam input, ref OutputParam output)
        {
            int NumOfPoints = input.keyPoints.Count;
            bool[] isRepeat = new bool[NumOfPoints];
            int m = FindRepeatNeighbor(input.keyPoints.ToArray(), ref isRepeat);
            XYZABC[] keyPoints = new XYZABC[m];
            int index = 0;
            for (int k = 0; k < NumOfPoints; k++)
            {
                if (!isRepeat[k])
                {
                    keyPoints[index] = input.keyPoints[k];
                    index++;
                }
            }

            XYZ[] XYZPoints = new XYZ[m];
            for (int i = 0; i < m; i++)
                XYZPoints[i] = new XYZ(keyPoints[i].ToArrayXYZ());

            isRepeat = new bool[m];
            // From here isRepeat is indexed over keyPoints (length m) and marks points whose
            // position equals the previous one. The loop below relies on that indexing.
            int n = FindRepeatNeighbor(XYZPoints, ref isRepeat);

            int num = 0;
            index = 0;
            XYZABC[] pPoints = new XYZABC[n];
            for (int k = 0; k < m; k++)
            {
                if (!isRepeat[k])
                {
                    pPoints[index] = keyPoints[k];
                    index++;
                }
            }

            // The spline needs at least four distinct positions, because each segment uses four
            // control points. Two positions become a straight move and three become an arc. Both
            // are given the raw input, not the filtered points.
            if (n == 1)
                return ErrorCode.NotEnoughPoints;
            if (n == 2)
                return StraightTrajectoryOf5Axis(input, ref output);
            if (n == 3)
                return CircleTrajectoryOf5Axis(input, ref output);

            // C is reduced modulo 360 so the wrap checks at the end compare angles in one turn.
            // With % in C#, a negative C stays negative, so -370 becomes -10.
            XYZABC[] newPoints = keyPoints.ToArray();
            for (int i = 0; i < newPoints.Count(); i++)
                newPoints[i].C %= 360.0;

            // Slot 0 accumulates the total number of samples, and slot k holds the sample count of
            // segment k.
            int[] indexOfTransitionPoint = new int[m];
            GetDVTpara getDVTpara = new GetDVTpara(0, 0, 0.0);
            DisVelTime[] dvt = new DisVelTime[1];
            DisVelTime pre = new DisVelTime(0.0, 0.0, 0.0);
            List<XYZABC> xYZABCs = new List<XYZABC>();
            // One pass per pair of consecutive key points. Orientation moves from pt_1 to pt, and
            // position follows the spline segment numbered num.
            for (int k = 1; k < newPoints.Length; k++)
            {
                XYZABC pt_1 = newPoints[k - 1];
                XYZABC pt = newPoints[k];
                double[,] Ptemp;
                // Segment num uses four control points; at the first and last segment the end
                // point is doubled so the curve still passes through pPoints[0] and pPoints[n-1].
                // A step that only turns the tool keeps its position: all four points are the same
                // and num, which counts the position segments, does not advance.
                if (isRepeat[k])
                {
                    Ptemp = new double[,] {
                        { pt.X,pt.Y,pt.Z}, { pt.X,pt.Y,pt.Z}, { pt.X,pt.Y,pt.Z}, { pt.X,pt.Y,pt.Z} };
                }
                else if (num == 0)
                {
                    Ptemp = new double[,]{
                                { pPoints[0].X,pPoints[0].Y,pPoints[0].Z},
                                { pPoints[0].X,pPoints[0].Y,pPoints[0].Z},
                                { pPoints[1].X,pPoints[1].Y,pPoints[1].Z },
                                { pPoints[2].X,pPoints[2].Y,pPoints[2].Z} };
                }
                else if (num == n - 2)
                {
                    Ptemp = new double[,]{
                    { pPoints[n-3].X,pPoints[n-3].Y,pPoints[n-3].Z},
                        { pPoints[n-2].X,pPoints[n-2].Y,pPoints[n-2].Z},
                        { pPoints[n-1].X,pPoints[n-1].Y,pPoints[n-1].Z},
                        { pPoints[n-1].X,pPoints[n-1].Y,pPoints[n-1].Z }  };
                }
                else
                {
                    Ptemp = new double[,] {
                        { pPoints[num-1].X,pPoints[num-1].Y,pPoints[num-1].Z},
                        { pPoints[num].X,pPoints[num].Y,pPoints[num].Z},
                        { pPoints[num+1].X,pPoints[num+1].Y,pPoints[num+1].Z },
                        { pPoints[num+2].X,pPoints[num+2].Y,pPoints[num+2].Z } };
                }
                // A tension of 0.5 is the Catmull-Rom case of the cardinal spline. The arc length
                // and the axis calls below take the same tension.
                double CardinalTension = 0.5;//可调相应速度参数
                // Arc length of the segment, found by Gauss-Legendre integration over the curve
                // parameter from 0 to 1. An orientation-only step has four equal control points,
                // so its length is 0.
                double length = CardinalSplineGuassLengendre(0, 1, Ptemp, CardinalTension);
                // Samples fall at whole multiples of deta, and any remainder shorter than deta
                // gets no sample. For example, length 10.25 and deta 1 give steps 10 and samples
                // at arc lengths 0 through 10. A zero-length step still yields one sample.
                int steps = (int)Math.Floor(length / input.deta);

                // Fills s with orientations between the two key points. Its X, Y, Z are
                // overwritten below, so only the angles taken from this call survive.
                PositionIntplFor5AxisWithQuaternion(pt_1, pt, input.deta_deg, out _, out XYZABC[] s, steps + 1);
                for (int j = 0; j <= steps; j++)
                {
                    double u = input.deta * j;//弧长对应的点
                    // Bisection finds the curve parameter whose arc length from 0 equals u, to
                    // within 1e-6. This spaces the samples evenly in distance rather than in
                    // parameter.
                    double u_1 = DichotomySolveSpline(0, 1, u, 1e-6, Ptemp, CardinalTension);
                    double X = CalculateAxisCoordinate(Ptemp[0, 0], Ptemp[1, 0], Ptemp[2, 0], Ptemp[3, 0], CardinalTension, u_1);
                    double Y = CalculateAxisCoordinate(Ptemp[0, 1], Ptemp[1, 1], Ptemp[2, 1], Ptemp[3, 1], CardinalTension, u_1);
                    double Z = CalculateAxisCoordinate(Ptemp[0, 2], Ptemp[1, 2], Ptemp[2, 2], Ptemp[3, 2], CardinalTension, u_1);
                    // The interpolated orientation is kept, and only the position is replaced with
                    // the spline point.
                    s[j].X = X; s[j].Y = Y; s[j].Z = Z;
                    xYZABCs.Add(s[j]);
                }
                // Each stored sample adds one deta spacing to the profile, so the spacing list
                // stays the same length as xYZABCs.
                indexOfTransitionPoint[k] = s.Length;
                for (int i = 0; i < indexOfTransitionPoint[k]; i++)
                    getDVTpara.lengthBetweenPoints.Add(input.deta);
                getDVTpara.Modify(indexOfTransitionPoint[k], length);
                indexOfTransitionPoint[0] += indexOfTransitionPoint[k];
                if (!isRepeat[k])
                    num++;
            }
            // The exact last key point closes the path. If its C differs from the last sample's C
            // by more than 300 degrees, it is shifted by a full turn. For example, last sample C 5
            // and target 350 give a stored C of -10, so the final step turns 15 degrees instead of
            // 345.
            if (newPoints[newPoints.Length - 1].C - xYZABCs.Last().C > 300) { xYZABCs.Add(newPoints[newPoints.Length - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0)); }
            else if (newPoints[newPoints.Length - 1].C - xYZABCs.Last().C < -300) { xYZABCs.Add(newPoints[newPoints.Length - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0)); }
            else
                xYZABCs.Add(newPoints[newPoints.Length - 1]);

            int length_of_xyzabcs = xYZABCs.Count;

            // The closing spacing is the real distance from the last sample to the appended point,
            // and is usually shorter than deta.
            getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(xYZABCs.Last(), xYZABCs[length_of_xyzabcs - 2], 3));
            getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints.Last());
            // Trapezoidal builds the velocity profile over the whole spacing list, starting from
            // rest (pre is all zeros). Any error code it returns is passed on before output is
            // touched.
            ErrorCode errorcode = Trapezoidal(ref dvt, pre, input.velParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);

            if (errorcode != ErrorCode.Success)
                return errorcode;
            // The profile's last entry gives the total distance and total time.
            output.length = dvt.Last().dis;
            output.time = dvt.Last().time;

            // Control points are scaled to the planned length and time before the motion data is
            // built.
            CalculateControlPoints(ref input.controlPointsInput, dvt, output.length, output.time);

            errorcode = ConvertToMotionData(input.stationID, xYZABCs, output.motionData, input.baseValue);
            if (errorcode != ErrorCode.Success) return errorcode;
            FeedratePlanning(dvt, output.motionData, input.velParam.startVel);
            output.controlPoints = input.controlPointsInput;

            if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
            return ErrorCode.Success;
        }
        /// <summary>
        /// Arc through the first three distinct positions. The remaining distinct points are placed
        /// on that circle by angle, and orientation is interpolated once from the first key point
        /// to the last.
        /// </summary>
        private static ErrorCode CircleTrajectoryOf5Axis(InputParam input, ref OutputParam output)
        {
            int numOfPoints = input.keyPoints.Count;
            Vector<double> X1 = VectorBuilder.Dense(3);
            Vector<double> X2 = VectorBuilder.Dense(3);
            Vector<double> X3 = VectorBuilder.Dense(3);
            bool[] isRepeat = new bool[numOfPoints];

            // Repeats here are whole-pose repeats, so m can count poses that differ only in angle.
            int m = FindRepeatNeighbor(input.keyPoints.ToArray(), ref isRepeat);
            if (m <= 1)
                return ErrorCode.NotEnoughPoints;

            if (m == 2)
                return StraightTrajectoryOf5Axis(input, ref output);
            // Angles are reduced modulo 360, and pk1 and pkm take the reduced first and last input
            // points, repeats included.
            XYZABC[] keyPoints = input.keyPoints.ToArray();
            for (int i = 0; i < numOfPoints; i++)
                keyPoints[i].C %= 360.0;
            XYZABC pk1 = keyPoints[0];
            XYZABC pkm = keyPoints[numOfPoints - 1];
            int index = 0;
            // Takes the first three non-repeated points as the circle's defining points. X1, X2
            // and X3 keep their zero values if fewer exist.
            for (int i = 0; i < numOfPoints; i++)
            {
                if (!isRepeat[i] && index == 0)
                {
                    X1 = VectorBuilder.DenseOfArray(new double[] { keyPoints[i].X, keyPoints[i].Y, keyPoints[i].Z });
                    index++;
                }
                else if (!isRepeat[i] && index == 1)
                {
                    X2 = VectorBuilder.DenseOfArray(new double[] { keyPoints[i].X, keyPoints[i].Y, keyPoints[i].Z });
                    index++;
                }
                else if (!isRepeat[i] && index == 2)
                {
                    X3 = VectorBuilder.DenseOfArray(new double[] { keyPoints[i].X, keyPoints[i].Y, keyPoints[i].Z });
                    break;
                }
            }
            var t = X2 - X1;
            var q = X3 - X2;
            Vector<double> X12 = VectorCross(t, q, 3);

            // A zero cross product means the three positions are collinear or coincide, so no
            // circle exists and the call fails.
            if (X12.Norm(2) == 0) 
                return ErrorCode.ParameterSettingsInvalid;

            Vector<double> vector12 = X2 - X1;
            Vector<double> vector23 = X3 - X2;
            Vector<double> vector13 = X3 - X1;
            Vector<double> normal = VectorCross(vector12, vector23, 3);
            if (normal.Norm(2) == 0) 
                return StraightTrajectoryOf5Axis(input, ref output);
            Vector<double> o;
            // Each test checks for a right angle (the cross product's norm equals the product of
            // the norms). A right-angled triangle's circumcentre is the midpoint of its
            // hypotenuse, so a right angle at X2, X1 or X3 puts the centre at the midpoint of
            // X1X3, X2X3 or X1X2 respectively.
            if (normal.Norm(2) == vector12.Norm(2) * vector23.Norm(2))
                o = (X1 + X3) / 2;
            else if (VectorCross(vector12, vector13, 3).Norm(2) == vector12.Norm(2) * vector13.Norm(2))
                o = (X2 + X3) / 2;
            else if (VectorCross(vector23, vector13, 3).Norm(2) == vector23.Norm(2) * vector13.Norm(2))
                o = (X1 + X2) / 2;
            else
            {
                // General case: the centre satisfies three linear equations. It lies in the plane
                // of the points (row normal), and on the perpendicular bisector planes of X1X2 and
                // X2X3.
                var m1 = MatrixBuilder.DenseOfRowVectors(new Vector<double>[] { normal, vector12, vector23 });
                var m2 = VectorBuilder.Dense(new double[] { normal * X1, vector12 * (X1 + X2) / 2, vector23 * (X2 + X3) / 2 });
                o = m1.Inverse() * m2;
            }
            double R = (X1 - o).Norm(2);//半径
            // Local frame with i pointing from the centre to X1, k along the plane normal and j =
            // k × i. The matrix columns map local coordinates to world coordinates.
            Vector<double> iAxis = (X1 - o).Normalize(2);
            Vector<double> kAxis = VectorCross(X2 - X1, X3 - X1, 3).Normalize(2);
            Vector<double> jAxis = VectorCross(kAxis, iAxis, 3);
            Matrix<double> XYZ_to_iajak = MatrixBuilder.DenseOfColumnVectors(new Vector<double>[] { iAxis, jAxis, kAxis });
            // p holds the non-repeated input points, with their original C, in order.
            XYZABC[] p = input.keyPoints.Where((k, i) => !isRepeat[i]).ToArray();
            int[] indexOfTransitionPoint = new int[m];
            double totalRotationAngle = 0;
            // Angular step that gives an arc length of deta on a circle of radius R. For example,
            // R 10 and deta 1 give 0.1 rad.
            double deta_newRotationAngle = input.deta / R;
            GetDVTpara getDVTpara = new GetDVTpara(0, 0, 0.0);
            DisVelTime[] dvt = new DisVelTime[1];
            List<XYZABC> xYZABCs = new List<XYZABC>();
            for (int i1 = 1; i1 < m; i1++)
            {
                XYZABC pIm1 = p[i1 - 1];
                XYZABC pI = p[i1];
                double length = Math.Sqrt(Math.Pow(pI.X - pIm1.X, 2) + Math.Pow(pI.Y - pIm1.Y, 2) + Math.Pow(pI.Z - pIm1.Z, 2));
                // Pairs closer than deta are skipped entirely. They add no samples and no angle to
                // totalRotationAngle.
                if (length < input.deta)
                    continue;

                Vector<double> a = VectorBuilder.DenseOfArray(new double[] { pIm1.X - o[0], pIm1.Y - o[1], pIm1.Z - o[2] });
                Vector<double> b = VectorBuilder.DenseOfArray(new double[] { pI.X - o[0], pI.Y - o[1], pI.Z - o[2] });
                // acos gives the unsigned angle between the two radius vectors, in the range 0 to
                // π.
                double deta = Math.Acos((a * b) / (a.Norm(2) * b.Norm(2)));

                // X12 is parallel to kAxis. If a × b points against it, the travel from a to b
                // goes the long way round, so the reflex angle is used.
                if (X12 * VectorCross(a, b, 3) < 0)
                    deta = 2 * Math.PI - deta;

                // Sample count for this arc, floored. For example, 0.5 rad at R 10 with deta 1
                // gives 5 samples, at angle offsets 0 to 0.4 rad.
                indexOfTransitionPoint[i1] = (int)Math.Floor(deta * R / input.deta);
                double l = deta * R;

                Vector<double> P_iajak = VectorBuilder.Dense(3);
                // Samples continue from the accumulated angle, so consecutive arcs join without
                // restarting at X1.
                for (int j1 = 0; j1 < indexOfTransitionPoint[i1]; j1++)
                {
                    P_iajak[0] = R * Math.Cos(deta_newRotationAngle * j1 + totalRotationAngle);
                    P_iajak[1] = R * Math.Sin(deta_newRotationAngle * j1 + totalRotationAngle);
                    P_iajak[2] = 0.0;
                    Vector<double> P_inew = XYZ_to_iajak * P_iajak + o;

                    xYZABCs.Add(new XYZABC(P_inew));//存放interpolationXYZpoints
                }
                for (int j2 = 0; j2 < indexOfTransitionPoint[i1]; j2++)
                    getDVTpara.lengthBetweenPoints.Add(input.deta);
                getDVTpara.Modify(indexOfTransitionPoint[i1], l);
                indexOfTransitionPoint[0] += indexOfTransitionPoint[i1];
                totalRotationAngle += deta;
            }
            // One orientation sweep from pk1 to pkm over the whole sample count pairs an
            // orientation with each stored position by index.
            PositionIntplFor5AxisWithQuaternion(pk1,pkm,input.deta_deg,out _ , out XYZABC[] ss,indexOfTransitionPoint[0]);
            List<XYZABC> xYZABCs1 = new List<XYZABC>();
            for (int j = 0; j < ss.Length; j++)
                xYZABCs1.Add(new XYZABC(xYZABCs[j].X, xYZABCs[j].Y, xYZABCs[j].Z, ss[j].A, ss[j].B, ss[j].C, 0));
            // Appends the last key point, shifting C by a full turn when the jump exceeds 300
            // degrees, as in the spline case.
            if (pkm.C - ss.Last().C > 300) { xYZABCs1.Add(pkm + new XYZABC(0, 0, 0, 0, 0, -360, 0)); }
            else if (keyPoints[keyPoints.Length - 1].C - ss.Last().C < -300) { xYZABCs1.Add(pkm + new XYZABC(0, 0, 0, 0, 0, 360, 0)); }
            else
                xYZABCs1.Add(pkm);

            int length_of_xyza = xYZABCs1.Count;
            // The closing spacing is the real distance to the appended point, and the entry just
            // added is read back as the length of that final step.
            getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(xYZABCs1.Last(), xYZABCs1[length_of_xyza - 2], 3));
            getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints[length_of_xyza - getDVTpara.indexOfStart - 1]);

            // Profile planned from rest over all spacings.
            ErrorCode errorcode = Trapezoidal(ref dvt, new DisVelTime(0.0, 0.0, 0.0), input.velParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);

            if (errorcode != ErrorCode.Success)
                return errorcode;

            output.length = dvt.Last().dis;
            output.time = dvt.Last().time;
            CalculateControlPoints(ref input.controlPointsInput, dvt, output.length,output.time);
            output.controlPoints = input.controlPointsInput;
            errorcode = ConvertToMotionData(input.stationID, xYZABCs1, output.motionData, input.baseValue);
            if (errorcode != ErrorCode.Success) return errorcode;
            FeedratePlanning(dvt, output.motionData, input.velParam.startVel);

            if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
            return ErrorCode.Success;
        }
        /// <summary>
        /// Path along a circle fitted through the deduplicated key points, with orientation
        /// interpolated from the first point to the last.
        /// </summary>
        private static ErrorCode FittingCircleTrajectoryOf5Axis(InputParam input, ref OutputParam output)
        {
            bool[] isRepeat = new bool[input.keyPoints.Count];
            int m = FindRepeatNeighbor(input.keyPoints.ToArray(), ref isRepeat);
            XYZABC[] keyPoints = new XYZABC[m];
            int index = 0;
            for (int k = 0; k < input.keyPoints.Count; k++)
            {
                if (!isRepeat[k])
                {
                    keyPoints[index] = input.keyPoints[k];
                    index++;
                }
            }

            GetDVTpara getDVTpara = new GetDVTpara(0, 0, 0.0);
            DisVelTime[] dvt = new DisVelTime[1];
            List<XYZ> _xyz_points = new List<XYZ>();
            // GetCircleFittingCurve fills _xyz_points with positions. The loop below gives each
            // one a spacing of deta.
            GetCircleFittingCurve(ConvertToXYZ(keyPoints), keyPoints.Length, input.deta, _xyz_points, new List<XYZ>());
            // The curve's final point is dropped so that the exact last key point, with its
            // unwrapped C, can be appended instead.
            _xyz_points.RemoveAt(_xyz_points.Count - 1);
            // Requests one orientation per remaining curve point, and the loop pairs them by
            // index.
            PositionIntplFor5AxisWithQuaternion(keyPoints[0], keyPoints[m - 1], input.deta_deg, out _, out XYZABC[] q, _xyz_points.Count);
            List<XYZABC> xYZABCs = new List<XYZABC>();
            for (int i = 0; i < q.Length; i++)
            {
                xYZABCs.Add(new XYZABC(_xyz_points[i].X, _xyz_points[i].Y, _xyz_points[i].Z, q[i].A, q[i].B, q[i].C, 0));
                // output.length is a running sum of deta here. It is later replaced by the
                // profile's total distance.
                output.length += input.deta;
                getDVTpara.lengthBetweenPoints.Add(input.deta);
            }
            getDVTpara.Modify(_xyz_points.Count, output.length);

            // Appends the last key point, shifting C by a full turn when the jump exceeds 300
            // degrees.
            if (keyPoints[m - 1].C - q.Last().C > 300) { xYZABCs.Add(keyPoints[m - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0)); }
            else if (keyPoints[m - 1].C - q.Last().C < -300) { xYZABCs.Add(keyPoints[m - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0)); }
            else
                xYZABCs.Add(keyPoints[m - 1]);

            int length_of_xyzabcs = xYZABCs.Count;
            getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(xYZABCs.Last(), xYZABCs[length_of_xyzabcs - 2], 3));
            getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints[length_of_xyzabcs - getDVTpara.indexOfStart - 1]);
            ErrorCode errorcode = Trapezoidal(ref dvt, new DisVelTime(0.0, 0.0, 0.0), input.velParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
            if (errorcode != ErrorCode.Success)
                return errorcode;

            output.length += getDVTpara.lengthBetweenPoints[length_of_xyzabcs - getDVTpara.indexOfStart - 1];
            output.length = dvt.Last().dis;
            output.time = dvt.Last().time;
            CalculateControlPoints(ref input.controlPointsInput, dvt, output.length, output.time);
            output.controlPoints = input.controlPointsInput;
            errorcode = ConvertToMotionData(input.stationID, xYZABCs, output.motionData, input.baseValue);
            if (errorcode != ErrorCode.Success) return errorcode;
            FeedratePlanning(dvt, output.motionData, input.velParam.startVel);

            if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
            return ErrorCode.Success;
        }
        /// <summary>
        /// Helix path. The first pass samples the curve with zero turns, interpolates orientation
        /// and plans a profile from rest. When numOfTurns is at least 1, a second pass adds the
        /// extra turns with fixed B and C, and plans a second profile that starts from the first
        /// one's final state.
        /// </summary>
        private static ErrorCode HelixTrajectoryOf5Axis(InputParam input, ref OutputParam output)
        {
            List<DisVelTime> disVelTimes = new List<DisVelTime>();
            XYZABC[] keyPoints = input.keyPoints.ToArray();
            int numOfPoints = input.keyPoints.Count();
            for (int i = 0; i < numOfPoints; i++)
                keyPoints[i].C %= 360.0;

            GetDVTpara getDVTpara = new GetDVTpara(0, 0, 0.0);
            DisVelTime[] dvt = new DisVelTime[1];

            List<XYZ> helix_points_interpolation1 = new List<XYZ>();
            // Turn count 0 asks GetHelixCurve for the base curve only, and its last point is
            // removed on the next line.
            GetHelixCurve(ConvertToXYZ(keyPoints), input.center.ToXYZ(), keyPoints.Count(), input.deta, helix_points_interpolation1, 0, new List<XYZ>(), input.rotationDirection, input.normal.ToArray());
            helix_points_interpolation1.RemoveAt(helix_points_interpolation1.Count - 1);
            PositionIntplFor5AxisWithQuaternion(keyPoints[0], keyPoints[numOfPoints - 1], input.deta_deg, out _, out XYZABC[] q, helix_points_interpolation1.Count());
            List<XYZABC> xYZABCs = new List<XYZABC>();
            for (int i = 0; i < q.Length; i++)
            {
                xYZABCs.Add(new XYZABC(helix_points_interpolation1[i].X, helix_points_interpolation1[i].Y, helix_points_interpolation1[i].Z, q[i].A, q[i].B, q[i].C, 0));
                getDVTpara.lengthBetweenPoints.Add(input.deta);
            }
            getDVTpara.Modify(q.Length, input.deta * q.Length);
            // Only a path without extra turns ends exactly on the last key point. Otherwise the
            // helix continues past it.
            if (input.numOfTurns <= 0)
            {
                if (keyPoints[numOfPoints - 1].C - q.Last().C > 300) { xYZABCs.Add(keyPoints[numOfPoints - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0)); }
                else if (keyPoints[keyPoints.Length - 1].C - q.Last().C < -300) { xYZABCs.Add(keyPoints[numOfPoints - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0)); }
                else
                    xYZABCs.Add(keyPoints[numOfPoints - 1]);
            }
            int length_of_xyzabcs = xYZABCs.Count;
            if (input.numOfTurns <= 0)
            {
                getDVTpara.lengthBetweenPoints.Add((xYZABCs[length_of_xyzabcs - 1] - xYZABCs[length_of_xyzabcs - 2]).Norm(2));
                getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints[length_of_xyzabcs - getDVTpara.indexOfStart - 1]);
            }

            // First profile, starting from a default DisVelTime.
            ErrorCode errorcode = Trapezoidal(ref dvt, new DisVelTime(), input.velParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
            if (errorcode != ErrorCode.Success)
                return errorcode;

            // disVelTimes gathers both profiles in order, so later steps see one continuous
            // timeline.
            foreach (var t in dvt)
            {
                disVelTimes.Add(t);
            }
            double totalLength1 = 0;

            if (input.numOfTurns >= 1)
            {
                List<XYZ> helix_points_interpolation2 = new List<XYZ>();
                // The new GetDVTpara starts at the previous end index, so the second profile's
                // indices follow the first.
                getDVTpara = new GetDVTpara(getDVTpara.indexOfEnd, getDVTpara.indexOfEnd + 1, 0.0);
                GetHelixCurve(ConvertToXYZ(keyPoints), input.center.ToXYZ(), keyPoints.Count(), input.deta, helix_points_interpolation2, input.numOfTurns, new List<XYZ>(), input.rotationDirection, input.normal.ToArray());
                // The first length_of_xyzabcs points of the second curve are skipped because
                // xYZABCs already holds that many samples, and only the further points are
                // appended.
                for (int i = length_of_xyzabcs; i < helix_points_interpolation2.Count(); i++)
                {
                    // The extra turns set A to 0 and keep B and C from the last first-pass sample.
                    xYZABCs.Add(new XYZABC(helix_points_interpolation2[i].X, helix_points_interpolation2[i].Y, helix_points_interpolation2[i].Z, 0, xYZABCs[length_of_xyzabcs - 1].B, xYZABCs[length_of_xyzabcs - 1].C, 0));
                    // Spacings here are measured distances between stored samples, not a fixed
                    // deta.
                    getDVTpara.lengthBetweenPoints.Add((xYZABCs[i] - xYZABCs[i - 1]).Norm(2));
                    totalLength1 += (xYZABCs[i] - xYZABCs[i - 1]).Norm(2);
                }
                getDVTpara.Modify(helix_points_interpolation2.Count() - 1 - length_of_xyzabcs, totalLength1);

                // The second profile starts from the last state of the first, so velocity carries
                // over instead of restarting from rest.
                errorcode = Trapezoidal(ref dvt, disVelTimes.Last(), input.velParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
                if (errorcode != ErrorCode.Success)
                    return errorcode;

                foreach (var t in dvt)
                {
                    disVelTimes.Add(t);
                }
            }

            // Total distance and time come from the end of the combined timeline.
            output.length = disVelTimes.Last().dis;
            output.time = disVelTimes.Last().time;
            CalculateControlPoints(ref input.controlPointsInput, disVelTimes.ToArray(), output.length, output.time);
            errorcode = ConvertToMotionData(input.stationID, xYZABCs, output.motionData, input.baseValue);
            if (errorcode != ErrorCode.Success) return errorcode;

            FeedratePlanning(disVelTimes.ToArray(), output.motionData, input.velParam.startVel);
            output.controlPoints = input.controlPointsInput;

            if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
            return ErrorCode.Success;
        }
    }
}
