/*
 * Keeps kinematic data for each station in the shared Stations_Param dictionary, keyed by station
 * ID, and plans tool trajectories from that data. The offset setters and axis locks rebuild a
 * station's Lcoef28 coefficient matrix, usually starting from its saved copy Lcoef28ParamSave, and
 * store the station back into the dictionary. Axis limits are stored and read per station and are
 * checked against trajectory points. RobotTrajectoryPlanningFunc validates the key points, sends
 * them to a curve generator chosen by machine type, curve type and distinct-point count, then
 * builds a trapezoidal velocity profile and writes motion data in the machine's coordinate form.
 * The centre finders sample random poses, convert them through the station's kinematics and fit a
 * centre point to the results.
 */
using MathNet.Numerics.Integration;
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
        /// Inverts a 4x4 rigid transform from its blocks: the upper-left 3x3 block is inverted and
        /// the new translation is -R⁻¹·t. For example, an identity rotation with t = (1,2,3) gives
        /// translation (-1,-2,-3). The block is inverted with a general Inverse rather than a
        /// transpose, so any invertible 3x3 block is accepted.
        /// </summary>
        static Matrix<double> SolveRTmatrixInverse(Matrix<double> Rt)
        {
            // Starting from a copy keeps Rt's fourth row unchanged, because only the top 3x4 block
            // is overwritten below.
            Matrix<double> Rt_inverse = MatrixCopy(Rt);
            Vector<double> RTVectorT = VectorBuilder.DenseOfArray(new double[] { Rt[0, 3], Rt[1, 3], Rt[2, 3] });
            Matrix<double> Rt_3d = MatrixBuilder.Dense(3, 3);
            Rt_3d[0, 0] = Rt[0, 0];
            Rt_3d[1, 0] = Rt[1, 0];
            Rt_3d[2, 0] = Rt[2, 0];

            Rt_3d[0, 1] = Rt[0, 1];
            Rt_3d[1, 1] = Rt[1, 1];
            Rt_3d[2, 1] = Rt[2, 1];

            Rt_3d[0, 2] = Rt[0, 2];
            Rt_3d[1, 2] = Rt[1, 2];
            Rt_3d[2, 2] = Rt[2, 2];
            Rt_3d = Rt_3d.Inverse();
            // The translation has to be computed from the inverted block, so this step must follow
            // the Inverse call.
            Vector<double> Tvec = -Rt_3d * RTVectorT;

            Rt_inverse[0, 0] = Rt_3d[0, 0];
            Rt_inverse[0, 1] = Rt_3d[0, 1];
            Rt_inverse[0, 2] = Rt_3d[0, 2];

            Rt_inverse[1, 0] = Rt_3d[1, 0];
            Rt_inverse[1, 1] = Rt_3d[1, 1];
            Rt_inverse[1, 2] = Rt_3d[1, 2];

            Rt_inverse[2, 0] = Rt_3d[2, 0];
            Rt_inverse[2, 1] = Rt_3d[2, 1];
            Rt_inverse[2, 2] = Rt_3d[2, 2];

            Rt_inverse[0, 3] = Tvec[0];
            Rt_inverse[1, 3] = Tvec[1];
            Rt_inverse[2, 3] = Tvec[2];
 
            return Rt_inverse;
        }

        /// <summary>
        /// 設定工作物偏移
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="offset">工作物偏移</param>
        public static ErrorCode WorkPiece_Offset(int stationID, double[] offset)
        {
            // The offset is multiplied below with 3-element vectors, so it must have exactly three
            // entries.
            Vector<double> raw_offset = VectorBuilder.DenseOfArray(offset);

            StationParam stationParam;
            if (Stations_Param.TryGetValue(stationID, out stationParam))
            {              
                // Nothing is recomputed when the offset equals the stored one, so Lcoef28 keeps
                // whatever it held before, including any axis lock applied since.
                if (new XYZ(offset) != stationParam.Workpiece_offset)
                {
                    // The rebuild always starts from the saved matrix, so the result depends only
                    // on Lcoef28ParamSave and this offset; setting a new offset replaces the old
                    // one instead of adding to it.
                    stationParam.Lcoef28 = MatrixCopy(stationParam.Lcoef28ParamSave);


                    // For each of the 12 columns j, rows 3, 7 and 11 each gain the dot product of
                    // the offset with saved rows 0–2, 4–6 and 8–10 of that column. For example, if
                    // saved rows 0–2 of column j are (1,0,0) and the offset is (5,0,0), row 3 of
                    // column j gains 5.
                    for (int j = 0; j < 12; j++)
                    {
                        stationParam.Lcoef28[3, j] += VectorBuilder.DenseOfArray(new double[]
                       {stationParam.Lcoef28ParamSave[0,j], stationParam.Lcoef28ParamSave[1,j],stationParam.Lcoef28ParamSave[2,j] })*raw_offset;
                        stationParam.Lcoef28[7, j] += VectorBuilder.DenseOfArray(new double[]
                       {stationParam.Lcoef28ParamSave[4,j], stationParam.Lcoef28ParamSave[5,j],stationParam.Lcoef28ParamSave[6,j] })*raw_offset;
                        stationParam.Lcoef28[11, j] += VectorBuilder.DenseOfArray(new double[]
                       {stationParam.Lcoef28ParamSave[8,j], stationParam.Lcoef28ParamSave[9,j],stationParam.Lcoef28ParamSave[10,j] })*raw_offset;
                        // Storing the new offset and writing the station back into the dictionary
                        // lets later lookups see the rebuilt matrix.
                        stationParam.Workpiece_offset = new XYZ(offset);
                        Stations_Param[stationID] = stationParam;
                    }                  
                }           
                return ErrorCode.Success;
            }
            return ErrorCode.StationIDNotExist;
        }

        /// <summary>
        /// 設定刀具偏移
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="offset">刀具偏移</param>
        public static ErrorCode Tool_PhyAxis_Offset(int stationID, double[] offset)
        {
            Vector<double> raw_offset = VectorBuilder.DenseOfArray(offset);

            StationParam stationParam;
            if (Stations_Param.TryGetValue(stationID, out stationParam))
            {
                // Whenever the station is found, Lcoef28 is reset to the saved matrix before the
                // offset is compared.
                stationParam.Lcoef28 = MatrixCopy(stationParam.Lcoef28ParamSave);
                if (new XYZ(offset) != stationParam.Tool_offset)
                {

                    // In each of rows 3, 7 and 11, column 8 gains the dot product of the offset
                    // with saved columns 9–11 of the same row. For example, if row 3 holds (0,0,1)
                    // in those columns and the offset is (0,0,50), entry [3,8] gains 50.
                    stationParam.Lcoef28[3, 8] += VectorBuilder.DenseOfArray(new double[]
                   {stationParam.Lcoef28ParamSave[3, 9],
                                        stationParam.Lcoef28ParamSave[3, 10],
                                        stationParam.Lcoef28ParamSave[3, 11] })*raw_offset;
                    stationParam.Lcoef28[7, 8] += VectorBuilder.DenseOfArray(new double[]
                   {stationParam.Lcoef28ParamSave[7, 9],
                    stationParam.Lcoef28ParamSave[7, 10],
                    stationParam.Lcoef28ParamSave[7, 11] })*raw_offset;
                    stationParam.Lcoef28[11, 8] += VectorBuilder.DenseOfArray(new double[]
                   {stationParam.Lcoef28ParamSave[11, 9],
                    stationParam.Lcoef28ParamSave[11, 10],
                    stationParam.Lcoef28ParamSave[11, 11] })*raw_offset;
                    // The station is written back only when the offset changed.
                    stationParam.Tool_offset = new XYZ(offset);
                    Stations_Param[stationID] = stationParam;                  
                }
                return ErrorCode.Success;
            }
            return ErrorCode.StationIDNotExist;
        }

        /// <summary>
        /// 設定機台運動軸最大和最小限制
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="axis">指定機台運動軸</param>
        /// <param name="max_pos">軸最大值</param>
        /// <param name="min_pos">軸最小值</param>
        public static ErrorCode Set_Axis_Limit(int stationID,Axis axis, double max_pos, double min_pos)
        {
            StationParam stationParam;
            // A new ID creates the station; a known one gets the limit set and stored back.
            if (!Stations_Param.TryGetValue(stationID, out stationParam))
            {
                // An unknown station ID is created here, with only this one axis limit set.
                StationParam temp = new StationParam();
                // The two limits are stored as given; nothing checks that min_pos is not greater
                // than max_pos.
                temp.axisLimit.SetAxisMin(axis,min_pos);
                temp.axisLimit.SetAxisMax(axis,max_pos);
                Stations_Param.Add(stationID, temp);
            }

            else
            {
                stationParam.axisLimit.SetAxisMin(axis, min_pos);
                stationParam.axisLimit.SetAxisMax(axis, max_pos);
                Stations_Param[stationID] = stationParam;
            }
            // Every call succeeds, whether it created the station or updated an existing one.
            return ErrorCode.Success;
        }

        /// <summary>
        /// 取得機台運動軸最大和最小限制
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="axis">指定機台運動軸</param>
        /// <param name="min_and_max_pos">最小和最大值</param>
        public static ErrorCode Get_Axis_Limit(int stationID, Axis axis, ref double[] min_and_max_pos)
        {
            // The array is replaced before the lookup, so when the station is missing the caller
            // receives [0, 0] together with StationIDNotExist.
            min_and_max_pos = new double[2];
            StationParam stationParam;
            if (Stations_Param.TryGetValue(stationID, out stationParam))
            {
                // Index 0 holds the minimum and index 1 the maximum. ValueLimit_check relies on
                // this order.
                min_and_max_pos = new double[]
                {stationParam.axisLimit.GetAxisMin(axis),stationParam.axisLimit.GetAxisMax(axis)};
                return ErrorCode.Success;
            }
            return ErrorCode.StationIDNotExist;
        }

        /// <summary>
        /// 鎖一個旋轉軸A，直軸機台專用
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="th_A">角度</param>
        public static ErrorCode Lock_RotAxis_A(int stationID, double th_A)
        {
            StationParam stationParam;
            if (Stations_Param.TryGetValue(stationID, out stationParam))
            {
                // The angle arrives in degrees and is converted to radians for Math.Sin and
                // Math.Cos.
                th_A = th_A * Math.PI / 180.0;
                // Unlike Lock_RotAxis_AC, this starts from the current Lcoef28, so offsets and
                // earlier locks already applied are kept.
                Matrix<double> coef_temp = MatrixCopy(stationParam.Lcoef28);

                for (int i = 0; i < 12; i++)
                {
                    // Columns 0–7 are paired with sinA, cosA, sinC, cosC and their four products,
                    // as in Lock_RotAxis_AC, and column 8 is the constant. With A fixed, the
                    // sinA·sinC and cosA·sinC terms merge into the sinC column 2, the two cosC
                    // products merge into column 3, and sinA and cosA merge into the constant. For
                    // example, at 90°, column 2 gains column 4.
                    coef_temp[i, 2] += coef_temp[i, 4] * Math.Sin(th_A) + coef_temp[i, 6] * Math.Cos(th_A);
                    coef_temp[i, 3] += coef_temp[i, 5] * Math.Sin(th_A) + coef_temp[i, 7] * Math.Cos(th_A);
                    coef_temp[i, 8] += coef_temp[i, 0] * Math.Sin(th_A) + coef_temp[i, 1] * Math.Cos(th_A);

                    // The A-dependent columns are cleared after they are folded in, so their terms
                    // are not counted twice.
                    coef_temp[i, 0] = 0.0;
                    coef_temp[i, 1] = 0.0;

                    coef_temp[i, 4] = 0.0;
                    coef_temp[i, 5] = 0.0;

                    coef_temp[i, 6] = 0.0;
                    coef_temp[i, 7] = 0.0;
                }

                // The locked matrix replaces Lcoef28, and the station is written back to the
                // dictionary.
                stationParam.Lcoef28 = MatrixCopy(coef_temp);
                Stations_Param[stationID] = stationParam;
                return ErrorCode.Success;
            }
            return ErrorCode.StationIDNotExist;
        }

        /// <summary>
        /// 鎖兩個旋轉軸AC，直軸機台專用
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="thetaA">A軸角度</param>
        /// <param name="thetaC">C軸角度</param>
        public static ErrorCode Lock_RotAxis_AC(int stationID,
            double thetaA, double thetaC)
        {
            StationParam stationParam;
            if (Stations_Param.TryGetValue(stationID, out stationParam))
            {
                thetaA = thetaA * Math.PI / 180.0;
                thetaC = thetaC * Math.PI / 180.0;
                // This starts from Lcoef28ParamSave, so workpiece offsets, tool offsets and
                // earlier locks held in Lcoef28 are dropped.
                Matrix<double> coef_temp = MatrixCopy(stationParam.Lcoef28ParamSave);

                // The term order here fixes the meaning of columns 0–7 for every row.
                Vector<double> copefficient_base = VectorBuilder.DenseOfArray(new double[]
                {Math.Sin(thetaA),
                    Math.Cos(thetaA),
                    Math.Sin(thetaC),
                    Math.Cos(thetaC),
                    Math.Sin(thetaA)*Math.Sin(thetaC),
                    Math.Sin(thetaA)*Math.Cos(thetaC),
                    Math.Cos(thetaA)*Math.Sin(thetaC),
                    Math.Cos(thetaA)*Math.Cos(thetaC)
                });

                Vector<double> coef_temp_t = VectorBuilder.Dense(8);
                // Each of the 12 rows has its first 8 coefficients dotted with the term vector,
                // added to constant column 8 and then cleared. For example, with A = C = 0 the
                // terms are [0,1,0,1,0,0,0,1], so column 8 gains columns 1 + 3 + 7.
                for (int i = 0; i < 12; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        // Each value is copied out before it is zeroed; otherwise the dot product
                        // below would see zeros.
                        coef_temp_t[j] = coef_temp[i, j];
                        coef_temp[i, j] = 0.0;
                    }
                    coef_temp[i, 8] += coef_temp_t * copefficient_base;
                }

                stationParam.Lcoef28 = MatrixCopy(coef_temp);
                Stations_Param[stationID] = stationParam;
                return ErrorCode.Success;
            }
            return ErrorCode.StationIDNotExist;
        }

        /// <summary>
        /// 碰撞檢查
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="motionData">連續性軌跡點</param>
        static bool ValueLimit_check(int stationID, List<XYZABC> motionData)
        {
            // The limits are read through Get_Axis_Limit and its return code is ignored. For an
            // unknown station every limit is therefore [0, 0], and any nonzero coordinate fails.
            double[] lim_temp_X = null; double[] lim_temp_Y = null; double[] lim_temp_Z = null;
            double[] lim_temp_A = null; double[] lim_temp_B = null; double[] lim_temp_C = null;
            Get_Axis_Limit(stationID, Axis.X, ref lim_temp_X);
            Get_Axis_Limit(stationID, Axis.Y, ref lim_temp_Y);
            Get_Axis_Limit(stationID, Axis.Z, ref lim_temp_Z);
            Get_Axis_Limit(stationID, Axis.A, ref lim_temp_A);
            Get_Axis_Limit(stationID, Axis.B, ref lim_temp_B);
            Get_Axis_Limit(stationID, Axis.C, ref lim_temp_C);
            // Bounds are inclusive and checked in the order X, Y, Z, A, B, C. The first point
            // outside a limit returns false, and an empty list returns true.
            foreach (var item in motionData)
            {
                if (item.X < lim_temp_X[0] || item.X > lim_temp_X[1])
                    return false;
                if (item.Y < lim_temp_Y[0] || item.Y > lim_temp_Y[1])
                    return false;
                if (item.Z < lim_temp_Z[0] || item.Z > lim_temp_Z[1])
                    return false;
                if (item.A < lim_temp_A[0] || item.A > lim_temp_A[1])
                    return false;
                if (item.B < lim_temp_B[0] || item.B > lim_temp_B[1])
                    return false;
                if (item.C < lim_temp_C[0] || item.C > lim_temp_C[1])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 求直軸機台C軸中心點
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="num">樣本點數量</param>
        public static XYZABC TheCenterOfAxisC(int stationID, int num = 100)
        {
            // Random is unseeded, so every call samples different poses. The start position has
            // whole-number X, Y and Z from 0 to 19.
            Random Rnd = new Random();
            var data = new XYZABC(Rnd.Next(20), Rnd.Next(20), Rnd.Next(20), 0, 0, 0, 0);
            var pnt = new XYZABC[num];
            var res = new XYZABC();
            for (int i = 0; i < num; i++)
            {
                // Only C changes between samples, taking whole degrees from 0 to 359. Each pose is
                // converted by PosAngToAxis5Dot, and the converted point is kept.
                data.C = Rnd.Next(360);
                PosAngToAxis5Dot(stationID, data, ref res, data);
                pnt[i] = res;
            }
            // The converted X, Y and Z values form an N×3 matrix for Fitting. Its first three
            // results are read as a centre point, and the sigma output is not used.
            var mat = MatrixBuilder.Dense(pnt.Length, 3);
            for (int i = 0; i < pnt.Length; i++)
            {
                mat[i, 0] = pnt[i].X;
                mat[i, 1] = pnt[i].Y;
                mat[i, 2] = pnt[i].Z;
            }
            double[] sigma = new double[1];
            var par = Fitting(mat, pnt.Length, ref sigma);
            res = new XYZABC(par[0], par[1], par[2], 0, 0, 0, 0);
            // The first fitted centre is converted back with Axis5ToPosAngDot into data, which
            // becomes the start position for a second round of samples and a second fit.
            Axis5ToPosAngDot(stationID, res, ref data);
            for (int i = 0; i < num; i++)
            {
                data.C = Rnd.Next(360);
                PosAngToAxis5Dot(stationID, data, ref res, data);
                pnt[i] = res;
            }
            mat = MatrixBuilder.Dense(pnt.Length, 3);
            for (int i = 0; i < pnt.Length; i++)
            {
                mat[i, 0] = pnt[i].X;
                mat[i, 1] = pnt[i].Y;
                mat[i, 2] = pnt[i].Z;
            }
            sigma = new double[1];
            par = Fitting(mat, pnt.Length, ref sigma);
            // The converted zero pose supplies the returned Z, while X and Y come from the second
            // fit.
            XYZABC origin = new XYZABC();
            PosAngToAxis5Dot(stationID, XYZABC.Zero, ref origin, XYZABC.Zero);
            return new XYZABC(par[0], par[1], origin.Z, 0, 0, 0, 0);
        }

        /// <summary>
        /// 求直軸機台B軸中心點
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="num">樣本點數量</param>
        public static XYZABC TheCenterOfAxisB(int stationID, int num = 100)
        {
            Random Rnd = new Random();
            var data = new XYZABC(Rnd.Next(20), Rnd.Next(20), Rnd.Next(20), 0, 0, 0, 0);
            var pnt = new XYZABC[num];
            var res = new XYZABC();
            for (int i = 0; i < num; i++)
            {
                // Only B varies, taking whole degrees from -90 to 89.
                data.B = Rnd.Next(180) - 90;
                PosAngToAxis5Dot(stationID, data, ref res, data);
                pnt[i] = res;
            }
            var mat = MatrixBuilder.Dense(pnt.Length, 3);
            for (int i = 0; i < pnt.Length; i++)
            {
                mat[i, 0] = pnt[i].X;
                mat[i, 1] = pnt[i].Y;
                mat[i, 2] = pnt[i].Z;
            }
            double[] sigma = new double[1];
            var par = Fitting(mat, pnt.Length, ref sigma);
            res = new XYZABC(par[0], par[1], par[2], 0, 0, 0, 0);
            Axis5ToPosAngDot(stationID, res, ref data);
            // Only one fitting round is used here, and all three returned coordinates come from
            // it.
            return new XYZABC(par[0], par[1], par[2], 0, 0, 0, 0);
        }

        /// <summary>
        /// Z軸逆運動學，給定一旋轉軸角度，運行p走到最近的Z平面
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="startp">Z軸起始點</param>
        /// <param name="length">長度</param>
        public static XYZABC AxisZ_Raise(int stationID, XYZABC startp, double length)
        {
            // The direction comes from B and from C turned by 270° (mod 360). Because % keeps the
            // sign in C#, a negative C can still give a negative angle. When B is 0 the direction
            // is (0,0,1), so the point moves straight along Z by length.
            var dir = PosAng2PosDir(new double[] { startp.B, (startp.C + 270) % 360 });
            return startp + dir * length;
        }

        /// <summary>
        /// Z軸逆運動學，給定一旋轉軸角度，運行p走到給定的Z平面
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="startp">Z軸起始點</param>
        /// <param name="coorZ">Z軸目標位置</param>
        public static XYZABC AxisZ_ArriveTo(int stationID, XYZABC startp, double coorZ)
        {
            var dir = PosAng2PosDir(new double[] { startp.B, (startp.C + 270) % 360 });
            // The point advances in fixed steps of 0.1 along a direction that never changes. The
            // loop has no iteration cap and ends only through one of the two tests below.
            double step = 0.1;
            while (true)
            {
                startp += dir * step;
                XYZABC temp = new XYZABC();
                // Each step is converted to machine axes, and the converted Z is the value
                // compared with the target.
                PosAngToAxis5Dot(stationID, startp, ref temp, startp);
                // The loop stops once the converted Z is within one step of coorZ.
                if (Math.Abs(temp.Z - coorZ) < step)
                    break;
                // If the converted Z moves more than 100 away from the target, for example when
                // the target lies behind the direction of travel, the target Z is set directly and
                // converted back with Axis5ToPosAngDot.
                if (Math.Abs(temp.Z - coorZ) > 100) // 迭代不收斂
                {
                    temp.Z = coorZ;
                    Axis5ToPosAngDot(stationID, temp, ref startp);
                    break;
                }
            }
            return startp;
        }

        /// <summary>
        /// 姿態角轉工具方向向量
        /// </summary>
        static XYZABC PosAng2PosDir(double[] posAng)
        {
            // Angles are in degrees: posAng[0] is the tilt from Z and posAng[1] turns the tilt in
            // the XY plane. The result is a unit vector. For example, (90, 0) gives (0, -1, 0),
            // because the y term is negated on return.
            double xDir = Math.Sin(posAng[0] * Math.PI / 180.0) * Math.Sin(posAng[1] * Math.PI / 180.0);
            double yDir = Math.Sin(posAng[0] * Math.PI / 180.0) * Math.Cos(posAng[1] * Math.PI / 180.0);
            double zDir = Math.Cos(posAng[0] * Math.PI / 180.0);
            return new XYZABC(xDir, -yDir, zDir);
        }

        /// <summary>
        /// 軌跡生成
        /// </summary>
        /// <param name="stationID">工位號</param>
        /// <param name="input">連續性軌跡輸入參數設定</param>
        /// <param name="output">連續性軌跡輸出資料</param>
        /// <param name="type">機台類型</param>
        public static ErrorCode RobotTrajectoryPlanningFunc(int stationID, InputParam input, OutputParam output, MachineType type)
        {
            // A step length of zero or less is rejected before any station or point is examined.
            if (input.deta <= 0)
                return ErrorCode.ParameterSettingsInvalid;

            #region 尋找重複點

            bool[] delete;
            int numOfValidMotionData;
            XYZ[] motionData;
            List<XYZ> outputMotionData;
            List<XYZ> outputMotionDataVel;

            #endregion 尋找重複點

            // The 5-axis branch returns from one of its curve cases. A curveType that matches none
            // of them falls through to the general path below.
            if (type == MachineType._5AxisAC || type == MachineType._5AxisBC)
            {
                #region 取得極限

                double[] lim_temp_B = new double[2];

                StationParam stationParam;
                if (!Stations_Param.TryGetValue(stationID, out stationParam))
                    return ErrorCode.StationIDNotExist;
                if (!(Get_Axis_Limit(stationID, Axis.B, ref lim_temp_B) == ErrorCode.Success))
                    return ErrorCode.LimitNotSet;
                #endregion axis.B_limit
                double limit_Moving_B = 1.0;
                // The magnitudes of the B limits are compared. When |min| is larger, key points
                // with positive B are mirrored; when |max| is larger, negative B points are
                // mirrored; equal magnitudes change nothing. For example, with limits [-100, 30],
                // the point B=20, C=300 becomes B=-20, C=120. Mirrored points get 0 for A and for
                // the last component.
                if (Math.Abs(lim_temp_B[0]) > limit_Moving_B * Math.Abs(lim_temp_B[1]))//偏B+加工座標系的體現
                {
                    for (int i = 0; i < input.keyPoints.Count; i++)
                        if (input.keyPoints[i].B > 0.0)
                        {
                            var BB = -input.keyPoints[i].B;
                            var CC = (input.keyPoints[i].C + 180) % 360;
                            input.keyPoints[i] = new XYZABC(input.keyPoints[i].X,
                                input.keyPoints[i].Y,
                                input.keyPoints[i].Z,
                                0.0,
                                BB,
                                CC,
                                0.0);
                        }
                }
                else if (Math.Abs(lim_temp_B[0]) < limit_Moving_B * Math.Abs(lim_temp_B[1]))//偏B-
                {
                    for (int i = 0; i < input.keyPoints.Count; i++)
                        if (input.keyPoints[i].B < 0.0)
                        {
                            var BB = -input.keyPoints[i].B;
                            var CC = (input.keyPoints[i].C + 180) % 360;
                            input.keyPoints[i] = new XYZABC(input.keyPoints[i].X,
                                input.keyPoints[i].Y,
                                input.keyPoints[i].Z,
                                0.0,
                                BB,
                                CC,
                                0.0);
                        }
                }
                // The station ID is copied into input because downstream planners such as
                // PositionIntpl read it from there.
                input.stationID = stationID;
                var keypoints5axis = new List<XYZABC>();
                foreach (var item in input.keyPoints)
                    keypoints5axis.Add(item * InverseAxis);
                input.center *= new XY(InverseAxis.X, InverseAxis.Y);
                input.keyPoints = keypoints5axis;
                // The return of FindRepeatNeighbor is used later in this method as the count of
                // distinct points, so mode 2 means two and mode 3 means three.
                delete = new bool[input.keyPoints.Count];
                if (input.curveType == PathIntplCurveType.PathIntpl)
                {
                    int mode = FindRepeatNeighbor(input.keyPoints.ToArray(), ref delete);
                    // Two distinct points whose first and last positions lie within one step of
                    // each other are treated as a change of orientation only and planned by
                    // PositionIntpl.
                    if (mode == 2 && (keypoints5axis[0].ToXYZ() - keypoints5axis.Last().ToXYZ()).Norm(2) < input.deta)
                        return PositionIntpl(input, ref output);
                    if (mode == 2)
                    {
                        return StraightTrajectoryOf5Axis(input, ref output);
                    }
                    else if (mode == 3)
                    {
                        return CircleTrajectoryOf5Axis(input, ref output);
                    }
                    else
                    {
                        return SplineTrajectoryOf5Axis(input, ref output);
                    }

                }
                else if (input.curveType == PathIntplCurveType.Helix)
                {
                    return HelixTrajectoryOf5Axis(input, ref output);
                }
                else if (input.curveType == PathIntplCurveType.Evolvent ||
                    input.curveType == PathIntplCurveType.Evolvent_Close)
                {
                    return EvolventTrajectoryOf5Axis(input, ref output);
                }
                else if (input.curveType == PathIntplCurveType.CircleFitting)
                {
                    return FittingCircleTrajectoryOf5Axis(input, ref output);
                }
            }
            else if (type == MachineType._3AxisRotate)//極座標機
            {
                // The polar machine's key points and centre are converted to Cartesian here;
                // ConvertToPolar reverses this after planning.
                input.keyPoints = PolarToCart(input.keyPoints);
                List<XYZABC> box = new List<XYZABC> { input.center.ToXYZABC() };
                input.center = new XY(
                    (PolarToCart(box))[0].X,
                    (PolarToCart(box))[0].Y);
            }

            delete = new bool[input.keyPoints.Count];
            // Repeats are detected on X, Y and Z only, so points that differ only in angle count
            // as duplicates.
            numOfValidMotionData = FindRepeatNeighbor(ConvertToXYZ(input.keyPoints.ToArray()), ref delete);
            // A helix or evolvent is defined by its centre, so a single distinct point is enough
            // for it.
            if ((input.curveType == PathIntplCurveType.Helix ||
                input.curveType == PathIntplCurveType.Evolvent ||
                input.curveType == PathIntplCurveType.Evolvent_Close) && numOfValidMotionData == 1)
            {
                // The centre takes the point's own Z, so this measures distance in the XY plane
                // only.
                if ((input.keyPoints[0].ToXYZ() - new XYZ(input.center.X, input.center.Y, input.keyPoints[0].Z)).Norm(2)
                    < MathHelper.epsilon) //點到中心距離小於極限值時無法構成螺旋
                    return ErrorCode.NotEnoughPoints;
                // Two points are declared valid here so the count check below passes; a single
                // key point is taken as both start and end.
                if (input.keyPoints.Count == 1)
                {
                    // A single key point is doubled and delete is resized to match. With several
                    // key points that are all equal, delete keeps its length and only its first
                    // two flags are cleared.
                    input.keyPoints = new List<XYZABC> { input.keyPoints[0], input.keyPoints[0] };
                    delete = new bool[2];
                }
                numOfValidMotionData = 2;
                delete[0] = false;
                delete[1] = false;
            }
            // Any other single-point case is rejected.
            if (numOfValidMotionData == 1)
            {
                return ErrorCode.NotEnoughPoints;
            }
            int count = 0;

            #region 將無重複點之keyPoints存至motionData

            // Only points not flagged as repeats are copied, in their original order, so count
            // ends at numOfValidMotionData.
            motionData = new XYZ[numOfValidMotionData];
            for (int i = 0; i < input.keyPoints.Count; i++)
            {
                if (!delete[i])
                {
                    motionData[count] = input.keyPoints[i].ToXYZ();
                    count++;
                }
            }
            #endregion  motionData
            outputMotionData = new List<XYZ>();
            outputMotionDataVel = new List<XYZ>();

            #region 呼叫模組

            // Any exception from a curve generator is reported as ParameterSettingsInvalid.
            try
            {
                if (input.curveType == PathIntplCurveType.PathIntpl)
                {
                    // Two points give a straight line and three give a circle through them unless
                    // they are collinear. Four or more give a cardinal spline, called with 0.5 as
                    // its last argument.
                    if (numOfValidMotionData == 2)
                    {
                        GetStraightCurve(motionData, input.deta, outputMotionData, outputMotionDataVel);
                    }
                    else if (numOfValidMotionData == 3)
                    {
                        var v1 = VectorBuilder.DenseOfArray(new double[] { motionData[1].X - motionData[0].X,
                    motionData[1].Y - motionData[0].Y, motionData[1].Z - motionData[0].Z });
                        var v2 = VectorBuilder.DenseOfArray(new double[] { motionData[2].X - motionData[1].X,
                    motionData[2].Y - motionData[1].Y, motionData[2].Z - motionData[1].Z });
                        // When the three points are collinear, as judged by a cross product under
                        // 1e-5, no circle exists and a straight line from the first point to the
                        // third is used; a third point back on the first leaves no line.
                        if (VectorCross(v1, v2, 3).Norm(2) < 1e-5)
                        {
                            if (GetStraightCurve(new XYZ[] { motionData[0], motionData[2] }, input.deta, outputMotionData, outputMotionDataVel) != 1)
                                return ErrorCode.NotEnoughPoints;
                        }
                        else
                        {
                            GetCircleCurve(motionData, numOfValidMotionData, input.deta, outputMotionData, 0, outputMotionDataVel);
                        }
                    }
                    else
                    {
                        GetCardinalSplineCurve(motionData, input.deta, outputMotionData, outputMotionDataVel, 0.5);
                    }
                }
                else if (input.curveType == PathIntplCurveType.CircleFitting)
                {
                    // Circle fitting receives every distinct point, whatever their number.
                    GetCircleFittingCurve(motionData, numOfValidMotionData, input.deta, outputMotionData, outputMotionDataVel);
                }
                else if (input.curveType == PathIntplCurveType.Helix)//螺旋
                {
                    // The helix is defined by the XY centre, the number of turns, the turning
                    // direction and the normal vector, and it starts from the distinct points.
                    GetHelixCurve(
                        motionData,
                        input.center.ToXYZ(),
                        numOfValidMotionData,
                        input.deta,
                        outputMotionData,
                        input.numOfTurns,
                        outputMotionDataVel,
                        input.rotationDirection, input.normal.ToArray());
                }
                else if (input.curveType == PathIntplCurveType.Evolvent ||
                    input.curveType == PathIntplCurveType.Evolvent_Close)//漸開線
                {
                    // Evolvent and Evolvent_Close share one generator; the boolean argument tells
                    // it which of the two to build.
                    GetEvolventCurve
                        (
                        motionData,
                        input.center.ToXYZ(),
                        numOfValidMotionData,
                        input.deta,
                        outputMotionData, input.numOfTurns,
                        outputMotionDataVel,
                        input.rotationDirection,
                        input.curveType == PathIntplCurveType.Evolvent_Close, input.normal.ToArray()
                        );
                }
            }
            catch
            {
                return ErrorCode.ParameterSettingsInvalid;
            }
            #endregion calling modules

            #region Velocity

            // The length of each segment between consecutive output points is stored, and the
            // lengths are also summed into the path length that drives the velocity profile.
            GetDVTpara getDVTpara = new GetDVTpara(0, 0, 0.0);
            double lengthTemp = 0;
            int count_temp = outputMotionData.Count();
            for (int i = 1; i < count_temp; i++)
            {
                getDVTpara.lengthBetweenPoints.Add(LengthBetween2Points(outputMotionData[i], outputMotionData[i - 1]));
                lengthTemp += LengthBetween2Points(outputMotionData[i], outputMotionData[i - 1]);
            }
            getDVTpara.Modify(count_temp, lengthTemp);

            DisVelTime[] dvt = new DisVelTime[1];
            // Trapezoidal replaces dvt through ref. The loops below index it once per output
            // point, so it must hold count_temp entries; any error code it returns is passed
            // straight back.
            ErrorCode returnVal = Trapezoidal(ref dvt, default, input.velParam, getDVTpara.lengthBetweenPoints, lengthTemp, count_temp);
            if (ErrorCode.Success != returnVal)
                return returnVal;
            output.length = lengthTemp;
            // The total time is the time of the last profile point.
            output.time = dvt[count_temp - 1].time;
            // Control points are computed only when at least one is supplied; output.controlPoints
            // receives the list either way.
            if (input.controlPointsInput.Count() >= 1)
                CalculateControlPoints(ref input.controlPointsInput, dvt, output.length, output.time);
            output.controlPoints = input.controlPointsInput;
            // For 3-axis machines the rotary components are 0, and the last component carries the
            // planned velocity at each point.
            if (type == MachineType._3Axis)
            {
                for (int i = 0; i < count_temp; i++)
                    output.motionData.Add(new XYZABC(outputMotionData[i].X, outputMotionData[i].Y, outputMotionData[i].Z, 0.0, 0.0, 0.0, dvt[i].vel));
            }
            else if (type == MachineType._4Axis)
            {
                // Dir is assigned before ConvertToXYZC and FeedratePlanning4Axis run.
                Dir = input.rotationDirection;
                var motionData_C = ConvertToXYZC(outputMotionData.ToArray(), input.ToolLengthAndStartAngle,
                    outputMotionDataVel, input.RotateAxisConnectWith);
                output.motionData = FeedratePlanning4Axis(dvt, count_temp, motionData_C, input.velParam.startVel);
            }
            else if (type == MachineType._3AxisRotate)
            {
                for (int i = 0; i < count_temp; i++)
                    output.motionData.Add(new XYZABC(outputMotionData[i].X, outputMotionData[i].Y, outputMotionData[i].Z, 0.0, 0.0, 0.0, dvt[i].vel));
                // The polar machine's points go back from Cartesian to polar, reversing
                // PolarToCart.
                output.motionData = ConvertToPolar(output.motionData);
            }
            return ErrorCode.Success;
            #endregion velocity profile
        }

        /// <summary>
        /// The angle components are dropped, leaving one X, Y and Z point for each input.
        /// </summary>
        static XYZ[] ConvertToXYZ(XYZABC[] input)
        {
            XYZ[] output = new XYZ[input.Length];
            for (int i = 0; i < input.Length; i++)
                output[i] = input[i].ToXYZ();
            return output;
        }

        /// <summary>
        /// 加工系純姿態插補功能
        /// </summary>
        /// <param name="input">連續性軌跡輸入參數設定</param>
        /// <param name="output">連續性軌跡輸出資料</param>
        public static ErrorCode PositionIntpl(InputParam input, ref OutputParam output)
        {
            // Positions stay fixed at the first point of each consecutive key-point pair, and only
            // the orientation is interpolated between the two points.
            DisVelTime[] dvt = new DisVelTime[1];
            GetDVTpara getDVTpara = new GetDVTpara(0, 0, 0.0);
            List<XYZABC> motionData = new List<XYZABC>();
            for (int j = 0; j < input.keyPoints.Count - 1; j++)
            {
                XYZABC origin = new XYZABC(input.keyPoints[j].X, input.keyPoints[j].Y, input.keyPoints[j].Z, 0, 0, 0, 0);

                // The Euler angles are passed in C, B, A order for both ends of the pair.
                Quaternion q1 = EulerToQuaterion(input.keyPoints[j].C, input.keyPoints[j].B, input.keyPoints[j].A);
                Quaternion q2 = EulerToQuaterion(input.keyPoints[j + 1].C, input.keyPoints[j + 1].B, input.keyPoints[j + 1].A);
                // A dot product within Epsilon of ±1 is snapped to exactly ±1, so that rounding
                // just beyond that range does not make Math.Acos return NaN.
                double dot = Quaternion.DotProduct(q1, q2);
                if (Math.Abs(dot - 1.0) < MathHelper.Epsilon)
                    dot = 1.0;
                else if (Math.Abs(dot + 1.0) < MathHelper.Epsilon)
                    dot = -1.0;
                double theta = Math.Acos(dot) * 180.0 / Math.PI;
                // The sample count comes from the angle divided by the step in degrees, rounded
                // down, plus 1. For example, 10° with deta_deg = 3 gives floor(3.33) + 1 = 4.
                int num = (int)Math.Floor(theta / input.deta_deg) + 1;
                List<Quaternion> slerp = Quaternion.Slerp(q1, q2, num);
                foreach (Quaternion quaternion in slerp)
                {
                    double[] eulerAngle = QuaterionToEuler(quaternion);
                    // Euler entry 1 becomes B and entry 0 becomes C, both converted from radians
                    // to degrees; A is set to 0.
                    motionData.Add(origin + new XYZABC(0.0, 0.0, 0.0, 0.0, eulerAngle[1], eulerAngle[0], 0.0) / Math.PI * 180.0);
                    // Each sample adds its angle in degrees from the previous sample as a segment
                    // length. A sample equal to the previous one adds none, and q1 then moves on
                    // to the current sample.
                    if (q1 != quaternion)
                        getDVTpara.lengthBetweenPoints.Add((Math.Acos(Quaternion.DotProduct(q1, quaternion))) * 180 / Math.PI);
                    q1 = quaternion;
                }
                // Each pair's sample count and angle extend the totals that Trapezoidal reads
                // below.
                getDVTpara.Modify(slerp.Count, theta);
            }
            // The profile uses the angular velocity parameters, so its lengths and speeds are in
            // degrees.
            ErrorCode returnVal = Trapezoidal(ref dvt, default, input.angVelParam, getDVTpara.lengthBetweenPoints, getDVTpara.length, getDVTpara.indexOfEnd - getDVTpara.indexOfStart);
            if (returnVal != ErrorCode.Success)
                return returnVal;
            // Control points are computed with a path length of 0, because the tool does not
            // travel; unlike the main planner, this call is not guarded by a count check.
            CalculateControlPoints(ref input.controlPointsInput, dvt, 0, dvt.Last().time);
            output.controlPoints = input.controlPointsInput;
            // The interpolated poses are converted with the station's kinematics into
            // output.motionData, and FeedratePlanning then applies the profile to those converted
            // points.
            returnVal = ConvertToMotionData(input.stationID, motionData, output.motionData, input.baseValue);
            if (returnVal != ErrorCode.Success)
                return returnVal;
            FeedratePlanning(dvt, output.motionData, input.angVelParam.startVel);
            output.time = dvt.Last().time;
            output.length = 0.0;
            return ErrorCode.Success;
        }

        /// <summary>
        /// 公用副程式，回傳兩點在XY平面上的歐幾里得距離
        /// </summary>
        /// <param name="p1">第一個點</param>
        /// <param name="p2">第二個點</param>
        public static double GetDistance(Vector<double> p1, Vector<double> p2)
        {
            // Only the first two entries are used, so any Z value is ignored and each vector needs
            // at least two entries. For example, (0,0,5) and (3,4,9) are 5 apart.
            return Math.Sqrt((p1[0] - p2[0]) * (p1[0] - p2[0]) + (p1[1] - p2[1]) * (p1[1] - p2[1]));
        }
    }
}
