/*
 * Turns a list of XYZABC key points into evenly spaced interpolation points and a matching
 * distance, velocity and time profile for a five-axis move. EvolventTrajectoryOf5Axis traces an
 * Archimedean helix from the start point to the end point around a center, samples it at equal arc
 * steps by solving for the angle of each step, and takes A, B and C from quaternion interpolation
 * between the first and last key points; closed curves then get an extra circle.
 * StraightTrajectoryOf5AxisWithRTCP samples the straight XYZ line at the same step and plans
 * segments shorter than one step as rotation only, with the angular velocity parameters. Both
 * methods build their point list and DisVelTime list side by side, then finish the same way:
 * length and time from the last DisVelTime, then control points, motion data, feedrate and a limit
 * check, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// Returns the first failing code from Trapezoidal or ConvertToMotionData, ValuesOutOfLimit
        /// when ValueLimit_check fails, and Success otherwise. The helix is r = rStart + rGrowth·φ,
        /// z = zGrowth·φ in a local frame whose columns are coordX, coordY and coordN, with φ
        /// measured from the start point.
        /// </summary>
        private static ErrorCode EvolventTrajectoryOf5Axis(InputParam input, ref OutputParam output)
        {
            List<DisVelTime> disVelTimeList = new();
            var keyPoints = input.keyPoints.ToArray();
            // Only the first and last key points shape the evolvent; points between them only have
            // their C wrapped. The C# remainder keeps the sign, so 370 becomes 10 and −370 becomes
            // −10.
            var n = input.keyPoints.Count();

            // 確保終點不超過範圍
            for (var i = 0; i < n; i++)
                keyPoints[i].C %= 360;

            // Positions use XYZ only; orientation is added at the end from quaternion
            // interpolation.
            var positionStart = VectorBuilder.DenseOfArray(keyPoints[0].ToArrayXYZ());
            var positionEnd = VectorBuilder.DenseOfArray(keyPoints[n - 1].ToArrayXYZ());
            var center = VectorBuilder.Dense(input.center.ToArrayXYZ());

            // The helix axis defaults to +Z; a nonzero input.normal replaces it as given, without
            // being normalized here.
            var normal = VectorBuilder.DenseOfArray(new double[] { 0, 0, 1 });
            if (input.normal != XYZ.Zero)
                normal = VectorBuilder.DenseOfArray(input.normal.ToArray()); // 法向量，表示繞轉軸垂直方向

            // rGrowth and zGrowth are radius and height gained per radian of sweep. thetaStart and
            // thetaEnd bound the sweep on the spiral's own angle scale, where angle 0 means radius
            // 0.
            double rStart = 0, radialPerTurn = 0, zGrowth = 0, rGrowth = 0, risePerTurn = 0, thetaStart = 0, thetaEnd = 0, theta = 0;
            var coordX = VectorBuilder.Dense(3);
            var coordY = VectorBuilder.Dense(3);
            var coordN = VectorBuilder.Dense(3);


            #region 用來判斷是不是轉塊螺線

            bool startOnCenter = false;
            // The start counts as lying on the center only when X, Y and Z each differ by at most
            // MathHelper.epsilon.
            if (Math.Abs(positionStart[0] - center[0]) <= MathHelper.epsilon &&
                 Math.Abs(positionStart[1] - center[1]) <= MathHelper.epsilon &&
                  Math.Abs(positionStart[2] - center[2]) <= MathHelper.epsilon)
                startOnCenter = true;

            #endregion

            double spiralLength = 0;
            var transform_matrix = MatrixBuilder.Dense(3, 3); //3d

            // Start on the center: the spiral grows from radius 0 out to the end point, so rStart
            // and thetaStart stay 0.
            if (startOnCenter)
            {
                #region 3軸轉塊螺線
                // With a zero offset, arch_start is the start itself and arch_end is the end
                // measured from the start, which here is the center.
                var offset_center = VectorBuilder.DenseOfArray(new double[] { 0, 0, 0 });
                var arch_start = positionStart - offset_center;
                var arch_end = positionEnd - arch_start;

                // For example, numOfTurns 1 gives θ = 4π.
                theta = (input.numOfTurns + 1) * 2 * Math.PI; //start angle = 0, end angle = 多轉一圈

                // Example: an end offset of (10, 0, 5) with θ = 4π ≈ 12.566 gives rGrowth ≈ 0.796
                // and zGrowth ≈ 0.398. At φ = 4π the radius is 10 and the angle is a whole number
                // of turns, so the point lies along coordX, toward the end, at height 5.
                rGrowth = Math.Sqrt((Math.Pow(arch_end[0], 2) + Math.Pow(arch_end[1], 2)) / Math.Pow(theta, 2));
                zGrowth = arch_end[2] / theta;
                // Acos only returns 0..π, so a negative Y mirrors the angle to 2π − angle,
                // covering the full circle. The local X axis then points toward the end, and the
                // local Y axis makes a clockwise frame, as in the branch below.
                var sita2 = Math.Acos(arch_end[0] / Math.Sqrt(Math.Pow(arch_end[0], 2) + Math.Pow(arch_end[1], 2)));
                if (arch_end[1] < 0) { sita2 = 2 * Math.PI - Math.Acos(arch_end[0] / Math.Sqrt(Math.Pow(arch_end[0], 2) + Math.Pow(arch_end[1], 2))); }
                coordX = VectorBuilder.DenseOfArray(new double[] { Math.Cos(sita2), Math.Sin(sita2), 0 });
                coordY = VectorBuilder.DenseOfArray(new double[] { Math.Sin(sita2), -Math.Cos(sita2), 0 });
                coordN = VectorBuilder.DenseOfArray(new double[] { 0, 0, 1 });

                // radialPerTurn and risePerTurn are the radius and height gained per full turn, the
                // form that GetLengthOfArchimedesHelix takes.
                radialPerTurn = Math.Abs(rGrowth) * 2 * Math.PI;
                risePerTurn = zGrowth * 2 * Math.PI;
                thetaStart = 0;
                thetaEnd = theta;
                spiralLength = GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, theta);
                #endregion
            }
            else
            {
                #region 3軸一般圓弧

                // Start off the center: the spiral begins at radius rStart and its angle range is
                // shifted to match.
                var arch_start = positionStart - center;
                var arch_end = positionEnd - center;

                // normal * arch_start is a dot product: the start's height along the axis. Moving
                // the center by that much puts it in the start's plane; for center (0,0,0), normal
                // (0,0,1) and start (10,0,5), center2 is (0,0,5).
                var arch_dot_direction = normal * arch_start;

                var center2 = center + normal * arch_dot_direction; //move offset

                if (center2 != center)
                    center = center2;


                // positionE2 is the end point's foot on the axis, so positionEnd − positionE2 is
                // the end's radial offset and positionE2 − center2 its rise along the axis.
                arch_dot_direction = normal * (positionEnd - center2);
                var positionE2 = center + normal * arch_dot_direction; //move offset

                rStart = (positionStart - center2).Norm(2);
                var rEnd2 = (positionEnd - positionE2).Norm(2);
                arch_start = positionStart - center2;
                arch_end = positionEnd - positionE2;

                double sita = 0;

                // Acos gives the unsigned angle 0..π between the two radial directions. The sign
                // of their cross product along the normal shows which way start turns to end; when
                // that disagrees with rotationDirection, 2π − sita is used. Example: start on +X,
                // end on +Y, normal +Z: CounterClockwise keeps π/2, Clockwise gives 3π/2. If the
                // cross product is exactly 0, neither branch applies. Full turns from numOfTurns
                // are then added.
                sita = Math.Acos((arch_start * arch_end) / arch_start.Norm(2) / arch_end.Norm(2));

                //鉛直面取出
                if ((VectorCross(arch_start, arch_end, 3) * normal) > 0 && input.rotationDirection == RotationDirection.Clockwise)
                    sita = 2 * Math.PI - sita;
                else if ((VectorCross(arch_start, arch_end, 3) * normal) < 0 && input.rotationDirection == RotationDirection.CounterClockwise)
                    sita = 2 * Math.PI - sita;

                //多轉問題實作
                sita = sita + (input.numOfTurns * 2) * Math.PI;


                // coordX points at the start, so φ = 0 maps onto the start point. Negating N×X
                // makes increasing φ turn clockwise about the normal until the shared flip below.
                coordN = normal;
                coordX = arch_start.Normalize(2); //單位化
                coordY = VectorCross(coordN, coordX, 3); //視為絕對座標，計算垂直旋轉面的軸
                coordY *= -1;


                // Example: rStart 10, rEnd2 20, sita π gives rGrowth ≈ 3.183, thetaStart = π and
                // thetaEnd = 2π. zGrowth uses only the Z difference between positionE2 and
                // center2.
                rGrowth = (rEnd2 - rStart) / sita;
                zGrowth = (positionE2[2] - center2[2]) / sita;
                // thetaStart is the angle at which the plain spiral r = rGrowth·θ reaches rStart,
                // so lengths measured from the spiral's origin can be subtracted.
                thetaStart = rStart / rGrowth;
                thetaEnd = thetaStart + sita;

                radialPerTurn = rGrowth * 2 * Math.PI;
                risePerTurn = zGrowth * 2 * Math.PI;

                if (radialPerTurn < 0)
                    radialPerTurn *= -1;

                // Both lengths are measured from the spiral's origin; their difference is the arc
                // length of the swept part only.
                spiralLength = GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, thetaEnd) - GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, thetaStart);

                #endregion
            }


            //判斷螺線繞轉完成 方向是否相反，相反軸向換向
            if (input.rotationDirection == RotationDirection.CounterClockwise)
                coordY *= -1;

            // A local point (x, y, z) maps to x·coordX + y·coordY + z·coordN; adding center then
            // gives world coordinates.
            transform_matrix = MatrixBuilder.DenseOfColumnVectors(coordX, coordY, coordN);


            //計算出yp點
            var calcu_point_num = (int)Math.Floor(spiralLength / input.deta); //密合行程/每輪訊號的週期
            // calcu_point_num is the count of whole deta steps that fit in spiralLength, e.g.
            // 100.7 / 0.5 gives 201; the leftover 0.2 becomes a final segment for open curves.
            // real_span keeps the swept angle of the last sample so that leftover can be measured.
            var real_span = 0.0;

            // lengthOfComponent gathers the segment lengths that Trapezoidal plans over;
            // keyPointsOfComponent gathers the XYZ samples.
            GetDVTpara lengthOfComponent = new(0, 0, 0);
            DisVelTime[] disVelTimesOfComponent = new DisVelTime[1];
            List<XYZABC> keyPointsOfComponent = new();

            XYZABC[] pointsOfComponent = new XYZABC[calcu_point_num];
            var pointOfComponent = VectorBuilder.Dense(3);
            var translatePointOfComponent = VectorBuilder.Dense(3);


            double sweptAngle;

            #region 計算位移量

            for (var i = 0; i < calcu_point_num; i++)
            {
                // The target length is measured from the spiral's origin, so the start's own
                // length L(thetaStart) is added to the i·deta travelled along the sweep.
                var arc_length2 = input.deta * i + GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, thetaStart);

                // DichotomySolveHelix gets the bracket thetaStart..thetaEnd, the target length, a
                // tolerance of 0.00001 and the length function; subtracting thetaStart makes
                // sweptAngle 0 at the start point.
                sweptAngle = DichotomySolveHelix(thetaStart, thetaEnd, arc_length2, 0.00001,
                                                radialPerTurn, risePerTurn, GetLengthOfArchimedesHelix) - thetaStart;

                // For i = 0, sweptAngle is 0 and the local point is (rStart, 0, 0), which maps to
                // rStart·coordX = start − center, so the first sample is the start point.
                pointOfComponent[0] = (rStart + rGrowth * sweptAngle) * Math.Cos(sweptAngle);
                pointOfComponent[1] = (rStart + rGrowth * sweptAngle) * Math.Sin(sweptAngle);
                pointOfComponent[2] = zGrowth * sweptAngle;

                translatePointOfComponent = transform_matrix * pointOfComponent;
                keyPointsOfComponent.Add(new XYZABC(translatePointOfComponent + center));
                real_span = sweptAngle;
            }

            // Every sample is one deta apart along the arc; Modify is then given the count and the
            // full spiral length.
            for (var i = 0; i < calcu_point_num; i++)
                lengthOfComponent.lengthBetweenPoints.Add(input.deta);
            lengthOfComponent.Modify(calcu_point_num, spiralLength);

            #endregion


            // 取得 A B C的移動量
            PositionIntplFor5AxisWithQuaternion(keyPoints[0], keyPoints[n - 1], input.deta_deg, out var _,
                                                out var pointsOfABC, calcu_point_num);
            // Each merged point takes XYZ from the helix sample with the same index and A, B, C
            // from the orientation sample with that index; the seventh field is set to 0.
            List<XYZABC> keyPoints_new_out = new();
            for (var i = 0; i < pointsOfABC.Length; i++)
                keyPoints_new_out.Add(new XYZABC(keyPointsOfComponent[i].X,
                                                  keyPointsOfComponent[i].Y,
                                                  keyPointsOfComponent[i].Z,
                                                  pointsOfABC[i].A,
                                                  pointsOfABC[i].B,
                                                  pointsOfABC[i].C,
                                                  0));

            #region C去繞兩圈

            // Open curves end on the last key point. If its C differs from the last sample by more
            // than 300 degrees, 360 is subtracted or added so the last step turns the short way;
            // e.g. last C 10 and end C 350 gives an appended C of −10. Both else branches belong
            // to the inner if, so closed curves append nothing here.
            if (input.curveType != PathIntplCurveType.Evolvent_Close)
                if (((keyPoints[n - 1].C) - (keyPoints_new_out.Last().C)) > 300)
                    keyPoints_new_out.Add(keyPoints[n - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0));

                else if (((keyPoints[n - 1].C) - (keyPoints_new_out.Last().C)) < -300)
                    keyPoints_new_out.Add(keyPoints[n - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0));
                else
                    keyPoints_new_out.Add(keyPoints[n - 1]);

            #endregion


            #region 速度規劃

            var positionCount = keyPoints_new_out.Count();

            if (input.curveType != PathIntplCurveType.Evolvent_Close)
            {
                // The closing segment is spiralLength minus the arc from thetaStart to the last
                // sample, 0.2 in the 100.7 / 0.5 example; Modify is then told of one more segment.
                lengthOfComponent.lengthBetweenPoints.Add(spiralLength - (GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, real_span + thetaStart) - GetLengthOfArchimedesHelix(radialPerTurn, risePerTurn, thetaStart)));
                lengthOfComponent.Modify(1, lengthOfComponent.lengthBetweenPoints[positionCount - lengthOfComponent.indexOfStart - 1]);
            }

            //速度規劃，yp的速度
            var status = Trapezoidal(ref disVelTimesOfComponent, default(DisVelTime), 
                                                    input.velParam,
                                                    lengthOfComponent.lengthBetweenPoints, 
                                                    lengthOfComponent.length,
                                                    lengthOfComponent.indexOfEnd - lengthOfComponent.indexOfStart);

            // A planning failure returns before any output field is set.
            if (status != ErrorCode.Success)
                return status;

            // The spiral's profile starts the running list; the closing circle continues from its
            // last entry.
            foreach (var vel in disVelTimesOfComponent)
                disVelTimeList.Add(vel);

            #endregion


            #region 迴轉旋轉

            // Closed evolvent: after the spiral, one circle at the end radius is run around the
            // center at the end's height, with its own velocity profile.
            if (input.curveType == PathIntplCurveType.Evolvent_Close)
            {
                var newPos = VectorBuilder.Dense(6);
                var positionOfOrigin = VectorBuilder.Dense(6);
                // offset_point1 is the circle's center: center X and Y at the end's Z. Its A, B, C
                // slots take the last spiral point's values, so the circle starts from that
                // orientation.
                var offset_point1 = new double[6]
                                    {
                                            input.center.X,
                                            input.center.Y, 
                                            positionEnd[2],
                                            0, 0, 0
                                    }; //offset

                var offset_positionStart = VectorBuilder.DenseOfArray(new double[6]{keyPoints[0].X - offset_point1[0],
                                                                                    keyPoints[0].Y - offset_point1[1],
                                                                                    0,0,0,0});
                var offset_positionEnd = VectorBuilder.DenseOfArray(new double[6] {positionEnd[0] - center[0],
                                                                                   positionEnd[1] - center[1],
                                                                                   0,0,0,0 });

                // rPositionEnd, the end's planar distance from the center, is the circle's radius;
                // both offsets then become unit directions.
                var rPositionEnd = offset_positionEnd.Norm(2);
                offset_positionStart = offset_positionStart.Normalize(2);
                offset_positionEnd = offset_positionEnd.Normalize(2);

                // A spiral grown from the center has no start direction; its frame normal is used.
                normal = startOnCenter ? coordN : VectorCross(offset_positionStart, offset_positionEnd, 6);
                normal = normal.Normalize(2);

                // positionOfOrigin is perpendicular to the end direction and the normal, so cos
                // and sin of thetaL walk the circle starting at the end direction.
                positionOfOrigin = VectorCross(offset_positionEnd, normal, 6);
                positionOfOrigin = positionOfOrigin.Normalize(2);
                offset_point1[3] = keyPoints_new_out[positionCount - 1].A;
                offset_point1[4] = keyPoints_new_out[positionCount - 1].B;
                offset_point1[5] = keyPoints_new_out[positionCount - 1].C;

                //逆向轉一圈
                spiralLength = spiralLength + System.Math.PI * 2 * rPositionEnd * (input.numOfTurns - 1);
                // Example: radius 10 and deta 0.5 give 2π·10 ≈ 62.83, so 125 steps of 0.05 rad.
                // The loop writes 126 points up to 6.25 rad, and lastKeyPoint closes the rest of
                // the turn.
                calcu_point_num = (int)Math.Floor(System.Math.PI * 2 * rPositionEnd / input.deta);

                var previousPosition = VectorBuilder.DenseOfArray(new double[] { positionEnd[0] - center[0],
                                                                                        positionEnd[1] - center[1],
                                                                                        positionEnd[2] - center[2] });

                // A new length set starts at the spiral's last end index so the circle is planned
                // on its own.
                lengthOfComponent = new(lengthOfComponent.indexOfEnd,
                                        lengthOfComponent.indexOfEnd + 1, 0);
                MathNet.Numerics.LinearAlgebra.Vector<double> positionOfFormer;
                var lastKeyPoint = keyPoints_new_out[positionCount - 1];
                // A negative step makes thetaL negative and walks the circle the other way;
                // input.deta is overwritten here.
                if (input.rotationDirection == RotationDirection.CounterClockwise)
                    input.deta *= -1;

                for (var i = positionCount; i <= positionCount + calcu_point_num; i++)
                {
                    // thetaL is arc travelled divided by radius, so the first pass lands on the
                    // end direction.
                    var thetaL = (i - positionCount) * input.deta / rPositionEnd;
                    newPos = (rPositionEnd * Math.Cos(thetaL)) * offset_positionEnd +
                             (rPositionEnd * Math.Sin(thetaL)) * positionOfOrigin;

                    keyPoints_new_out.Add(new XYZABC(newPos[0] + offset_point1[0],
                                                        newPos[1] + offset_point1[1],
                                                        newPos[2] + offset_point1[2],
                                                        newPos[3] + offset_point1[3],
                                                        newPos[4] + offset_point1[4],
                                                        newPos[5] + offset_point1[5], 0));

                    // newPos is already measured from the circle's center.
                    positionOfFormer = VectorBuilder.DenseOfArray(new double[]{ newPos[0],
                                                                                newPos[1],
                                                                                newPos[2]});
                    // Each length is the angle between successive radial vectors times the radius,
                    // i.e. the arc between them; the first compares against the end's offset from
                    // the center.
                    lengthOfComponent.lengthBetweenPoints.Add((Math.Acos(previousPosition * positionOfFormer /
                        previousPosition.Norm(2) / positionOfFormer.Norm(2))) * rPositionEnd);
                    previousPosition = positionOfFormer;
                }
                // lastKeyPoint is the final spiral sample, so the circle returns to where it
                // began.
                keyPoints_new_out.Add(lastKeyPoint); //將最後一個keypoint放回去
                // Modify is told of calcu_point_num + 1 segments totalling one full circumference.
                lengthOfComponent.Modify(calcu_point_num + 1, 2 * Math.PI * rPositionEnd);

                positionCount += calcu_point_num + 1;

                // Starting from the spiral's last DisVelTime carries distance, speed and time on
                // across the join.
                status = Trapezoidal(ref disVelTimesOfComponent, disVelTimeList.Last(), input.velParam,
                            lengthOfComponent.lengthBetweenPoints,
                            lengthOfComponent.length,
                            lengthOfComponent.indexOfEnd - lengthOfComponent.indexOfStart);
                if (status != ErrorCode.Success)
                    return status;

                foreach (var item in disVelTimesOfComponent)
                    disVelTimeList.Add(item);
            }
            #endregion


            // Total length and time are those of the last profile entry.
            output.length = disVelTimeList.Last().dis;
            output.time = disVelTimeList.Last().time;


            // Control points come first, then the points are converted for input.stationID with
            // input.baseValue; a conversion failure returns before feedrate planning.
            CalculateControlPoints(ref input.controlPointsInput, disVelTimeList.ToArray(), output.length, output.time);

            var status2 = ConvertToMotionData(input.stationID, keyPoints_new_out, output.motionData, input.baseValue);
            if (status2 != ErrorCode.Success)
                return status2;

            // Feedrate is laid onto the motion data from the whole profile, starting at
            // velParam.startVel.
            FeedratePlanning(disVelTimeList.ToArray(), output.motionData, input.velParam.startVel);

            output.controlPoints = input.controlPointsInput;

            #region 檢查是否超限
            // The limit check runs last; on failure ValuesOutOfLimit is returned though the output
            // fields are already filled.
            var ck = ValueLimit_check(input.stationID, output.motionData);
            if (ck == false)
                return ErrorCode.ValuesOutOfLimit;
            else

                return ErrorCode.Success;
            #endregion
        }


        #region 5軸線性軌跡規劃
        /// <summary>
        /// 5軸軌跡RTCP直線軌跡 <para />
        /// 由於直線軌跡yp與C 同時作動，所以由最長的繞轉軸當yp的基準，其餘部分follow，故此必需拆分成兩部分求解 <para />
        /// 先總出發點到終點求其總長度 再依據算出來的值，來排出插補點的座標
        /// </summary>
        private static ErrorCode StraightTrajectoryOf5AxisWithRTCP(InputParam input, ref OutputParam output)
        {
            // Points and profile entries are built segment by segment; rotation-only segments use
            // RtcpDVT and angVelParam, linear ones collect lengths for a later Trapezoidal call.
            List<DisVelTime> disVelTimeList = new();
            var keyPoints = input.keyPoints.ToArray();
            var n = input.keyPoints.Count();

            //確保終點不大於360
            for (var ii = 0; ii < n; ii++)
                keyPoints[ii].C = keyPoints[ii].C % 360;

            // startPos and endPos are used only for the line's XYZ; with A, B and C zeroed, diff
            // and its norm measure position alone.
            var startPos = keyPoints[0];
            var endPos = keyPoints[n - 1];

            startPos.A = 0;
            startPos.B = 0;
            startPos.C = 0;

            endPos.A = 0;
            endPos.B = 0;
            endPos.C = 0;

            // Example: yp_range 10.3 and deta 0.5 give numOfPoints 20 and keyPointDis2 = 10 along
            // the unit direction. With zero length, numOfPoints stays 0 and keyPointDis2 stays the
            // last key point.
            var diff = endPos - startPos;
            var yp_range = diff.Norm(2); //全段距離

            var numOfPoints = 0;
            var keyPointDis2 = input.keyPoints.Last();

            if (yp_range != 0)
            {
                numOfPoints = (int)Math.Floor(yp_range / input.deta);
                keyPointDis2 = numOfPoints * input.deta * (diff / yp_range);
            }


            // Entry i holds segment i's sample count; entry 0 accumulates the total.
            var keyPoints_subpieces_number = new int[n];
            // True when the previous segment was rotation-only, meaning its pending lengths in
            // angularDis belong to angular planning.
            var lastSegmentIsVelocityChange = false;
            GetDVTpara angularDis = new(0, 0, 0);
            DisVelTime angVel = default(DisVelTime);
            DisVelTime[] angDvt = new DisVelTime[1];

            var calcul_keyPoints = new List<XYZABC>();


            for (var i = 1; i < n; i++)
            {
                var sp = keyPoints[i - 1];
                var ep = keyPoints[i];

                // Only XYZ distance decides whether a segment is short.
                var segmentDis = Math.Sqrt(Math.Pow(ep.X - sp.X, 2) +
                                            Math.Pow(ep.Y - sp.Y, 2) +
                                             Math.Pow(ep.Z - sp.Z, 2));

                // Shorter than one step, the segment turns in place: A, B, C are interpolated with
                // count 0 and offset by sp with its orientation zeroed, keeping sp's position.
                if (segmentDis < input.deta) //小段
                {
                    //插補A B C
                    PositionIntplFor5AxisWithQuaternion(sp, ep, input.deta_deg, out var angleOfSegment, out var pt, 0);
                    // Zeroing sp's A, B, C keeps the offset from adding orientation twice.
                    sp.A = 0;
                    sp.B = 0;
                    sp.C = 0;
                    keyPoints_subpieces_number[i] = pt.Length;
                    //offset
                    for (var j = 0; j <= keyPoints_subpieces_number[i] - 1; j++)
                        calcul_keyPoints.Add(pt[j] + sp);
                    // angDvt is sized to the sample count; planning continues from the last
                    // profile entry when there is one, else from the default.
                    angDvt = new DisVelTime[pt.Length];
                    if (disVelTimeList.Count != 0)
                        angVel = disVelTimeList.Last();

                    //速度規劃
                    if (RtcpDVT(angleOfSegment, pt.Length, lastSegmentIsVelocityChange, ref angularDis, input.deta_deg, ref angDvt, angVel, input.velParam) == 1)
                    {
                        // RtcpDVT's entries are appended only when it returns 1.
                        foreach (DisVelTime j in angDvt)
                            disVelTimeList.Add(j);
                    }

                    keyPoints_subpieces_number[0] += keyPoints_subpieces_number[i];
                    lastSegmentIsVelocityChange = true;
                }

                else
                {
                    //取得插補後A B C的角度後當key1
                    PositionIntplFor5AxisWithQuaternion(sp, ep, input.deta_deg, out _, out var pt, numOfPoints);

                    // Long segment: sample j sits j·deta from startPos along the line, since
                    // keyPointDis2 / numOfPoints is one step; A, B, C come from pt[j].
                    keyPoints_subpieces_number[i] = pt.Length;
                    for (var j = 0; j <= keyPoints_subpieces_number[i] - 1; j++)
                        calcul_keyPoints.Add(pt[j] + startPos + (1 / (double)numOfPoints) * j * keyPointDis2);

                    // After a linear segment, lengths wait in angularDis: count − 1 steps of deta,
                    // with yp_range as the total.
                    if (!lastSegmentIsVelocityChange)
                    {
                        for (var j = 0; j < keyPoints_subpieces_number[i] - 1; j++)
                            angularDis.lengthBetweenPoints.Add(input.deta);
                        angularDis.Modify(keyPoints_subpieces_number[i], yp_range);
                    }

                    else
                    {
                        // Pending rotation-only lengths are planned first with angVelParam and
                        // appended; angularDis then restarts at its last end index for this
                        // segment's count of deta steps.
                        angDvt = new DisVelTime[1];
                        if (disVelTimeList.Count != 0)
                            angVel = disVelTimeList.Last();
                        Trapezoidal(ref angDvt, angVel, input.angVelParam,
                        angularDis.lengthBetweenPoints, angularDis.length, angularDis.indexOfEnd - angularDis.indexOfStart);
                        // Inside that range the distance is held flat, so only rotation advances.
                        // angDvt holds only that range, so its own index starts at 0.
                        for (var j = 1; j < angDvt.Length; j++)
                            angDvt[j].dis = angDvt[j - 1].dis;
                        foreach (DisVelTime j in angDvt)
                            disVelTimeList.Add(j);

                        angularDis = new(angularDis.indexOfEnd, angularDis.indexOfEnd + 1, 0d);

                        for (var j = 0; j < keyPoints_subpieces_number[i]; j++)
                            angularDis.lengthBetweenPoints.Add(input.deta);
                        angularDis.Modify(keyPoints_subpieces_number[i], yp_range);
                    }

                    // This segment leaves linear lengths pending.
                    lastSegmentIsVelocityChange = false;
                    keyPoints_subpieces_number[0] += keyPoints_subpieces_number[i];
                }
            }
            #region C去繞兩圈
            // Same short-way rule for the final C as in the evolvent, applied to every curve.
            if ((keyPoints[n - 1].C) - (calcul_keyPoints.Last().C) > 300)
                calcul_keyPoints.Add(keyPoints[n - 1] + new XYZABC(0, 0, 0, 0, 0, -360, 0));

            else if ((keyPoints[n - 1].C) - (calcul_keyPoints.Last().C) < -300)
                calcul_keyPoints.Add(keyPoints[n - 1] + new XYZABC(0, 0, 0, 0, 0, 360, 0));
            else
                calcul_keyPoints.Add(keyPoints[n - 1]);
            #endregion

            var postCount = calcul_keyPoints.Count;
            // The pending set is closed with one more length. After rotation only it is one
            // deta_deg step in radians, e.g. 0.5° ≈ 0.00873, planned with angVelParam.
            if (lastSegmentIsVelocityChange)
            {
                angularDis.lengthBetweenPoints.Add((input.deta_deg / 180.0) * (Math.PI));
                angularDis.Modify(1, angularDis.lengthBetweenPoints.Last());

                if (disVelTimeList.Count != 0)
                    angVel = disVelTimeList.Last();
                Trapezoidal(ref angDvt, angVel, input.angVelParam,
                angularDis.lengthBetweenPoints, angularDis.length, angularDis.indexOfEnd - angularDis.indexOfStart);
            }

            else
            {
                // After a linear segment the last length is the distance LengthBetween2Points
                // gives for the last two points, planned with velParam.
                angularDis.lengthBetweenPoints.Add(LengthBetween2Points(calcul_keyPoints[postCount - 1],
                                                                       calcul_keyPoints[postCount - 2], 3));
                angularDis.Modify(1, angularDis.lengthBetweenPoints.Last());
                if (disVelTimeList.Count != 0)
                    angVel = disVelTimeList.Last();

                Trapezoidal(ref angDvt, angVel, input.velParam,
                            angularDis.lengthBetweenPoints, angularDis.length,
                            angularDis.indexOfEnd - angularDis.indexOfStart);
            }

            // The final planned part completes the profile.
            foreach (DisVelTime i in angDvt)
                disVelTimeList.Add(i);

            // The tail matches the evolvent: length and time, control points, motion data,
            // feedrate, then the limit check.
            output.length = disVelTimeList.Last().dis;
            output.time = disVelTimeList.Last().time;

            CalculateControlPoints(ref input.controlPointsInput, disVelTimeList.ToArray(), output.length, output.time);

            var status2 = ConvertToMotionData(input.stationID, calcul_keyPoints, output.motionData, input.baseValue);
            if (status2 != ErrorCode.Success)
                return status2;

            FeedratePlanning(disVelTimeList.ToArray(), output.motionData, input.velParam.startVel);
            output.controlPoints = input.controlPointsInput;

            #region 檢查是否超限
            var ck = ValueLimit_check(input.stationID, output.motionData);
            if (ck == false)
                return ErrorCode.ValuesOutOfLimit;
            else

                return ErrorCode.Success;
            #endregion
        }
        #endregion
    }
}
