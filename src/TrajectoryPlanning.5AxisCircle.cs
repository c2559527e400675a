/*
 * Plans a 5-axis RTCP arc defined by the first three distinct key positions. Their circumcentre P
 * and radius r fix a local frame M, and tip positions are sampled at arc step deta between
 * consecutive key points. Orientation is interpolated by quaternion from the first to the last key
 * pose with the same sample count. All step lengths collect in one GetDVTpara block that a single
 * Trapezoidal call profiles from rest. Control points, motion data conversion, feedrate planning
 * and the limit check follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using static Garretor.Motion.TrajectoryPlannings.CoordinateTransform;

namespace Garretor.Motion.TrajectoryPlannings;

public partial class TrajectoryPlanning
{
    /// <summary>
    /// When isClose is nonzero the path ends on the first key pose instead of the last.
    /// </summary>
    private static ErrorCode CircleTrajectoryOf5AxisWithRTCP(InputParam input, ref OutputParam output, int isClose = 0)
    {
        List<DisVelTime> dvt = new();
        int numP = input.keyPoints!.Count;
        Vector<double> A1 = VectorBuilder.Dense(3), B1 = VectorBuilder.Dense(3), C1 = VectorBuilder.Dense(3);
        bool[] setDelete = new bool[numP];
        // The duplicate marks serve only to count points and to pick three distinct positions. The
        // sampling loop below still walks every key point and skips moves shorter than deta.
        int endOfUniq = FindRepeatNeighbor(input.keyPoints!.ToArray(), ref setDelete);
        if (endOfUniq <= 1) return ErrorCode.NotEnoughPoints;
        if (endOfUniq == 2) return StraightTrajectoryOf5Axis(input, ref output);
        XYZABC[] trajPoint = input.keyPoints!.ToArray();
        for (int j = 0; j < numP; j++) trajPoint[j].C %= 360;
        XYZABC A = trajPoint[0], C = trajPoint[numP - 1];
        int flag = 0;
        // flag counts the distinct positions found so far; A1, B1 and C1 receive the first three.
        for (int i = 0; i < numP; i++)
        {

            if (setDelete[i] != true && flag == 0)
            {
                A1 = VectorBuilder.DenseOfArray(new double[] { trajPoint[i].X, trajPoint[i].Y, trajPoint[i].Z });
                flag++;
            }
            else if (setDelete[i] != true && flag == 1)
            {
                B1 = VectorBuilder.DenseOfArray(new double[] { trajPoint[i].X, trajPoint[i].Y, trajPoint[i].Z });
                flag++;
            }
            else if (setDelete[i] != true && flag == 2)
            {
                C1 = VectorBuilder.DenseOfArray(new double[] { trajPoint[i].X, trajPoint[i].Y, trajPoint[i].Z });
                break;
            }
        }
        Vector<double> a = B1 - A1, b = C1 - B1;
        Vector<double> c = VectorCross(a, b, 3);
        // A zero cross product means the three points are collinear, so no circle exists.
        if (c.Norm(2) == 0) return ErrorCode.ParameterSettingsInvalid;
        Vector<double> A11 = B1 - A1, B22 = C1 - B1, C22 = C1 - A1;
        Vector<double> e3 = VectorCross(A11, B22, 3);
        if (e3.Norm(2) == 0) return StraightTrajectoryOf5Axis(input, ref output);

        Vector<double> P;
        // |a×b| equal to |a||b| means the two edges are perpendicular. The right angle then lies
        // at the shared point, and the centre is the midpoint of the opposite side. These tests
        // use exact floating equality.
        if (e3.Norm(2) == A11.Norm(2) * B22.Norm(2)) P = (A1 + C1) / 2;
        else if (VectorCross(A11, C22, 3).Norm(2) == A11.Norm(2) * C22.Norm(2)) P = (B1 + C1) / 2;
        else if (VectorCross(B22, C22, 3).Norm(2) == B22.Norm(2) * C22.Norm(2)) P = (A1 + B1) / 2;
        else
        {
            // Solves three planes for P: the circle's plane (e3·P = e3·A1) and the perpendicular
            // bisector planes of A1B1 and B1C1. In MathNet, vector * vector is the dot product.
            var C_coefficient = MatrixBuilder.DenseOfRowVectors(new[] { e3, A11, B22 });
            var constant = VectorBuilder.Dense(new[] { e3 * A1, A11 * (A1 + B1) / 2, B22 * (B1 + C1) / 2 });
            P = C_coefficient.Inverse() * constant;
        }

        double r = (A1 - P).Norm(2);
        // x points from the centre to A1 and y is the plane normal; z = y × x completes the frame.
        // M's columns map local (r cos θ, r sin θ, 0) to world space, with θ = 0 at A1.
        Vector<double> x = (A1 - P).Normalize(2);
        Vector<double> y = VectorCross(B1 - A1, C1 - A1, 3).Normalize(2);
        Vector<double> z = VectorCross(y, x, 3);
        Matrix<double> M = MatrixBuilder.DenseOfColumnVectors(new[] { x, z, y });

        endOfUniq = numP;
        XYZABC[] arrayOfTrajPoint = new XYZABC[endOfUniq];
        for (int j = 0; j < endOfUniq; j++)
        {
            int j1 = j % numP;
            arrayOfTrajPoint[j] = input.keyPoints[j1];
        }

        int[] indexOfNum = new int[endOfUniq];
        // theta is the angle from A1 at which the current segment starts; deltaTheta is the angle
        // that spans arc length deta.
        double theta = 0,
               deltaTheta = input.deta / r;
        GetDVTpara getDVTpara = new(0, 0, 0);
        DisVelTime[] disVelTimes = new DisVelTime[1];
        List<XYZABC> trajectoryPoints = new();
        Vector<double> coorInCircle = VectorBuilder.Dense(3);
        for (int i = 1; i < endOfUniq; i++)
        {
            XYZABC start = arrayOfTrajPoint[i - 1];
            XYZABC end = arrayOfTrajPoint[i];
            var lengthBetweenTwoPoint = Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2) + Math.Pow(end.Z - start.Z, 2));
            if (lengthBetweenTwoPoint < input.deta)
            {
                continue;
            }

            Vector<double> A2 = VectorBuilder.DenseOfArray(new[] { start.X - P[0], start.Y - P[1], start.Z - P[2] });
            Vector<double> B2 = VectorBuilder.DenseOfArray(new[] { end.X - P[0], end.Y - P[1], end.Z - P[2] });
            // Acos yields only 0…π. If A2 × B2 points against the plane normal c, the arc goes the
            // long way, so 90° becomes 270°.
            double angle = Math.Acos(A2 * B2 / (A2.Norm(2) * B2.Norm(2)));
            if (c * VectorCross(A2, B2, 3) < 0) angle = 2 * Math.PI - angle;//判断角度的范围0~2PI
            // Example: angle π/2, r = 20 and deta = 1 give 31.4, so 31 samples. The fraction is
            // dropped, and the next segment restarts from its exact angle via theta.
            indexOfNum[i] = (int)Math.Floor(angle * r / input.deta);
            double curveLen = angle * r;
            for (int j = 0; j < indexOfNum[i]; j++)
            {
                coorInCircle[0] = r * Math.Cos(deltaTheta * j + theta);
                coorInCircle[1] = r * Math.Sin(deltaTheta * j + theta);
                coorInCircle[2] = 0;
                trajectoryPoints.Add(new XYZABC(M * coorInCircle + P));
            }
            output.length += curveLen;

            for (int j = 0; j < indexOfNum[i]; j++) getDVTpara.lengthBetweenPoints.Add(input.deta);
            getDVTpara.Modify(indexOfNum[i], curveLen);
            indexOfNum[0] += indexOfNum[i];
            theta += angle;
        }

        // Orientation is interpolated once over the whole path with the total sample count, so
        // index i pairs with trajectoryPoints[i]; posIpl5axis must not be longer than
        // trajectoryPoints.
        var error = PositionIntplFor5AxisWithQuaternion(A, C, input.deta_deg, out var length, out var posIpl5axis, indexOfNum[0]);
        if (error != ErrorCode.Success)
            return error;
        List<XYZABC> XYZABC_trajPoint = new();
        for (int i = 0; i < posIpl5axis.Length; i++)
            XYZABC_trajPoint.Add(new XYZABC(trajectoryPoints[i].X, trajectoryPoints[i].Y, trajectoryPoints[i].Z, posIpl5axis[i].A, posIpl5axis[i].B, posIpl5axis[i].C, 0));
        if (isClose == 0) //若不是自由曲线的调用
        {
            if (C.C - XYZABC_trajPoint.Last().C > 300)
                XYZABC_trajPoint.Add(C + new XYZABC(0, 0, 0, 0, 0, -360, 0));
            else if (trajPoint[trajPoint.Length - 1].C - XYZABC_trajPoint.Last().C < -300)
                XYZABC_trajPoint.Add(C + new XYZABC(0, 0, 0, 0, 0, 360, 0));
            else XYZABC_trajPoint.Add(C);
        }
        else //若是自由曲线的调用
        {
            if (A.C - XYZABC_trajPoint.Last().C > 300)
                XYZABC_trajPoint.Add(A + new XYZABC(0, 0, 0, 0, 0, -360, 0));
            else if (A.C - XYZABC_trajPoint.Last().C < -300)
                XYZABC_trajPoint.Add(A + new XYZABC(0, 0, 0, 0, 0, 360, 0));
            else XYZABC_trajPoint.Add(A);
        }
        var endOfTrajP = XYZABC_trajPoint.Count;
        // The closing step length is the real distance from the last sample to the end pose.
        getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(XYZABC_trajPoint.Last(), XYZABC_trajPoint[endOfTrajP - 2]));
        // With indexOfStart at 0 this index reaches the entry just added, as long as the
        // orientation count equals the sample count.
        getDVTpara.Modify(1, getDVTpara.lengthBetweenPoints[endOfTrajP - getDVTpara.indexOfStart - 1]);
        var error1 = Trapezoidal(ref disVelTimes, new DisVelTime(0, 0, 0), input.velParam!, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
        if (error1 != ErrorCode.Success)
            return error1;
        output.length += getDVTpara.lengthBetweenPoints[endOfTrajP - getDVTpara.indexOfStart - 1];

        foreach (var dvt1 in disVelTimes) dvt.Add(dvt1);
        // The profile's final distance replaces the running arc-length sum.
        output.length = dvt.Last().dis;
        output.time = dvt.Last().time;

        CalculateControlPoints(ref input.controlPointsInput, dvt.ToArray(), output.length, output.time);
        output.controlPoints = input.controlPointsInput;

        error = ConvertToMotionData(input.stationID, XYZABC_trajPoint, output.motionData, input.baseValue);
        if (error != ErrorCode.Success) return error;
        FeedratePlanning(dvt.ToArray(), output.motionData, input.velParam!.startVel);
        if (!ValueLimit_check(input.stationID, output.motionData)) return ErrorCode.ValuesOutOfLimit;
        return ErrorCode.Success;
    }
}
