/*
 * Plans a 5-axis RTCP path whose tip positions come from GetCircleFittingCurve, sampled at step
 * deta through the deduplicated key positions. Orientation is quaternion-interpolated from the
 * first to the last key pose, with one sample per curve point. All steps form a single GetDVTpara
 * block that one Trapezoidal call profiles from rest. The result then passes through control point
 * calculation, motion data conversion, feedrate planning and the limit check.
 */
using System.Collections.Generic;
using System.Linq;
using static Garretor.Motion.TrajectoryPlannings.CoordinateTransform;

namespace Garretor.Motion.TrajectoryPlannings;

public partial class TrajectoryPlanning
{
    private static ErrorCode FittingCircleTrajectoryOf5AxisWithRTCP(InputParam input, ref OutputParam output)
    {
        bool[] setDelete = new bool[input.keyPoints!.Count];
        int endOfUniq = FindRepeatNeighbor(input.keyPoints!.ToArray(), ref setDelete);
        var keyPoints = new XYZABC[endOfUniq];
        int i = 0;
        for (int j = 0; j < input.keyPoints.Count; j++)
        {
            if (setDelete[j] != true)
            {
                keyPoints[i] = input.keyPoints[j];
                i++;
            }
        }
        GetDVTpara getDVTpara = new(0, 0, 0);
        DisVelTime[] disVelTimes = new DisVelTime[1];
        List<DisVelTime> dvt = new();
        List<XYZ> pointsLine = new();
        GetCircleFittingCurve(ConvertToXYZ(keyPoints), keyPoints.Length, input.deta, pointsLine, new List<XYZ>());
        // The fitted curve's last point is dropped because the final key pose is appended
        // separately below with the C wrap.
        pointsLine.RemoveAt(pointsLine.Count - 1);
        var error = PositionIntplFor5AxisWithQuaternion(keyPoints[0], keyPoints[endOfUniq - 1], input.deta_deg, out var length, out var posIpl5axis, pointsLine.Count);
        if (error != ErrorCode.Success)
            return error;
        List<XYZABC> XYZABC_trajPoint = new();
        // Each curve point is counted as a full deta step, so output.length here is the sample
        // count times deta.
        for (int j = 0; j < posIpl5axis.Length; j++)
        {
            XYZABC_trajPoint.Add(new XYZABC(pointsLine[j].X, pointsLine[j].Y, pointsLine[j].Z, posIpl5axis[j].A, posIpl5axis[j].B, posIpl5axis[j].C, 0));
            output.length += input.deta;
            getDVTpara.lengthBetweenPoints.Add(input.deta);
        }
        getDVTpara.Modify(pointsLine.Count, output.length);
        // A C jump above 300 degrees from the last sample is shifted by 360, so the final step
        // takes the short way round.
        if (keyPoints[endOfUniq - 1].C - posIpl5axis.Last().C > 300)
            XYZABC_trajPoint.Add(keyPoints[endOfUniq - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0));
        else if (keyPoints[endOfUniq - 1].C - posIpl5axis.Last().C < -300)
            XYZABC_trajPoint.Add(keyPoints[endOfUniq - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0));
        else XYZABC_trajPoint.Add(keyPoints[endOfUniq - 1]);

        var endOfTrajP = XYZABC_trajPoint.Count;
        // Only the closing step uses the real distance, from the last curve point to the end pose.
        getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(XYZABC_trajPoint.Last(), XYZABC_trajPoint[endOfTrajP - 2]));
        getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints[endOfTrajP - getDVTpara.indexOfStart - 1]);
        var error1 = Trapezoidal(ref disVelTimes, new DisVelTime(0, 0, 0), input.velParam!, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
        if (error1 != ErrorCode.Success)
            return error1;
        output.length += getDVTpara.lengthBetweenPoints[endOfTrajP - getDVTpara.indexOfStart - 1];
        foreach (var dvt1 in disVelTimes) dvt.Add(dvt1);

        // The profile's final distance and time replace the running sums.
        output.length = dvt.Last().dis;
        output.time = dvt.Last().time;

        CalculateControlPoints(ref input.controlPointsInput, dvt.ToArray(), output.length, output.time);
        output.controlPoints = input.controlPointsInput;

        error = ConvertToMotionData(input.stationID, XYZABC_trajPoint, output.motionData, input.baseValue);
        if (error != ErrorCode.Success)
            return error;
        FeedratePlanning(dvt.ToArray(), output.motionData, input.velParam!.startVel);
        if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
        return ErrorCode.Success;
    }
}
