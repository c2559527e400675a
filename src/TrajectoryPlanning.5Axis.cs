/*
 * Plans a 5-axis RTCP path through a list of key poses. Neighbouring duplicates are removed twice,
 * first on full poses and then on tip positions alone, and the count of distinct positions picks a
 * straight, circular or spline plan. In a spline plan each consecutive pair of poses becomes one
 * of two segment types. Where the tip barely moves, the segment is orientation-only and
 * interpolated by quaternion. Otherwise the tip follows a cardinal spline sampled at equal arc
 * length. Step lengths gather in GetDVTpara blocks that Trapezoidal or RtcpDVT turn into
 * distance/velocity/time samples, and the poses then go through motion data conversion, feedrate
 * planning and the limit check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Garretor.Motion.TrajectoryPlannings.CoordinateTransform;

namespace Garretor.Motion.TrajectoryPlannings;

public partial class TrajectoryPlanning
{
    /// <summary>
    /// Returns NotEnoughPoints when only one distinct tip position remains. Two or three distinct
    /// positions are handed to the straight or circle planner with the unchanged input.
    /// </summary>
    private static ErrorCode SplineTrajectoryOf5AxisWithRTCP(InputParam input, ref OutputParam output)
    {
        List<DisVelTime> dvt = new();
        // repeat counts the spline segments already built and selects the four control points of
        // the next one.
        int repeat, nump = input.keyPoints!.Count;
        bool[] setDelete = new bool[nump];
        // The returned count sizes keyPoint1, which the loop below fills with the entries left
        // unmarked in setDelete, keeping their order.
        int size1 = FindRepeatNeighbor(input.keyPoints!.ToArray(), ref setDelete);
        XYZABC[] keyPoint1 = new XYZABC[size1];
        int i = 0;
        for (int j = 0; j < nump; j++)
        {
            if (setDelete[j] != true)
            {
                keyPoint1[i] = input.keyPoints[j];
                i++;
            }
        }
        // Position-only copy, so the second pass ignores angles: two poses that differ only in
        // A/B/C both stay in keyPoint1 but merge in keyPoint.
        XYZ[] keyPoint2 = new XYZ[size1];
        for (int j = 0; j < size1; j++)
        {
            keyPoint2[j] = new XYZ(keyPoint1[j].ToArrayXYZ());
        }
        setDelete = new bool[size1];
        // keyPoint holds only distinct tip positions and serves as spline control points. The main
        // loop walks keyPoint1, so orientation-only moves are kept.
        int endThird = FindRepeatNeighbor(keyPoint2, ref setDelete);
        repeat = 0; i = 0;
        XYZABC[] keyPoint = new XYZABC[endThird];
        for (int j = 0; j < size1; j++)
        {
            if (setDelete[j] != true)
            {
                keyPoint[i] = keyPoint1[j];
                i++;
            }
        }
        if (endThird == 1) return ErrorCode.NotEnoughPoints;
        if (endThird == 2) return StraightTrajectoryOf5Axis(input, ref output);
        if (endThird == 3) return CircleTrajectoryOf5Axis(input, ref output);


        XYZABC[] trajPoint = keyPoint1.ToArray();
        // C# % keeps the sign, so C = 370 becomes 10 and C = -370 becomes -10.
        for (int j = 0; j < trajPoint.Count(); j++) trajPoint[j].C %= 360;

        // indexOfNum[k] holds the sample count of segment k, while indexOfNum[0] doubles as the
        // running total of samples already added.
        int[] indexOfNum = new int[size1];
        // flag1 records whether the last handled segment was orientation-only. It decides whether
        // a spline segment extends the pending getDVTpara block or first runs Trapezoidal on it
        // and opens a new block.
        bool flag1 = false;
        GetDVTpara getDVTpara = new(0, 0, 0);
        DisVelTime[] disVelTimes = new DisVelTime[1];
        DisVelTime Pre = new(0, 0, 0);
        List<XYZABC> trajectoryPoints = new();
        for (int k = 1; k < trajPoint.Length; k++)
        {
            XYZABC start = trajPoint[k - 1];
            XYZABC end = trajPoint[k];
            var lengthBetweenTwoPoint = Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2) + Math.Pow(end.Z - start.Z, 2));
            // A tip move shorter than one step deta is treated as a pure rotation: orientation is
            // stepped by deta_deg and every sample keeps the start position.
            if (lengthBetweenTwoPoint < input.deta)
            {
                PositionIntplFor5AxisWithQuaternion(start, end, input.deta_deg, out double length, out var posIpl5axis, 0);
                // A rotation shorter than one angular step adds no samples and leaves flag1
                // unchanged.
                if (length < input.deta_deg) continue;
                indexOfNum[k] = posIpl5axis.Length;
                // m runs over global sample indices; subtracting the running total maps it back to
                // 0…count-1 of posIpl5axis.
                for (int m = indexOfNum[0]; m <= indexOfNum[0] + indexOfNum[k] - 1; m++)
                {
                    posIpl5axis[m - indexOfNum[0]].X = start.X;
                    posIpl5axis[m - indexOfNum[0]].Y = start.Y;
                    posIpl5axis[m - indexOfNum[0]].Z = start.Z;
                    trajectoryPoints.Add(posIpl5axis[m - indexOfNum[0]]);
                }
                disVelTimes = new DisVelTime[posIpl5axis.Length];
                if (dvt.Count != 0) Pre = dvt.Last();
                // The samples are appended only when RtcpDVT returns 1.
                if (RtcpDVT(length, posIpl5axis.Length, flag1, ref getDVTpara, input.deta_deg, ref disVelTimes, Pre, input.velParam!) == 1)
                    foreach (var dvt1 in disVelTimes) dvt.Add(dvt1);
                indexOfNum[0] += indexOfNum[k];
                flag1 = true;
            }
            else
            {
                // The four rows are spline control points and the curve runs between rows 1 and 2.
                // The first segment repeats keyPoint[0] and the last repeats keyPoint[endThird -
                // 1], so the end segments have neighbours.
                double[,] xyz;
                if (repeat == 0)
                    xyz = new double[4, 3] { { keyPoint[0].X, keyPoint[0].Y, keyPoint[0].Z }, { keyPoint[0].X, keyPoint[0].Y, keyPoint[0].Z }, { keyPoint[1].X, keyPoint[1].Y, keyPoint[1].Z }, { keyPoint[2].X, keyPoint[2].Y, keyPoint[2].Z } };
                else if (repeat == endThird - 2)
                    xyz = new double[4, 3] { { keyPoint[endThird - 3].X, keyPoint[endThird - 3].Y, keyPoint[endThird - 3].Z }, { keyPoint[endThird - 2].X, keyPoint[endThird - 2].Y, keyPoint[endThird - 2].Z }, { keyPoint[endThird - 1].X, keyPoint[endThird - 1].Y, keyPoint[endThird - 1].Z }, { keyPoint[endThird - 1].X, keyPoint[endThird - 1].Y, keyPoint[endThird - 1].Z } };
                else
                    xyz = new double[4, 3] { { keyPoint[repeat - 1].X, keyPoint[repeat - 1].Y, keyPoint[repeat - 1].Z }, { keyPoint[repeat].X, keyPoint[repeat].Y, keyPoint[repeat].Z }, { keyPoint[repeat + 1].X, keyPoint[repeat + 1].Y, keyPoint[repeat + 1].Z }, { keyPoint[repeat + 2].X, keyPoint[repeat + 2].Y, keyPoint[repeat + 2].Z } };
                double alpha = 1 / 2.0, lengthBtweenStartEnd = CardinalSplineGuassLengendre(0, 1, xyz, alpha);
                // Example: a spline length of 10.3 with deta 0.5 gives 20, so 21 samples are
                // placed at arc lengths 0, 0.5, …, 10.0. The leftover 0.3 is not sampled.
                indexOfNum[k] = (int)Math.Floor(lengthBtweenStartEnd / input.deta);
                PositionIntplFor5AxisWithQuaternion(start, end, input.deta_deg, out double length, out var posIpl, indexOfNum[k] + 1);
                for (int indexOfPosIpl = 0; indexOfPosIpl <= indexOfNum[k]; indexOfPosIpl++)
                {
                    var Len = input.deta * indexOfPosIpl;
                    // Finds the spline parameter ui in [0, 1] whose arc length from 0 equals Len,
                    // to a tolerance of 0.000001.
                    var ui = DichotomySolveSpline(0, 1, Len, 0.000001, xyz, alpha);

                    // Only X/Y/Z are replaced by spline points. A/B/C stay from the quaternion
                    // interpolation, which was asked for the same sample count so that the indices
                    // pair up.
                    posIpl[indexOfPosIpl].X = CalculateAxisCoordinate(xyz[0, 0], xyz[1, 0], xyz[2, 0], xyz[3, 0], 0.5, ui);
                    posIpl[indexOfPosIpl].Y = CalculateAxisCoordinate(xyz[0, 1], xyz[1, 1], xyz[2, 1], xyz[3, 1], 0.5, ui);
                    posIpl[indexOfPosIpl].Z = CalculateAxisCoordinate(xyz[0, 2], xyz[1, 2], xyz[2, 2], xyz[3, 2], 0.5, ui);
                    trajectoryPoints.Add(posIpl[indexOfPosIpl]);
                }
                indexOfNum[k] = posIpl.Length;
                if (flag1 == false)
                {
                    // Each sample adds one deta step to the block's length list.
                    for (int j = 0; j < indexOfNum[k]; j++) getDVTpara.lengthBetweenPoints.Add(input.deta);
                    getDVTpara.Modify(indexOfNum[k], lengthBtweenStartEnd);
                }
                else
                {
                    disVelTimes = new DisVelTime[1];
                    if (dvt.Count != 0) Pre = dvt.Last();
                    var error2 = Trapezoidal(ref disVelTimes, Pre, input.angVelParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
                    if (error2 != ErrorCode.Success)
                        return error2;
                    for (int i2 = 1; i2 < getDVTpara.indexOfEnd - (getDVTpara.indexOfStart + 1); i2++) disVelTimes[i2].dis = disVelTimes[i2 - 1].dis;
                    foreach (var dvt1 in disVelTimes) dvt.Add(dvt1);
                    // The new block starts where the flushed one ended.
                    getDVTpara = new(getDVTpara.indexOfEnd, getDVTpara.indexOfEnd + 1, 0);
                    for (int j = 0; j < indexOfNum[k]; j++) getDVTpara.lengthBetweenPoints.Add(input.deta);
                    getDVTpara.Modify(indexOfNum[k], lengthBtweenStartEnd);
                }
                flag1 = false;
                indexOfNum[0] += indexOfNum[k];
                repeat++;
            }
        }
        // The final key pose is appended; if its C differs from the last sample by more than 300
        // degrees it is shifted by 360. Example: last C = -170 and target 185 gives 355 > 300, so
        // 185 - 360 = -175 is used.
        if (trajPoint[trajPoint.Length - 1].C - trajectoryPoints.Last().C > 300)
            trajectoryPoints.Add(trajPoint[trajPoint.Length - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0));
        else if (trajPoint[trajPoint.Length - 1].C - trajectoryPoints.Last().C < -300)
            trajectoryPoints.Add(trajPoint[trajPoint.Length - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0));
        else trajectoryPoints.Add(trajPoint[trajPoint.Length - 1]);

        var endOfTrajP = trajectoryPoints.Count;
        // The closing step depends on the last segment type. After a rotation it uses one angular
        // step (deta_deg converted to radians) with angVelParam; otherwise it uses the real
        // distance of the final step with velParam.
        if (flag1)
        {
            getDVTpara.lengthBetweenPoints.Add(input.deta_deg / 180 * Math.PI);
            getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints.Last());
            if (dvt.Count != 0) Pre = dvt.Last();
            var error1 = Trapezoidal(ref disVelTimes, Pre, input.angVelParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
            if (error1 != ErrorCode.Success)
                return error1;
        }
        else
        {
            getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(trajectoryPoints.Last(), trajectoryPoints[endOfTrajP - 2]));
            getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints.Last());
            if (dvt.Count != 0) Pre = disVelTimes.Last();
            var error1 = Trapezoidal(ref disVelTimes, Pre, input.velParam!, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
            if (error1 != ErrorCode.Success)
                return error1;
        }
        foreach (var dvt1 in disVelTimes) dvt.Add(dvt1);
        output.length = dvt.Last().dis;
        output.time = dvt.Last().time;
        // Control points are derived from the whole profile, whose last sample gives the total
        // length and time.
        CalculateControlPoints(ref input.controlPointsInput, dvt.ToArray(), output.length, output.time);
        var error = ConvertToMotionData(input.stationID, trajectoryPoints, output.motionData, input.baseValue);
        if (error != ErrorCode.Success) return error;
        // Feedrate is applied to motion data already built from the poses, so ConvertToMotionData
        // must run first.
        FeedratePlanning(dvt.ToArray(), output.motionData, input.velParam!.startVel);
        output.controlPoints = input.controlPointsInput;
        if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
        return ErrorCode.Success;
    }
}
