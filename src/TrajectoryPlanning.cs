/*
 * Turns tool orientations into five-axis machine coordinates, interpolates orientations between
 * nodes, assigns feedrates, and maintains per-station calibration matrices. PosDir2PosAng converts
 * unit direction vectors into B/C angles and picks one of two mirror solutions.
 * ConvertToMotionData maps each workpiece pose through PosAngToAxis5 with a station's Lcoef28, and
 * for each point it keeps the equivalent solution nearest the previous axis values.
 * FeedratePlanning then rewrites velocities from point distances and time steps. The configuration
 * methods share static state: the file read or ResetLcoef17Npoints sets Lcoef17ParamSave,
 * SetRefCsys derives Lcoef28ParamSave from it, and copies of both go into Stations_Param, keyed by
 * station ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Solvers;
namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// 在当前位置姿态条件下，计算五轴的角度AC和BC
        /// </summary>
        /// <param name="coordinates"></param>
        /// <param name="posdir"></param>
        /// <param name="isBZero"></param>
        /// <param name="pointStart"></param>
        /// <returns></returns>
        private static int PosDir2PosAng(ref XYZABC[] coordinates, XYZ[] posdir, int isBZero, XYZABC pointStart,bool isBSameSym)
        {
            // Returns -1 for an empty input and 1 otherwise. coordinates must hold at least
            // posdir.Length entries, and only their B and C fields are written.
            if (posdir.Length < 1) return -1;
            // previous first holds the last point's B and C in radians. It is then overwritten
            // with the chosen solution, so each choice is measured against the point before it.
            double[] previous = new double[2];
            double[] ba0 = new double[2];
            double[] ba1 = new double[2];
            for (int i = 0; i <= posdir.Length - 1; i++)
            {
                // The first point takes its angles from pointStart, and posdir[0] is not read.
                if (i == 0)
                {
                    coordinates[i].B = pointStart.B;
                    coordinates[i].C = pointStart.C;
                }
                else if (isBZero == 0)
                {
                    previous[0] = coordinates[i - 1].B / 180 * Math.PI;
                    previous[1] = coordinates[i - 1].C / 180 * Math.PI;
                    // B = acos(Z) lies in [0, π], and its mirror is -B. Because sin(-B) = -sin(B),
                    // both atan2 arguments flip sign, so the two C values differ by π. For
                    // example, direction (0,1,0) gives B=π/2, C=π/2, and the mirror gives B=-π/2,
                    // C=-π/2.
                    ba0[0] = Math.Acos(posdir[i].Z);
                    ba1[0] = -ba0[0];
                    ba0[1] = Math.Atan2(posdir[i].Y / Math.Sin(ba0[0]), posdir[i].X / Math.Sin(ba0[0]));
                    ba1[1] = Math.Atan2(posdir[i].Y / Math.Sin(ba1[0]), posdir[i].X / Math.Sin(ba1[0]));
                    // The product is positive only when the new positive B and the previous B
                    // share a sign. If the previous B is 0 or negative, the mirror (negative B)
                    // solution is taken.
                    if (isBSameSym)
                    {
                        //方案二 选择使其更符号 B+, C+ 的收敛方向
                        //i-1为B+ 则选择i为B+
                        //i-1为B- 则选择i为B-
                        if (ba0[0] * previous[0] > 0)
                        {
                            previous[0] = ba0[0];
                            previous[1] = ba0[1];
                        }
                        else
                        {
                            previous[0] = ba1[0];
                            previous[1] = ba1[1];
                        }
                    }
                    else
                    {
                        //方案三 选择与上一组收敛解更近但不符号上一组BC运动方向的解（bs与cs中使用常规方法API计算的收敛方向）
                        if (Math.Abs(ba0[1] - previous[1]) <= Math.Abs(ba1[1] - previous[1])||Math.Abs(Math.Abs(ba0[1] - previous[1]) - 2 * Math.PI) < Math.Abs(Math.Abs(ba1[1] - previous[1]) - 2 * Math.PI))
                        {
                            previous[0] = ba0[0];
                            previous[1] = ba0[1];
                        }
                        else
                        {
                            previous[0] = ba1[0];
                            previous[1] = ba1[1];
                        }
                    }
                    // Stored back in degrees. The next iteration reads these values as its
                    // previous pose, so each choice carries forward along the path.
                    coordinates[i].B = previous[0] / Math.PI * 180;
                    coordinates[i].C = previous[1] / Math.PI * 180;
                }
                else
                {
                    // With isBZero set, B is forced to 0 and C is the azimuth of the XY
                    // projection, ignoring Z. For example, (1,1,z) gives C = 45.
                    coordinates[i].B = 0;
                    coordinates[i].C = Math.Atan2(posdir[i].Y, posdir[i].X) / Math.PI * 180;
                }
            }
            return 1;
        }

        /// <summary>
        ///查找两个节点间的插补点， delta为设定的每个插补点最大角度差值
        /// 输出值： degree --- 两节点的空间方位差  coordinates --- 节点间的插补点 
        /// </summary>
        /// <param name="pointStart"></param>
        /// <param name="pointEnd"></param>
        /// <param name="delta"></param>
        /// <param name="degree"></param>
        /// <param name="coordinates"></param>
        /// <param name="numDivisions0"></param>
        public static void PositionIntplFor5AxisWithQuaternion(XYZABC pointStart, XYZABC pointEnd, double delta, out double degree, out XYZABC[] coordinates, int numDivisions0 = 0)
        {
            // EulerToQuaterion takes the angles in C, B, A order. The loop below reads
            // QuaterionToEuler's result in the same order, in radians.
            Quaternion qStart = EulerToQuaterion(pointStart.C, pointStart.B, pointStart.A);
            Quaternion qEnd = EulerToQuaterion(pointEnd.C, pointEnd.B, pointEnd.A);
            // delta arrives in degrees and is compared with degree in radians. The degree returned
            // to the caller stays in radians.
            delta = delta * Math.PI / 180;
            degree = Math.Acos(Quaternion.DotProduct(qStart, qEnd));//不管方向，读入值都是正
            // For example, degree = 0.5 rad and delta = 5° (0.0873 rad) give floor(5.73) = 5
            // points. A positive numDivisions0 overrides this count.
            int numDivisions = (numDivisions0 > 0) ? numDivisions0 : (int)Math.Floor(degree / delta);
            // Slerp is asked for numDivisions - 1 steps, and the loop reads numDivisions entries
            // from the list.
            List<Quaternion> QDivis = Quaternion.Slerp(qStart, qEnd, numDivisions - 1);
            coordinates = new XYZABC[numDivisions];
            for (int i = 0; i < numDivisions; i++)
            {
                // Only C, B and A are filled. X, Y and Z of each interpolated point keep their
                // default values.
                double[] coordinate = QuaterionToEuler(QDivis[i]);
                coordinates[i].C = coordinate[0] * 180 / Math.PI;
                coordinates[i].B = coordinate[1] * 180 / Math.PI;
                coordinates[i].A = coordinate[2] * 180 / Math.PI;
            }
        }

        /// <summary>
        /// Appends the converted points to motionData and does not clear it. workpieceCoor must
        /// hold at least one point, because index 0 is read unconditionally. Returns
        /// StationIDNotExist when the station has no stored parameters.
        /// </summary>
        private static ErrorCode ConvertToMotionData(int stationID, List<XYZABC> workpieceCoor, List<XYZABC> motionData, XYZABC baseValue)
        {
            //工具姿态的收敛方向其变换矩阵的正负
            if (!Stations_Param.TryGetValue(stationID, out StationParam stationParam))
                return ErrorCode.StationIDNotExist;
            Matrix<double> Lcoef28 = stationParam.Lcoef28;
            XYZABC axisNow = new XYZABC();

            XYZABC[] coordinates = new XYZABC[workpieceCoor.Count];
            // The while loops below shift C by whole turns until it lies within ±300 of the
            // reference. For example, reference 10 and C 350 give 340 > 300, so C becomes -10.
            PosAngToAxis5(workpieceCoor[0], Lcoef28, ref axisNow);
            while (axisNow.C - baseValue.C > 300) axisNow.C = axisNow.C - 360;
            while (axisNow.C - baseValue.C < -300) axisNow.C = axisNow.C + 360;
            coordinates[0] = axisNow;

            for (int i = 1; i < workpieceCoor.Count; i++)
            {
                // From the second point on, the reference is the previously chosen axis values
                // rather than the caller's baseValue.
                baseValue = coordinates[i - 1];
                double x0 = workpieceCoor[i].X;
                double y0 = workpieceCoor[i].Y;
                double z0 = workpieceCoor[i].Z;
                double bz0 = workpieceCoor[i].B;    //首类点 az0 = 0，最后一类点bz0 = 0；
                double cz0 = workpieceCoor[i].C;

                XYZABC axis0 = new XYZABC();
                // The branches below cover every combination: cz0 nonzero, cz0 zero with bz0
                // nonzero, and both zero.
                if (!(cz0 == 0))                //首类点、最后一类点，由于bz0 = 0,中间点cz0 = 0
                {
                    XYZABC point = workpieceCoor[i];
                    XYZABC axis = new XYZABC();
                    PosAngToAxis5(point, Lcoef28, ref axis);
                    while (axis.C - baseValue.C > 300) axis.C = axis.C - 360;
                    while (axis.C - baseValue.C < -300) axis.C = axis.C + 360;

                    // The second candidate is the mirror pose: B is negated and C turned by 180.
                    // For example, cz0 = 30 becomes -150 and cz0 = -30 becomes 150. The candidate
                    // with smaller axis travel is kept.
                    if (cz0 > 0) cz0 -= 180;
                    else if (cz0 < 0) cz0 += 180;
                    XYZABC pAngS2 = new XYZABC(x0, y0, z0, 0, -bz0, cz0, 0);
                    XYZABC axis2 = new XYZABC();
                    PosAngToAxis5(pAngS2, Lcoef28, ref axis2);
                    while (axis2.C - baseValue.C > 300) axis2.C = axis2.C - 360;
                    while (axis2.C - baseValue.C < -300) axis2.C = axis2.C + 360;

                    //第一种方法：计算与前一个参考姿态的绝对值
                    double bcAbsDis1, bcAbsDis2;
                    XYZABC previousPoint = coordinates[i - 1];
                    // The travel measure sums absolute differences of X, Y, Z, A and C. B is not
                    // part of it. On a tie, the mirror candidate axis2 is used.
                    bcAbsDis1 = Math.Abs(axis.X - previousPoint.X) + Math.Abs(axis.Y - previousPoint.Y) + Math.Abs(axis.Z - previousPoint.Z) + Math.Abs(axis.A - previousPoint.A)
                        + Math.Abs(axis.C - previousPoint.C);
                    bcAbsDis2 = Math.Abs(axis2.X - previousPoint.X) + Math.Abs(axis2.Y - previousPoint.Y) + Math.Abs(axis2.Z - previousPoint.Z) + Math.Abs(axis2.A - previousPoint.A)
                        + Math.Abs(axis2.C - previousPoint.C);
                    if (bcAbsDis1 < bcAbsDis2) axis0 = axis;
                    else axis0 = axis2;
                }
                else if (cz0 == 0 && bz0 != 0)  //第i个点则是由于cz0 = 0的奇异姿态
                {
                    // With cz0 = 0, a half turn of C can go either way, so both +180 and -180 are
                    // tried alongside the original pose.
                    double[][] pAngSet = { new double[] { x0, y0, z0, 0, bz0, cz0 }, new double[] { x0, y0, z0, 0, -bz0, 180 }, new double[] { x0, y0, z0, 0, -bz0, -180 } };
                    XYZABC[] axisSet = new XYZABC[3];

                    double[] bcAbsDis = new double[3];
                    for (int j = 0; j < 3; j++)
                    {
                        PosAngToAxis5(new XYZABC(pAngSet[j], 0), Lcoef28, ref axisSet[j]);
                        while (axisSet[j].C - baseValue.C > 300) axisSet[j].C = axisSet[j].C - 360;
                        while (axisSet[j].C - baseValue.C < -300) axisSet[j].C = axisSet[j].C + 360;

                        XYZABC point = coordinates[i - 1];
                        bcAbsDis[j] = Math.Abs(axisSet[j].X - point.X) + Math.Abs(axisSet[j].Y - point.Y) + Math.Abs(axisSet[j].Z - point.Z) + Math.Abs(axisSet[j].A - point.A)
                            + Math.Abs(axisSet[j].C - point.C);
                    }
                    int MinIndex;
                    // MinIndex ends up holding the index of the smallest distance. On ties the
                    // later candidate is favoured when comparing 0 against 1, and the earlier one
                    // when comparing against 2.
                    if (bcAbsDis[0] < bcAbsDis[1]) MinIndex = 0;
                    else MinIndex = 1;
                    if (bcAbsDis[2] < bcAbsDis[MinIndex]) MinIndex = 2;

                    axis0 = axisSet[MinIndex];
                }
                else if (cz0 == 0 && bz0 == 0)
                {
                    XYZABC axis = new XYZABC();
                    PosAngToAxis5(workpieceCoor[i], Lcoef28, ref axis);
                    while (axis.C - baseValue.C > 300) axis.C = axis.C - 360;
                    while (axis.C - baseValue.C < -300) axis.C = axis.C + 360;

                    axis0 = axis;
                }
                // The chosen values become the reference for the next point's C wrapping and
                // travel comparison.
                coordinates[i] = axis0;

            }
            for (int i = 0; i < coordinates.Length; i++) motionData.Add(coordinates[i]);
            return ErrorCode.Success;
        }

        /// <summary>
        /// Axis5 receives the solved X, Y, Z, B and C. A is always 0 in the result.
        /// </summary>
        private static void PosAngToAxis5(XYZABC posAng, Matrix<double> Lcoef28, ref XYZABC Axis5)
        {
            //姿态--->正变换矩阵--->逆变换矩阵--T14-->新位置姿态---逆运动学---> 五轴运动量

            Matrix<double> matrixAPrim = Axis5ToA17(new XYZABC(0, 0, 0, 0, posAng.B, posAng.C, 0), Lcoef28);
            // Builds the rotation-only transform for B and C, inverts it, and writes the requested
            // X, Y and Z into the inverse's translation column. Inverting again gives the full
            // target transform. The input position is therefore expressed in the inverted frame.
            Matrix<double> matrixAInv = matrixAPrim.Inverse();
            matrixAInv[0, 3] = posAng.X;
            matrixAInv[1, 3] = posAng.Y;
            matrixAInv[2, 3] = posAng.Z;
            matrixAPrim = matrixAInv.Inverse();
            // The input B and C are passed along with the matrix. The solved angles then drive the
            // XYZ solution.
            double[] bc = SolveAxis5BC(matrixAPrim, Lcoef28, posAng.B, posAng.C);
            double[] xyz = SolveAxis5XYZ(matrixAPrim, bc[0], bc[1], Lcoef28);
            Axis5 = new XYZABC(xyz[0], xyz[1], xyz[2], 0, bc[0], bc[1], 0);    //求出AC与图纸中定义相反的原因
        }

        /// <summary>
        /// Rebuilds MotionData from its first dvt.Length points, so any later points are dropped.
        /// MotionData must hold at least dvt.Length points. Each velocity is the distance from the
        /// previous point divided by the matching dvt time step.
        /// </summary>
        private static void FeedratePlanning(DisVelTime[] dvt, List<XYZABC> MotionData, double startVel)
        {
            XYZABC[] dExpand = MotionData.ToArray();
            MotionData.Clear();
            // Fallback interval for time steps shorter than 0.0001. It starts at 0.05 and then
            // tracks the last interval used. For example, times 0, 0.1, 0.1 make the third step
            // reuse 0.1.
            double Tstart = 0.05;
            for (int i = 0; i < dvt.Length; i++)
            {
                if (i == 0)
                {
                    dExpand[i].velocityOf_5Axis = startVel;
                    MotionData.Add(dExpand[0]);
                }
                else
                {
                    // Distance is the 2-norm of the difference between consecutive points.
                    double dis = (dExpand[i] - dExpand[i - 1]).Norm(2);
                    double time = dvt[i].time - dvt[i - 1].time;
                    if (time < 0.0001) time = Tstart;
                    dExpand[i].velocityOf_5Axis = dis / time;
                    // The interval is updated even when it came from the fallback, so repeated
                    // zero steps keep reusing the same value.
                    Tstart = time;
                    MotionData.Add(dExpand[i]);
                }
            }
        }
        #region 五轴程序配置模块（内部调用，不会对外开放）

        /// <summary>
        /// 将运动数据的结构体数组存储在文件中
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="structParamFile"></param>
        /// <param name="motorData"></param>
        /// <param name="Axis5_Camera"></param>
        /// <param name="Axis5_Tool"></param>
        /// <param name="Axis5_Altimeter"></param>
        public static ErrorCode SetStructData(int stationID, string structParamFile,PositionArray[] motorData, PositionArray Axis5_Camera, PositionArray Axis5_Tool, PositionArray Axis5_Altimeter)
        {
            // Only nulls are rejected here. motorData must also hold at least eight entries for
            // the loop below.
            if (motorData == null || Axis5_Camera == null || Axis5_Tool == null || Axis5_Altimeter == null)
                return ErrorCode.StructuralParamNullError;
            // The eight motor positions are stored in the file and passed to SetRefCsys.
            XYZABC[] coordinates = new XYZABC[8];
            for (int i = 0; i < 8; i++) coordinates[i] = motorData[i].ToXYZABC();
            // The file is read before it is written. Lcoef17ParamSave and Lcoef28ParamSave are
            // written from the shared static state: the read fills Lcoef17ParamSave, and
            // SetRefCsys recomputes Lcoef28ParamSave from it for the new positions.
            int flag = ReadData(structParamFile);
            // A failed read returns before any shared matrix or station entry is changed.
            if (flag != 1)
                return ErrorCode.ParameterFileReadError;
            SetRefCsys(coordinates, Axis5_Camera.ToXYZABC(), Axis5_Tool.ToXYZABC(), Axis5_Altimeter.ToXYZABC());
            flag = WriteData(structParamFile, Lcoef17ParamSave, Lcoef28ParamSave, coordinates, Axis5_Camera.ToXYZABC(),
                    Axis5_Tool.ToXYZABC(), Axis5_Altimeter.ToXYZABC());
            if (flag != 1)
                return ErrorCode.ParameterFileWriteError;
            // Each station gets its own copies, so later edits to the static fields do not change
            // stored stations.
            StationParam stationParam = new StationParam
            {
                stationID = stationID,
                Lcoef17ParamSave = MatrixCopy(Lcoef17ParamSave),
                Lcoef28ParamSave = MatrixCopy(Lcoef28ParamSave),
                Lcoef28 = MatrixCopy(Lcoef28ParamSave)
            };
            // An existing entry keeps its axisLimit. All other fields are replaced by the newly
            // computed matrices.
            if (Stations_Param.TryGetValue(stationID, out StationParam _param))
            {
                stationParam.axisLimit = _param.axisLimit;
                Stations_Param[stationID] = stationParam;
            }
            else
            {
                Stations_Param.Add(stationID, stationParam);
            }
            return ErrorCode.Success;
        }

        /// <summary>
        /// 更改相机后重新配置程序，重新调用Axis5ToA17接口；更该参考坐标系（存储参数）
        /// 3-6个点必须处于与相机配置程序时同一平面，4点拟合平面内配置
        /// 若不存在需要重新配置，不需要调用其他零件；
        /// 这部分需要放在主程序内
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="structParamFile"></param>
        /// <param name="axis5_5p"></param>
        public static double SetStructDataAfterCameraChanged(int stationID, string structParamFile, PositionArray[] axis5_5p)
        {
            // axis5_5p must hold at least five entries, and only the first five are used.
            XYZABC[] point = new XYZABC[5];
            for (int i = 0; i < 5; i++) point[i] = axis5_5p[i].ToXYZABC();
            XYZABC[] coordinates = new XYZABC[8];
            XYZABC Axis5_Camera, Axis5_Tool, Axis5_Altimeter;
            Axis5_Camera = new XYZABC();
            Axis5_Tool = new XYZABC();
            Axis5_Altimeter = new XYZABC();
            // Reads the stored motor positions and camera, tool and altimeter poses from the file
            // instead of taking them as arguments.
            int flag = ReadData(structParamFile, ref coordinates, ref Axis5_Camera, ref Axis5_Tool, ref Axis5_Altimeter);
            if (flag != 1)
                return -1;
            // ResetLcoef17Npoints overwrites Lcoef17ParamSave, so SetRefCsys must follow it to
            // rebuild Lcoef28ParamSave. -1 is the failure value. A rank-deficient fit returns 0
            // and passes this check.
            double error = ResetLcoef17Npoints(point);
            if (error == -1)
                return -1;
            SetRefCsys(coordinates, Axis5_Camera, Axis5_Tool, Axis5_Altimeter);
            StationParam stationParam = new StationParam
            {
                stationID = stationID,
                Lcoef17ParamSave = MatrixCopy(Lcoef17ParamSave),
                Lcoef28ParamSave = MatrixCopy(Lcoef28ParamSave),
                Lcoef28 = MatrixCopy(Lcoef28ParamSave)
            };
            // Stations_Param is updated before the file write. The in-memory entry therefore holds
            // the new matrices even when the write then returns -1.
            if (Stations_Param.TryGetValue(stationID, out StationParam _param))
            {
                stationParam.axisLimit = _param.axisLimit;
                Stations_Param[stationID] = stationParam;
            }
            else
            {
                Stations_Param.Add(stationID, stationParam);
            }
            if (WriteData(structParamFile, Lcoef17ParamSave, Lcoef28ParamSave, coordinates, Axis5_Camera, Axis5_Tool,
                Axis5_Altimeter) != 1)
                return -1;
            // Returns -1 on failure, including a file that cannot be written, or otherwise the
            // fitted value.
            return error;
        }

        /// <summary>
        /// 更改相机后重新配置程序，重新调用Axis5ToA17接口，更改Lcoef17参数
        /// 3-6个点必须处于与相机配置程序时同一平面，4点拟合平面内配置
        /// </summary>
        /// <returns></returns>
        public static ErrorCode SetStructDataAfterCameraChanged(int stationID, string structParamFile, PositionArray[] axis5_5p, ref double error)
        {
            // Does the same work as the overload above, but reports the fit value through error
            // and the outcome as an ErrorCode.
            XYZABC[] point = new XYZABC[5];
            for (int i = 0; i < 5; i++) point[i] = axis5_5p[i].ToXYZABC();
            XYZABC[] coordinates = new XYZABC[8];
            XYZABC Axis5_Camera, Axis5_Tool, Axis5_Altimeter;
            Axis5_Camera = new XYZABC();
            Axis5_Tool = new XYZABC();
            Axis5_Altimeter = new XYZABC();
            int flag = ReadData(structParamFile, ref coordinates, ref Axis5_Camera, ref Axis5_Tool, ref Axis5_Altimeter);
            if (flag != 1)
                return ErrorCode.ParameterFileReadError;
            error = ResetLcoef17Npoints(point);
            if (error == -1)
                return ErrorCode.CameraChangeError;
            // No WriteData call follows. The new matrices live only in the static fields and
            // Stations_Param, and the parameter file stays unchanged.
            SetRefCsys(coordinates, Axis5_Camera, Axis5_Tool, Axis5_Altimeter);
            StationParam stationParam = new StationParam
            {
                stationID = stationID,
                Lcoef17ParamSave = MatrixCopy(Lcoef17ParamSave),
                Lcoef28ParamSave = MatrixCopy(Lcoef28ParamSave),
                Lcoef28 = MatrixCopy(Lcoef28ParamSave)
            };
            if (Stations_Param.TryGetValue(stationID, out StationParam _param))
            {
                stationParam.axisLimit = _param.axisLimit;
                Stations_Param[stationID] = stationParam;
            }
            else
            {
                Stations_Param.Add(stationID, stationParam);
            }
            return ErrorCode.Success;
        }

        /// <summary>
        /// 重要：所有坐标点先进行原点的偏移，即：取得转换矩阵中前三个的偏移之后再偏移原点求解其他参数
        /// </summary>
        /// <param name="axis5_5p"></param>
        /// <returns></returns>
        private static double ResetLcoef17Npoints(XYZABC[] axis5_5p)
        {
            // Works on a copy and writes Lcoef17ParamSave only after the centre shift. The fitted
            // value is returned, and 0 means the sphere fit was singular.
            Matrix<double> Lcoef17 = MatrixCopy(Lcoef17ParamSave);
            //导入训练样本 N个(N个0，90度点) 坐标值
            //Rcsys_Lcoef17 and old Lcoef17 -> Rcsys_Lcoef17
            int dataNum = axis5_5p.Count();
            List<Matrix<double>> A17 = new List<Matrix<double>>();
            for (int i = 0; i < axis5_5p.Count(); i++)
            {
                // One transform per sample. The plane and circle fits below skip the first sample
                // by reading indices 1 to N-1.
                Matrix<double> matTrans = Axis5ToA17(axis5_5p[i], Lcoef17);
                A17.Add(MatrixCopy(matTrans));
            }
            Vector<double> T14X = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T14Y = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T34Z = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T14C1 = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T14C2 = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T14C3 = VectorBuilder.Dense(axis5_5p.Count() - 1);
            for (int i = 0; i < dataNum - 1; i++)
            {
                // Collects each sample's translation X and Y and its third column, the transform's
                // Z-axis direction.
                T14X[i] = A17[i + 1][0, 3];
                T14Y[i] = A17[i + 1][1, 3];
                T14C1[i] = A17[i + 1][0, 2];
                T14C2[i] = A17[i + 1][1, 2];
                T14C3[i] = A17[i + 1][2, 2];
            }
            // The averaged Z-axis direction, normalised, serves as the normal n of the fitting
            // plane.
            Vector<double> n1Ave = VectorBuilder.DenseOfArray(new double[] { MathHelper.Mean(T14C1), MathHelper.Mean(T14C2), MathHelper.Mean(T14C3) });
            n1Ave = n1Ave.Normalize(2);
            //求参考点在拟合平面上的Z值
            for (int i = 0; i < dataNum - 1; i++)
            {
                // Solves n·p = 0 for z, giving the point on the plane through the origin above (x,
                // y). For example, n = (0,0,1) gives z = 0.
                T34Z[i] = -(n1Ave[0] * T14X[i] + n1Ave[1] * T14Y[i]) / n1Ave[2];
            }
            // alpha is the tilt of the normal from Z, and theta its azimuth.
            double alpha = Math.Acos(n1Ave[2]);     //+/-
            double theta;
            // theta is the azimuth of the normal, so Rz(theta)·Ry(alpha) turns Z onto it.
            if (alpha == 0) theta = 0; //Y轴在阿尔法偏移为0度情况下的偏航角
            else theta = Math.Atan2(n1Ave[1], n1Ave[0]);

            Matrix<double> A17New = MatrixBuilder.Dense(4, dataNum - 1);
            for (int i = 0; i < dataNum - 1; i++)
            {
                A17New[i, 0] = T14X[i];
                A17New[i, 1] = T14Y[i];
                A17New[i, 2] = T34Z[i];
                A17New[i, 3] = 1;
            }
            //计算点集拟合平面的变换矩阵，将坐标变换为垂直于1,0,0的平面
            Matrix<double> pTrans = RotateMatrixByAxis(Axis.Z, theta) * RotateMatrixByAxis(Axis.Y, alpha);
            // Applying the inverse rotation brings the plane into the XY plane, so a 2D circle fit
            // can follow.
            A17New = (pTrans.Inverse() * A17New.Transpose()).Transpose();
            //最小二乘拟合平面（XY平面的圆心）
            Matrix<double> pCoef = MatrixBuilder.Dense(4, axis5_5p.Count() - 2);
            Vector<double> pCoefb = VectorBuilder.Dense(axis5_5p.Count() - 1);
            for (int i = 0; i < dataNum - 1; i++)
            {
                // Circle fit in linear form: x² + y² = 2a·x + 2b·y + c. For example, the points
                // (±1,0) and (0,±1) give a = b = 0 and c = 1 = r² - a² - b².
                pCoef[i, 0] = 2 * A17New[i, 0];
                pCoef[i, 1] = 2 * A17New[i, 1];
                pCoef[i, 2] = 1;
                pCoefb[i] = Math.Pow(A17New[i, 0], 2) + Math.Pow(A17New[i, 1], 2);
            }
            Matrix<double> MP1 = pCoef.Transpose() * pCoef;
            // Normal-equation least squares. C[0] and C[1] are the circle centre in the rotated
            // plane.
            Vector<double> C = MP1.Inverse() * pCoef.Transpose() * pCoefb;
            // The centre is rotated back to the original frame and subtracted from the X and Y
            // offset entries. Lcoef17ParamSave is saved here, so the shift persists even when the
            // radius fit below returns 0.
            Vector<double> centerBaseline = pTrans * VectorBuilder.DenseOfArray(new double[] { C[0], C[1], 0, 1 });
            Lcoef17[3, 8] -= centerBaseline[0];
            Lcoef17[7, 8] -= centerBaseline[1];
            Lcoef17ParamSave = MatrixCopy(Lcoef17);
            //重新确定中心点位置后，再计算最小二乘拟合半径
            Matrix<double> RCoef = MatrixBuilder.Dense(axis5_5p.Count(), 4);
            Vector<double> RCoefb = VectorBuilder.Dense(axis5_5p.Count());
            for (int i = 0; i < axis5_5p.Count(); i++)
            {
                Matrix<double> tquaAxiNPoint = Axis5ToA17(axis5_5p[i], Lcoef17);
                // Expresses each sample's translation in that transform's own frame. All N samples
                // are used, including the first.
                Vector<double> TraPoint = tquaAxiNPoint.Inverse() * VectorBuilder.DenseOfArray(new double[] { tquaAxiNPoint[0, 3], tquaAxiNPoint[1, 3], tquaAxiNPoint[2, 3], 1 });
                // Sphere fit in linear form: x² + y² + z² = 2a·x + 2b·y + 2c·z + d.
                RCoef[i, 0] = TraPoint[0] * 2;
                RCoef[i, 1] = TraPoint[1] * 2;
                RCoef[i, 2] = TraPoint[2] * 2;
                RCoef[i, 3] = 1;
                RCoefb[i] = Math.Pow(TraPoint[0], 2) + Math.Pow(TraPoint[1], 2) + Math.Pow(TraPoint[2], 2);
            }
            // A singular normal matrix returns 0 before the inverse is attempted.
            if ((RCoef.Transpose() * RCoef).Rank() != 4) return 0;
            Vector<double> RSol = (RCoef.Transpose() * RCoef).Inverse() * RCoef.Transpose() * RCoefb;
            // d + a² + b² + c² equals r², so the returned value is the squared sphere radius. For
            // example, points at distance 2 from the centre give 4.
            double Rave = RSol[3] + Math.Pow(RSol[0], 2) + Math.Pow(RSol[1], 2) + Math.Pow(RSol[2], 2);
            return Rave;
        }
        /// <summary>
        /// Shifts a local copy's X, Y and Z offsets by the mean translation of samples 2 to N.
        /// Lcoef17ParamSave is left unchanged. It then writes one line per grid pose and always
        /// returns 0.
        /// </summary>
        private static double ResetLcoef17NpointsNew(XYZABC[] axis5_5p)
        {
            Matrix<double> Lcoef17 = MatrixCopy(Lcoef17ParamSave);
            //导入训练样本 N个(N个0，90度点) 坐标值
            //Rcsys_Lcoef17 and old Lcoef17 -> Rcsys_Lcoef17
            int dataNum = axis5_5p.Count();
            List<Matrix<double>> A17 = new List<Matrix<double>>();
            for (int i = 0; i < axis5_5p.Count(); i++)
            {
                Matrix<double> matTrans = Axis5ToA17(axis5_5p[i], Lcoef17);
                A17.Add(MatrixCopy(matTrans));
            }
            Vector<double> T14X = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T14Y = VectorBuilder.Dense(axis5_5p.Count() - 1);
            Vector<double> T14Z = VectorBuilder.Dense(axis5_5p.Count() - 1);
            for (int i = 0; i < dataNum - 1; i++)
            {
                T14X[i] = A17[i + 1][0, 3];
                T14Y[i] = A17[i + 1][1, 3];
                T14Z[i] = A17[i + 1][2, 3];
            }
            Func<List<double>, double> AveArg = list => list.Average();
            double T14Xave = AveArg(T14X.ToList());
            double T14Yave = AveArg(T14Y.ToList());
            double T14Zave = AveArg(T14Z.ToList());
            Lcoef17[3, 8] -= T14Xave;
            Lcoef17[7, 8] -= T14Yave;
            Lcoef17[11, 8] -=  T14Zave;
            using (var sw = new StreamWriter(""))
            {
                // B runs 0 to 50 in steps of 10 and C runs 0 to 150 in steps of 25, giving 6 × 7 =
                // 42 lines.
                for (int i = 0; i < 60; i = i + 10)
                {
                    for (int j = 0; j < 175; j = j + 25)
                    {
                        XYZABC posAng = new XYZABC(0, 0, 0, 0, i, j, 0);
                        XYZABC Axis5 = new XYZABC();
                        PosAngToAxis5Dot(0, posAng, ref Axis5, posAng);
                        sw.WriteLine(Axis5);
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// 计算平台中心到直线的长度，直线由4点拟合为X场，需要的点【B，C】=【0，360，60~55： 45~70（N=25），-360】
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private static List<XYZABC> ResetLcoef17_4points(XYZABC[] points)
        {
            // Works on a local copy of Lcoef17ParamSave and leaves the shared field unchanged.
            List<XYZABC> axis5List = new List<XYZABC>();
            Matrix<double> Lcoef17 = MatrixCopy(Lcoef17ParamSave);
            //导入训练样本 N个(N个0，90度点) 坐标值
            //Rcsys_Lcoef17 and old Lcoef17 -> Rcsys_Lcoef17
            XYZ baseLine = XYZ.Zero;
            foreach (var point in points)
            {
                Matrix<double> A17 = Axis5ToA17(point, Lcoef17);
                // Sums the translations of all points without averaging. The total is subtracted
                // from the X, Y and Z offset entries.
                baseLine += new XYZ(A17[0, 3], A17[1, 3], A17[2, 3]);
            }
            Lcoef17[3, 8] -= baseLine.X;
            Lcoef17[7, 8] -= baseLine.Y;
            Lcoef17[11, 8] -= baseLine.Z;
            // Returns four axis solutions at B = 0 and C = 0, 90, 180 and 270. They are computed
            // with the shifted local matrix passed in the Lcoef28 position.
            for (int i = 0; i < 4; i++)
            {
                XYZABC posAng = new XYZABC(0, 0, 0, 0, 0, 90 * i, 0);
                XYZABC Axis5 = new XYZABC();
                PosAngToAxis5(posAng, Lcoef17, ref Axis5);
                axis5List.Add(Axis5);
            }
            return axis5List;
        }
        /// <summary>
        /// 首先在姿态解算的时候一定不能直接采用直接的老的A17关于18个参数的解算方式，要建两个标定程序一个是针对五轴工作状态的，一个是针对
        /// 初始零位的标定程序（基本上一次较好的标定就可以解决呢了），用得到的Lcoef17参数，求解出参考坐标系中的T78和T71数值，之后返回到
        /// 缩短工作状态也可以得到对应的等效的Lcoef28参数； //计算由两个变换矩阵的变换关系
        /// 整理一下：Lcoef17Save是由位置范围内的多组点采集的结果作为输入量得到的一组新的拟合后的标定的到的参数值，而由于五轴转台参数的
        /// 安装误差和相机安装的时候的调节角度误差  不可避免的加入到了拟和常数里面比如中心偏移了多少和偏转了多少， 怎样获得没有排除成像系统的误差
        /// 影响给的得到的新的标定系数Lcoef28Save? Lcoef28Save目前认为是最终的标定矩阵，
        /// 之后的目标都是围绕姿态的解算进行，用得到的Lcoef28Save确保5轴范围内的姿态解算很准确用Axis5ToA17来进行
        /// 而Lcoef17Save 由于确保算法能够进行具体怎么操作不是很明朗，需要人工的方式在优化
        /// //Lcoef17Save求解到Lcoet28Save用T67T68T78和T71T72T34得到
        /// 己知：
        /// 1，空间位置内的一定数量的姿态
        /// 2，测试实验台五轴电机位置
        /// 3，T12的误差（74.53）
        /// 4，测高仪（采用定位目标求解误差大）验证：采用简易方法：将相机和工具标记为同一个位置，在采集一次，得到T12
        /// 5，可以用来确保姿态的配置的到参考系的配置（参考），
        /// </summary>
        /// <param name="motor"></param>
        /// <param name="AxisCamera"></param>
        /// <param name="AxisTool"></param>
        /// <param name="AxisAltimeter"></param>
        private static void SetRefCsys(XYZABC[] motor, XYZABC AxisCamera, XYZABC AxisTool, XYZABC AxisAltimeter)
        {
            // Reads Lcoef17ParamSave and writes only Lcoef28ParamSave. It must run after
            // Lcoef17ParamSave holds the current calibration.
            Matrix<double> Lcoef17 = MatrixCopy(Lcoef17ParamSave);

            // motor must hold at least eight entries. The array is doubled to sixteen, each
            // position appearing twice, before the expected points are computed.
            XYZABC[] motor2 = new XYZABC[16];
            for (int i = 0; i < 8; i++)
            {
                motor2[i] = motor[i];
                motor2[i + 8] = motor[i];
            }
            //由电机运动位置和标定出来的17个参数得到期望点（零位下由镜批靠定引起的姿态变化系数），拟合其空间平面
            XYZABC[] XsExpect = Xs2X0_Lcoef(motor2, Lcoef17);
            XYZABC Xalt = Xs2X0_Lcoef(AxisAltimeter, Lcoef17);
            // dis is the negated distance from the altimeter's expected point to the plane fitted
            // through the motors' expected points.
            double dis = -DisPointToPlane(new XYZ(Xalt.ToArray()), FittingPlane(XsExpect));
            // T78 depends on dis, and T21 depends on T78. Both are folded into Lcoef28.
            double[] T78 = GetT78(AxisCamera, dis, Lcoef17);
            double[] T21 = GetT21(AxisCamera, AxisTool, T78, Lcoef17);
            Matrix<double> Lcoef28 = Lcoef17ToLcoef28(T21, T78, Lcoef17);
            Lcoef28ParamSave = MatrixCopy(Lcoef28);
        }
        /// <summary>
        /// 根据已经求得的17个参数和两个转换矩阵求解最终要使用的Lcoef28
        /// </summary>
        /// <param name="T21"></param>
        /// <param name="T78"></param>
        /// <param name="Lcoef17"></param>
        /// <returns></returns>
        private static Matrix<double> Lcoef17ToLcoef28(double[] T21, double[] T78, Matrix<double> Lcoef17)
        {
            //检查Lcoef17维度
            if (Lcoef17.RowCount != 12 || (Lcoef17.ColumnCount != 12)) return null;
            // Returns null unless Lcoef17 is 12×12. Rows other than 3, 7 and 11 are copied
            // unchanged.
            Matrix<double> Lcoef28 = MatrixBuilder.Dense(12, 12);
            for (int i = 0; i < 12; i++)
            {
                for (int j = 0; j < 12; j++) Lcoef28[i, j] = Lcoef17[i, j];
            }
            // Each offset row gains its three rotation rows weighted by T78. For example, T78 =
            // (0,0,d) adds d times row 2 to row 3.
            for (int j = 0; j < 12; j++)
            {
                Lcoef28[3, j] = Lcoef17[3, j] + Lcoef17[0, j] * T78[0] + Lcoef17[1, j] * T78[1] +
                                Lcoef17[2, j] * T78[2];
                Lcoef28[7, j] = Lcoef17[7, j] + Lcoef17[4, j] * T78[0] + Lcoef17[5, j] * T78[1] +
                                Lcoef17[6, j] * T78[2];
                Lcoef28[11, j] = Lcoef17[11, j] + Lcoef17[8, j] * T78[0] + Lcoef17[9, j] * T78[1] +
                                 Lcoef17[10, j] * T78[2];
            }
            // T21 is then added to column 8 of the three offset rows.
            Lcoef28[3, 8] += T21[0];
            Lcoef28[7, 8] += T21[1];
            Lcoef28[11, 8] += T21[2];
            return Lcoef28;
        }
        /// <summary>
        /// 角4用定位出发靠角求解误差大，外加工装安装必然存在误差，采集8个（cz0,bz0）姿态对应的机床角度值，主动加载到拟合基准平面，完成拟合增加拟合精度
        /// 由平面近似中心点到最小二乘拟合的直线 拟合得的圆的垂点距离即为所求
        /// 生成工具测高仪工具坐标系相对旋转基准的坐标关系矩阵
        /// </summary>
        /// <param name="DataAxisForT78"></param>
        /// <param name="dis"></param>
        /// <param name="Lcoef17"></param>
        /// <returns></returns>
        private static double[] GetT78(XYZABC DataAxisForT78, double dis, Matrix<double> Lcoef17)
        {
            // Solves T11·x + T12·y + T13·dis + T14 = 0 and the matching second-row equation for x
            // and y. For example, an identity rotation with T14 = 5 and T24 = -3 gives x = -5, y =
            // 3.
            Matrix<double> A78 = Axis5ToA17(DataAxisForT78, Lcoef17);
            double T11 = A78[0, 0], T12 = A78[0, 1], T13 = A78[0, 2], T14 = A78[0, 3], T21 = A78[1, 0],
                T22 = A78[1, 1], T23 = A78[1, 2], T24 = A78[1, 3];
            Matrix<double> pCoef2 = MatrixBuilder.Dense(2, 2);
            pCoef2[0, 0] = T11;
            pCoef2[0, 1] = T12;
            pCoef2[1, 0] = T21;
            pCoef2[1, 1] = T22;
            Vector<double> solb = pCoef2.Inverse() * VectorBuilder.DenseOfArray(new double[] { -T14 - T13 * dis, -T24 - T23 * dis });
            // The third component is dis itself, so the result is (x, y, dis).
            return new double[] { solb[0], solb[1], dis };
        }
        #endregion

    }
}
