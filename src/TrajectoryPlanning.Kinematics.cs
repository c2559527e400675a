/*
 * Implements the kinematics of a five-axis stage driven by a 12×12 coefficient matrix, plus the
 * binary files that hold those coefficients. GetFuncValueFromAxis5 turns an axis reading into 12
 * basis values: sines and cosines of B and C, their products, a constant 1, and X, Y, Z. Each of
 * the 12 upper entries of a 4×4 homogeneous matrix is the dot product of that basis with one
 * coefficient row. The forward path (Axis5ToPosAngDot) builds this matrix, inverts it for the
 * position and recovers B and C iteratively through SolveAxis5BC and DeRTmatrix. The reverse path
 * (PosAngToAxis5Dot) chooses a B sign from the axis limits, solves B and C the same way, then
 * solves X, Y, Z linearly. ReadData loads coefficients into the shared static Lcoef17ParamSave,
 * and plane fitting and angle-extraction helpers sit alongside.
 */
using System;
using System.Linq;
using System.IO;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;


namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {

        /// <summary>
        /// Builds a three-value offset from a camera reading and a tool reading of the same axes. X
        /// and Y are the negated difference of the two readings mapped by Xs2X0_Lcoef. Z comes from
        /// the tool pose: the A17 matrix is extended by a translation built from T78, inverted, and
        /// its Z translation is negated.
        /// </summary>
        private static double[] GetT21(XYZABC DataAxisForT21_camera, XYZABC DataAxisForT21_tool, double[] T78, Matrix<double> Lcoef17)
        {

            XYZABC P0_ST7 = Xs2X0_Lcoef(DataAxisForT21_camera, Lcoef17);
            XYZABC P0_ST8 = Xs2X0_Lcoef(DataAxisForT21_tool, Lcoef17);
            // Uses the XYZABC subtraction operator, so camera minus tool is negated again when T21
            // is built.
            XYZABC T21_XY = P0_ST7 - P0_ST8;


            Matrix<double> A18 = Axis5ToA17(DataAxisForT21_tool, Lcoef17) * TranslationMatrix(new XYZ(T78));
            Matrix<double> Inv_A18 = A18.Inverse();
            // Entry [2,3] of the inverted 4×4 matrix is the Z component of its translation column.
            double offset = -Inv_A18[2, 3];

            double[] T21 = new double[] { -T21_XY.X, -T21_XY.Y, offset };

            return T21;
        }


        // XsからX0をの算出を行う、レーザトラッカー不要
        private static XYZABC Xs2X0_Lcoef(XYZABC DeepData, Matrix<double> Lcoef)
        {
            // Maps one reading linearly using only the coefficients that multiply X, Y and Z in
            // the translation rows (rows 3, 7, 11, columns 9–11), negated. Trig terms, the
            // constant term and the input's A, B, C do not enter the result.
            Matrix<double> xsMat = MatrixBuilder.Dense(1, 3);
            Matrix<double> lcoefMat = MatrixBuilder.Dense(3, 3);
            xsMat[0, 0] = DeepData.X;
            xsMat[0, 1] = DeepData.Y;
            xsMat[0, 2] = DeepData.Z;

            // i runs over 3, 7 and 11, so i / 4 gives target rows 0, 1 and 2. For example, i = 7
            // and j = 10 copies -Lcoef[7,10] into lcoefMat[1,1].
            for (int i = 3; i < 12; i += 4)
            {
                for (int j = 9; j < 12; j++)
                {
                    lcoefMat[i / 4, j - 9] = -Lcoef[i, j];
                }
            }

            // The point is used as a column vector and the product is transposed back into a 1×3
            // row, giving X0 = -M·xs.
            Matrix<double> tmpMat = (lcoefMat * xsMat.Transpose()).Transpose();
            // Only X, Y and Z are overwritten; the remaining fields keep the values of
            // XYZABC.Zero.
            XYZABC X0 = XYZABC.Zero;
            X0.X = tmpMat[0, 0];
            X0.Y = tmpMat[0, 1];
            X0.Z = tmpMat[0, 2];

            return X0;
        }
        /// <summary>
        /// Batch form of the single-point mapping above. Every point becomes one row of xsMat, so a
        /// single matrix product maps all of them and row i of the result belongs to DeepData[i].
        /// </summary>
        private static XYZABC[] Xs2X0_Lcoef(XYZABC[] DeepData, Matrix<double> Lcoef)
        {
            Matrix<double> xsMat = MatrixBuilder.Dense(DeepData.Count(), 3);
            Matrix<double> lcoefMat = MatrixBuilder.Dense(3, 3);
            for (int i = 0; i < DeepData.Count(); i++)
            {
                xsMat[i, 0] = DeepData[i].X;
                xsMat[i, 1] = DeepData[i].Y;
                xsMat[i, 2] = DeepData[i].Z;
            }

            for (int i = 3; i < 12; i += 4)
            {
                for (int j = 9; j < 12; j++)
                {
                    lcoefMat[i / 4, j - 9] = -Lcoef[i, j];
                }
            }

            Matrix<double> tmpMat = (lcoefMat * xsMat.Transpose()).Transpose();
            XYZABC[] X0 = new XYZABC[DeepData.Count()];
            for (int i = 0; i < DeepData.Count(); i++)
            {
                X0[i].X = tmpMat[i, 0];
                X0[i].Y = tmpMat[i, 1];
                X0[i].Z = tmpMat[i, 2];
            }

            return X0;

        }

        //平面の近似を、座標点の集合から算出して、各座標点から近似した平面までの距離を算出する
        private static double[] FittingPlane(XYZABC[] points)
        {
            // Fits the plane a·x + b·y + c·z = 1 by least squares, solving the normal equations
            // (MᵀM)⁻¹·Mᵀ·1 with M holding one point per row. Returns null when MᵀM has a
            // determinant of exactly zero, so callers must check for null.
            int n = points.Count();
            // Right-hand side of the fit: a vector with a 1 for every point.
            Vector<double> Vk = VectorBuilder.Dense(points.Count(), i => 1.0);
            bool vertical_Z = true;
            bool vertical_Y = true;
            bool vertical_X = true;


            Matrix<double> pointsMatrix = MatrixBuilder.Dense(n, 3);    //座標点をMatrixに格納
            Vector<double> Pxyz;      //近似面のパラメータ　ax+by+cz=d　のa,b,c を格納

            for (int i = 0; i < n; i++)
            {
                pointsMatrix[i, 0] = points[i].X;
                pointsMatrix[i, 1] = points[i].Y;
                pointsMatrix[i, 2] = points[i].Z;
            }


            // The three loops set a flag when every point has exactly zero in that coordinate. The
            // exact comparison means a coordinate of 1e-12 already clears the flag.
            for (int i = 0; i < n; i++)
            {
                if (pointsMatrix[i, 2] != 0.0)
                    vertical_Z = false;
            }
            for (int i = 0; i < n; i++)
            {
                if (pointsMatrix[i, 1] != 0.0)
                    vertical_Y = false;
            }
            for (int i = 0; i < n; i++)
            {
                if (pointsMatrix[i, 0] != 0.0)
                    vertical_X = false;
            }

            // Z is checked first, then Y, then X. A set with all Z equal to zero returns the
            // coefficients (0,0,1) without any fit.
            if (vertical_Z)
                Pxyz = VectorBuilder.DenseOfArray(new double[] { 0.0, 0.0, 1.0 });
            else if (vertical_Y)
                Pxyz = VectorBuilder.DenseOfArray(new double[] { 0.0, 1.0, 0.0 });
            else if (vertical_X)
                Pxyz = VectorBuilder.DenseOfArray(new double[] { 1.0, 0.0, 0.0 });
            else
            {
                Matrix<double> tmp = pointsMatrix.Transpose() * pointsMatrix;
                // Only an exactly zero determinant is caught. A nearly singular matrix still goes
                // through Inverse.
                if (tmp.Determinant() == 0.0)
                {
                    return null;
                }
                tmp = tmp.Inverse();
                Pxyz = tmp * pointsMatrix.Transpose() * Vk;
            }

            // The trailing -1 moves the right-hand 1 across, giving the a,b,c,d layout
            // DisPointToPlane reads. For points on x+y+z=3 the fit gives [1/3,1/3,1/3,-1], and the
            // origin then lies at |−1|/√(1/3) ≈ 1.732.
            double[] result = new double[] { Pxyz[0], Pxyz[1], Pxyz[2], -1.0 };
            return result;
        }




        //平面の近似が、ax+by+cz+d=0の形で取得できるため、点と近似平面との距離は、ax+by+cz+d=0が与えられた条件で、
        //各点から垂直に引いた直線の足とのさを求め、この距離が近似面からの距離は最低値となるため、この式を利用して最低値を算出する
        private static double DisPointToPlane(XYZ point, double[] ParamForPlane)
        {
            double a = ParamForPlane[0];
            double b = ParamForPlane[1];
            double c = ParamForPlane[2];
            double d = ParamForPlane[3];

            // The standard point-to-plane distance |ax+by+cz+d| / √(a²+b²+c²). If a, b and c are
            // all zero, the double division yields NaN or infinity.
            return Math.Abs(a * point.X + b * point.Y + c * point.Z + d) / Math.Sqrt(a * a + b * b + c * c);

        }



        ////モーターの回転から変対する値をガウシアン関数に挿入、その値はL行列(4行4列)が12個で式を構成するため、12次項行列を算出
        private static Vector<double> GetFuncValueFromAxis5(XYZABC Axis5)
        {
            // Expects B and C in radians; every caller converts from degrees first. Entries 0–8
            // depend only on B and C, with entry 8 as the constant. Entries 9–11 are linear in X,
            // Y, Z. DeRTmatrix and SolveAxis5XYZ rely on this split, and A is ignored.
            Vector<double> Func_value = VectorBuilder.Dense(12);
            Func_value[0] = Math.Sin(Axis5.B);
            Func_value[1] = Math.Cos(Axis5.B);
            Func_value[2] = Math.Sin(Axis5.C);
            Func_value[3] = Math.Cos(Axis5.C);
            Func_value[4] = Math.Sin(Axis5.B) * Math.Sin(Axis5.C);
            Func_value[5] = Math.Sin(Axis5.B) * Math.Cos(Axis5.C);
            Func_value[6] = Math.Cos(Axis5.B) * Math.Sin(Axis5.C);
            Func_value[7] = Math.Cos(Axis5.B) * Math.Cos(Axis5.C);
            Func_value[8] = 1.0;
            Func_value[9] = Axis5.X;
            Func_value[10] = Axis5.Y;
            Func_value[11] = Axis5.Z;

            return Func_value;
        }

        /// <summary>
        /// Reads a file of 210 little-endian doubles in this order: 144 coefficients, 8 records of
        /// 6 values, then 6 values each for the camera, tool and altimeter readings. The motor
        /// array must already hold at least 8 elements. Returns 1 on success. Returns -1 if the
        /// file is missing or a read fails, for example on a short file.
        /// </summary>
        private static int ReadData(string filename, ref XYZABC[] motor, ref XYZABC Axis5_camera, ref XYZABC Axis5_tool, ref XYZABC Axis5_Altimeter)
        {
            if (!File.Exists(filename))
                return -1;

            // The stream is opened before the try block, so an exception while opening reaches the
            // caller. BinaryReader.Close also closes fs.
            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryReader br = new BinaryReader(fs);
            try
            {
                double[] Lcoef = new double[144];
                double[] motorData = new double[48];
                double[] Ax5_cam = new double[6];
                double[] Ax5_tl = new double[6];
                double[] Ax5_alt = new double[6];

                Matrix<double> tmp = MatrixBuilder.Dense(12, 12);
                for (int i = 0; i < 144; i++)
                    Lcoef[i] = br.ReadDouble();
                for (int i = 144; i < 192; i++)
                    motorData[i - 144] = br.ReadDouble();
                for (int i = 192; i < 198; i++)
                    Ax5_cam[i - 192] = br.ReadDouble();
                for (int i = 198; i < 204; i++)
                    Ax5_tl[i - 198] = br.ReadDouble();
                for (int i = 204; i < 210; i++)
                    Ax5_alt[i - 204] = br.ReadDouble();

                br.Close();

                //12*12のデータをLcoefへ読込み
                for (int i = 0; i < 12; i++)
                {
                    // The file stores the matrix column by column: element (i,j) is at position
                    // j·12+i. For example, tmp[0,1] comes from Lcoef[12].
                    for (int j = 0; j < 12; j++)
                        tmp[i, j] = Lcoef[j * 12 + i];
                }

                //データの読込
                for (int i = 0; i < 8; i++)
                    motor[i] = new XYZABC(motorData[i * 6], motorData[(i * 6) + 1], motorData[(i * 6) + 2], motorData[(i * 6) + 3],
                                                motorData[(i * 6) + 4], motorData[(i * 6) + 5]);
                Axis5_camera = new XYZABC(Ax5_cam[0], Ax5_cam[1], Ax5_cam[2], Ax5_cam[3], Ax5_cam[4], Ax5_cam[5], 0.0);
                Axis5_tool = new XYZABC(Ax5_tl[0], Ax5_tl[1], Ax5_tl[2], Ax5_tl[3], Ax5_tl[4], Ax5_tl[5], 0.0);
                Axis5_Altimeter = new XYZABC(Ax5_alt[0], Ax5_alt[1], Ax5_alt[2], Ax5_alt[3], Ax5_alt[4], Ax5_alt[5], 0.0);

                // The shared static is only replaced after all reads succeed. A failed read leaves
                // the previous matrix in place.
                Lcoef17ParamSave = MatrixCopy(tmp);
            }
            catch
            {
                br.Close();
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Reads only the first 144 doubles, the same column-major matrix as the first block of the
        /// longer file. The result goes into Lcoef17ParamSave. Returns -1 for a null, empty or
        /// missing name, or on a read failure.
        /// </summary>
        private static int ReadData(string filename)
        {
            if (filename == "" || filename == null)
                return -1;
            if (!File.Exists(filename))
                return -1;

            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryReader br = new BinaryReader(fs);
            double[] Lcoef = new double[144];
            Matrix<double> tmp = MatrixBuilder.Dense(12, 12);
            try
            {
                for (int i = 0; i < 144; i++)
                    Lcoef[i] = br.ReadDouble();

                br.Close();

                //12*12のデータをLcoefへ読込み
                for (int i = 0; i < 12; i++)
                {
                    for (int j = 0; j < 12; j++)
                        tmp[i, j] = Lcoef[j * 12 + i];
                }

                Lcoef17ParamSave = MatrixCopy(tmp);
            }
            catch
            {
                br.Close();
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Skips the first 210 doubles and reads the next 144. In the layout WriteData produces,
        /// these are the second matrix (Lcoef28). The caller's array must be at least 12×12. A read
        /// failure returns 0, whereas a missing file returns -1.
        /// </summary>
        private static int ReadLcoef(string filename, ref double[,] Lcoef)
        {
            if (filename == "" || filename == null)
                return -1;
            if (!File.Exists(filename))
                return -1;

            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryReader br = new BinaryReader(fs);
            double[] data = new double[144];

            try
            {
                // 354 = 210 skipped values + 144 coefficients. Any shorter file throws inside the
                // loop and ends in the catch.
                for (int i = 0; i < 354; ++i)
                {
                    if (i >= 210)
                        data[i - 210] = br.ReadDouble();
                    else
                        br.ReadDouble();
                }


                br.Close();

                for (int i = 0; i < 12; ++i)
                {
                    for (int j = 0; j < 12; j++)
                        Lcoef[i, j] = data[j * 12 + i];
                }
            }
            catch
            {
                br.Close();
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Writes 354 doubles: Lcoef17 column by column, 8 motor records of 6 values, 6 values for
        /// each of camera, tool and altimeter, then Lcoef28 column by column. The file must already
        /// exist or -1 is returned. FileMode.Create then truncates it. motorData needs at least 8
        /// entries.
        /// </summary>
        private static int WriteData(string filename, Matrix<double> Lcoef17, Matrix<double> Lcoef28, XYZABC[] motorData,
           XYZABC Axis5_camera, XYZABC Axis5_tool, XYZABC Axis5_Altimeter)
        {
            if (!File.Exists(filename))
                return -1;

            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);
            try
            {
                // Writing Lcoef17[j,i] with i in the outer loop yields the column-major order that
                // ReadData unpacks.
                for (int i = 0; i < 12; i++)
                {
                    for (int j = 0; j < 12; j++)
                        bw.Write(Lcoef17[j, i]);
                }
                for (int i = 0; i < 8; i++)
                {
                    bw.Write(motorData[i].X);
                    bw.Write(motorData[i].Y);
                    bw.Write(motorData[i].Z);
                    bw.Write(motorData[i].A);
                    bw.Write(motorData[i].B);
                    bw.Write(motorData[i].C);

                }

                bw.Write(Axis5_camera.X);
                bw.Write(Axis5_camera.Y);
                bw.Write(Axis5_camera.Z);
                bw.Write(Axis5_camera.A);
                bw.Write(Axis5_camera.B);
                bw.Write(Axis5_camera.C);
                bw.Write(Axis5_tool.X);
                bw.Write(Axis5_tool.Y);
                bw.Write(Axis5_tool.Z);
                bw.Write(Axis5_tool.A);
                bw.Write(Axis5_tool.B);
                bw.Write(Axis5_tool.C);
                bw.Write(Axis5_Altimeter.X);
                bw.Write(Axis5_Altimeter.Y);
                bw.Write(Axis5_Altimeter.Z);
                bw.Write(Axis5_Altimeter.A);
                bw.Write(Axis5_Altimeter.B);
                bw.Write(Axis5_Altimeter.C);

                for (int i = 0; i < 12; i++)
                {
                    for (int j = 0; j < 12; j++)
                        bw.Write(Lcoef28[j, i]);
                }

                bw.Close();
            }
            catch
            {
                bw.Close();
                return -1;
            }

            return 1;
        }












        /// <summary>
        /// Forward kinematics for a station. It evaluates the coefficient matrix at the reading to
        /// get A17. Position is the translation column of A17's inverse. B and C come from
        /// SolveAxis5BC, seeded with the input angles (in degrees). Returns StationIDNotExist when
        /// the station is unknown.
        /// </summary>
        public static ErrorCode Axis5ToPosAngDot(int stationID, XYZABC Axis5, ref XYZABC posAng)
        {
            if (!Stations_Param.TryGetValue(stationID, out StationParam param))
                return ErrorCode.StationIDNotExist;

            // The C# % operator keeps the dividend's sign, so -450 becomes -90 rather than 270.
            Axis5.C = Axis5.C % 360.0;

            Matrix<double> Lcoef = MatrixCopy(param.Lcoef28);

            //L12行列の算出
            Vector<double> tmpFuncValue = GetFuncValueFromAxis5(new XYZABC(Axis5.X, Axis5.Y, Axis5.Z, 0.0, Axis5.B * Math.PI / 180.0, Axis5.C * Math.PI / 180.0, 0.0));

            Matrix<double> A17 = MatrixBuilder.Dense(4, 4);
            A17[3, 3] = 1;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                    A17[i, j] = tmpFuncValue * Lcoef.Row(4 * i + j);
            }

            Matrix<double> inverseA17 = A17.Inverse();

            // Angles go in and come out in degrees. Only the 3×3 block of A17 drives this solve.
            double[] th123 = SolveAxis5BC(A17, Lcoef, Axis5.B, Axis5.C);

            posAng = new XYZABC(inverseA17[0, 3], inverseA17[1, 3], inverseA17[2, 3],
                0.0, th123[0], th123[1]);

            // If the solved C landed more than 300° away from the input, it is moved back by one
            // turn. For example, input 10 with solved 369 becomes 9.
            if (posAng.C - Axis5.C > 300)
                posAng.C -= 360.0;
            else if (Axis5.C - posAng.C > 300)
                posAng.C += 360.0;


            // Maps any C of at least -360 into [0,360), for example -90 → 270.
            posAng.C = (posAng.C + 360) % 360;


            // The correction is applied only after C has been normalised.
            posAng = posAng * InverseAxis;

            return ErrorCode.Success;
        }

        /// <summary>
        /// Same forward computation as the station overload, but it takes the coefficient matrix
        /// directly and has no failure return.
        /// </summary>
        public static ErrorCode Axis5ToPosAngDot(Matrix<double> Lcoef28, XYZABC Axis5, ref XYZABC posAng)
        {
            Axis5.C = Axis5.C % 360.0;

            //L12行列の算出
            Vector<double> tmpFuncValue = GetFuncValueFromAxis5(new XYZABC(Axis5.X, Axis5.Y, Axis5.Z, 0.0, Axis5.B * Math.PI / 180.0, Axis5.C * Math.PI / 180.0, 0.0));

            Matrix<double> A17 = MatrixBuilder.Dense(4, 4);
            A17[3, 3] = 1;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                    A17[i, j] = tmpFuncValue * Lcoef28.Row(4 * i + j);
            }

            Matrix<double> inverseA17 = A17.Inverse();

            double[] th123 = SolveAxis5BC(A17, Lcoef28, Axis5.B, Axis5.C);

            posAng = new XYZABC(inverseA17[0, 3], inverseA17[1, 3], inverseA17[2, 3],
                0.0, th123[0], th123[1]);

            if (posAng.C - Axis5.C > 300)
                posAng.C -= 360.0;
            else if (Axis5.C - posAng.C > 300)
                posAng.C += 360.0;


            posAng.C = (posAng.C + 360) % 360;


            posAng = posAng * InverseAxis;

            return ErrorCode.Success;
        }


        /// <summary>
        /// Inverse kinematics for a station. It applies InverseAxis to the target, chooses between
        /// the two B solutions using the B limits, solves B and C, then solves X, Y, Z. Finally C
        /// is unwrapped near baseValue.C. Returns LimitNotSet when the B limits are missing.
        /// </summary>
        public static ErrorCode PosAngToAxis5Dot(int stationID, XYZABC posAng, ref XYZABC Axis5, XYZABC baseValue)
        {
            if (!Stations_Param.TryGetValue(stationID, out StationParam param))
                return ErrorCode.StationIDNotExist;

            //3Dmodelで獲得している回転軸の値を、Deepseeへ返却する前に、回転補正を加える。
            posAng.C = posAng.C % 360.0;
            // This mirrors the forward path, which applies InverseAxis at its end.
            posAng = posAng * InverseAxis;

            //Bは解が2つ存在するため、端点に極力近い方を採用し、Cの値も変動が低くなるように回転方向を変える
            double[] limitValue = new double[2];
            if (Get_Axis_Limit(stationID, Axis.B, ref limitValue) != ErrorCode.Success)
                return ErrorCode.LimitNotSet;
            double rangeTmp = 1;    //B=0の採用が優先なため、近傍値だと等しくても切り替わる


            //limitValue = 70 , -50 , B  =  -20 , convB = 20
            if (Math.Abs(limitValue[0]) > rangeTmp * Math.Abs(limitValue[1]))
            {
                if (posAng.B > 0)
                {

                    double convB = -posAng.B;
                    double convC = (posAng.C + 180.0) % 360.0;
                    posAng = new XYZABC(posAng.X, posAng.Y, posAng.Z, 0, convB, convC);
                }
            }
            else if (Math.Abs(limitValue[0]) < rangeTmp * Math.Abs(limitValue[1]))
            {
                if (posAng.B < 0)
                {

                    double convB = -posAng.B;
                    double convC = (posAng.C + 180.0) % 360.0;

                    posAng = new XYZABC(posAng.X, posAng.Y, posAng.Z, 0.0, convB, convC);
                }
            }





            //回転軸の情報を取得するL12行列を獲得
            Matrix<double> Lcoef = MatrixCopy(param.Lcoef28);

            double[] th;    //th[0]=B, th[1]=C

            // The rotation is built with zero translation. The inverse then gets the target
            // position in its translation column and is inverted back, so the target matches the
            // forward rule that position is the inverse's translation. The 3×3 block is unchanged
            // by this swap.
            Matrix<double> A17 = Axis5ToA17(new XYZABC(0.0, 0.0, 0.0, 0.0, posAng.B, posAng.C), Lcoef);
            Matrix<double> inverseA17 = A17.Inverse();
            inverseA17[0, 3] = posAng.X;
            inverseA17[1, 3] = posAng.Y;
            inverseA17[2, 3] = posAng.Z;

            A17 = inverseA17.Inverse();

            //直接座標リストを入力して回転軸の値を算出
            th = SolveAxis5BC(A17, Lcoef, posAng.B, posAng.C);
            // X, Y, Z are solved with the B and C from the line above, before C is unwrapped.
            // Shifting C by full turns does not change its sine or cosine, so they stay
            // consistent.
            double[] th_codesys = SolveAxis5XYZ(A17, th[0], th[1], Lcoef);



            // Brings C within 300° of the base value by whole turns, so the result may lie outside
            // [0,360). For example, base 350 with a solved 5 gives 365.
            while (th[1] - baseValue.C > 300)
                th[1] -= 360.0;
            while (th[1] - baseValue.C < -300)
                th[1] += 360.0;



            Axis5 = new XYZABC(th_codesys[0], th_codesys[1], th_codesys[2], 0.0, th[0], th[1]);

            return ErrorCode.Success;
        }


        private static double[] DeRt_RTmatrix(Matrix<double> RTmatrix, double eps)
        {


            // Fits yaw a, pitch b and roll c in degrees, starting from zero, so that RTvector_ZYX_
            // matches the nine rotation entries of RTmatrix, stored row by row in g. It stops
            // after 100 passes or when all three steps are below eps. The last angles are returned
            // either way.
            double a = 0.0;
            double b = 0.0;
            double c = 0.0;

            //目標値を格納するためのベクトル
            Vector<double> g = VectorBuilder.Dense(9);

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    g[i * 3 + j] = RTmatrix[i, j];
            }



            double da, db, dc;
            da = 0.0; db = 0.0; dc = 0.0;

            //逆運動学の演算をする関数の呼出
            int count = 0;
            while (count < 100)
            {
                // The residual is taken at the angles before this pass's step is subtracted, while
                // the three derivative vectors below use the angles after it.
                Vector<double> RTvectorTmp = RTvector_ZYX_(a, b, c);

                a -= da; b -= db; c -= dc;

                double yaw = a * Math.PI / 180;
                double pitch = b * Math.PI / 180;
                double roll = c * Math.PI / 180;




                Vector<double> JZ = VectorBuilder.DenseOfArray(new double[] {   0,
                                Math.Cos(roll)*Math.Sin(pitch)*Math.Cos(yaw) + Math.Sin(roll)*Math.Sin(yaw),
                                -Math.Cos(roll)*Math.Sin(pitch)*Math.Sin(yaw) + Math.Sin(roll)*Math.Cos(yaw),
                                0, Math.Sin(roll)*Math.Sin(pitch)*Math.Cos(yaw) - Math.Cos(roll)*Math.Sin(yaw),
                                -Math.Sin(roll)*Math.Sin(pitch)*Math.Sin(yaw) - Math.Cos(roll)*Math.Cos(yaw),
                                0, Math.Cos(pitch)*Math.Cos(yaw),
                                -Math.Cos(pitch)*Math.Sin(yaw)});

                Vector<double> JY = VectorBuilder.DenseOfArray(new double[] {   -Math.Cos(roll)*Math.Sin(pitch),
                                Math.Cos(roll)*Math.Cos(pitch)*Math.Sin(yaw),
                                Math.Cos(roll)*Math.Cos(pitch)*Math.Cos(yaw),
                                -Math.Sin(roll)*Math.Sin(pitch),
                                Math.Sin(roll)*Math.Cos(pitch)*Math.Sin(yaw),
                                Math.Sin(roll)*Math.Cos(pitch)*Math.Cos(yaw),
                                -Math.Cos(pitch), -Math.Sin(pitch)*Math.Sin(yaw),
                                -Math.Sin(pitch)*Math.Cos(yaw)});




                Vector<double> JX = VectorBuilder.DenseOfArray(new double[] {-Math.Sin(roll)*Math.Cos(pitch),
                                -Math.Sin(roll)*Math.Sin(pitch)*Math.Sin(yaw) - Math.Cos(roll)*Math.Cos(yaw),
                                -Math.Sin(roll)*Math.Sin(pitch)*Math.Cos(yaw) + Math.Cos(roll)*Math.Sin(yaw), Math.Cos(roll)*Math.Cos(pitch),
                                Math.Cos(roll)*Math.Sin(pitch)*Math.Sin(yaw) - Math.Sin(roll)*Math.Cos(yaw),
                                Math.Cos(roll)*Math.Sin(pitch)*Math.Cos(yaw) + Math.Sin(roll)*Math.Sin(yaw),
                                0.0, 0.0, 0.0});



                // Each step is twice the dot product of that angle's nine-element vector with the
                // residual. It is subtracted from the degree value with no further scaling.
                da = 2.0 * JZ * (RTvectorTmp - g);
                db = 2.0 * JY * (RTvectorTmp - g);
                dc = 2.0 * JX * (RTvectorTmp - g);

                count++;

                if (Math.Abs(da) < eps && Math.Abs(db) < eps && Math.Abs(dc) < eps)
                {
                    break;
                }
            }


            double[] result = new double[3];
            result[0] = a;
            result[1] = b;
            result[2] = c;

            return result;
        }
        private static double[] DeRt_RTmatrix_(Matrix<double> RTmatrix, double eps)
        {


            double a = 0.0;
            double b = 0.0;
            double c = 0.0;

            //目標値を格納するためのベクトル
            Vector<double> g = VectorBuilder.Dense(9);

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    g[i * 3 + j] = RTmatrix[i, j];
            }



            double db, dc;
            db = 0.0; dc = 0.0;

            //逆運動学の演算をする関数の呼出
            int count = 0;
            // Capped at 300 steps like SolveAxis5BC, which the degree-sized steps need to converge;
            // the result is returned even without convergence.
            while (count < 300)
            {
                // Yaw is held at 0, so only pitch and roll are fitted and result[0] is 0.
                Vector<double> RTvectorTmp = RTvector_ZYX_(0.0, b, c);

                b -= db; c -= dc;


                double pitch = b * Math.PI / 180;
                double roll = c * Math.PI / 180;




                Vector<double> JY = VectorBuilder.DenseOfArray(new double[] {   -Math.Cos(roll)*Math.Sin(pitch),
                                0,
                                Math.Cos(roll)*Math.Cos(pitch),
                                -Math.Sin(roll)*Math.Sin(pitch),
                                0,
                                Math.Sin(roll)*Math.Cos(pitch),
                                -Math.Cos(pitch),
                                0,
                                -Math.Sin(pitch)});




                Vector<double> JX = VectorBuilder.DenseOfArray(new double[] {
                                -Math.Sin(roll)*Math.Cos(pitch),
                                -Math.Cos(roll),
                                -Math.Sin(roll)*Math.Sin(pitch),
                                Math.Cos(roll)*Math.Cos(pitch),
                                -Math.Sin(roll) ,
                                Math.Cos(roll)*Math.Sin(pitch),
                                0.0, 0.0, 0.0});



                db = 2.0 * JY * (RTvectorTmp - g);
                dc = 2.0 * JX * (RTvectorTmp - g);

                count++;

                if (Math.Abs(db) < eps && Math.Abs(dc) < eps)
                {
                    break;
                }
            }


            double[] result = new double[3];
            result[0] = 0.0;
            result[1] = b;
            result[2] = c;

            return result;
        }


        ///////////////////A17 Matrix->角度計算用のB,Cデータを算出
        private static double[] SolveAxis5BC(Matrix<double> A17, Matrix<double> Lcoef, double initB = 0.0, double initC = 0.0)
        {
            // Solves B and C in degrees by repeatedly subtracting the steps from DeRTmatrix,
            // starting from initB and initC. It stops when both steps are under 0.001 or after 300
            // passes. Without convergence it returns the last values.
            double eps = 0.001;

            double th_B = initB;
            double th_C = initC;

            double[] deAxis5Wrt49params;

            //InverseAxis5ToRToffsetの計算,且つ,収束しないエラーの回避
            int max_loopCounter = 300;
            int count = 0;

            while (true)
            {
                count++;

                deAxis5Wrt49params = DeRTmatrix(th_B, th_C, A17, Lcoef);

                th_B = th_B - deAxis5Wrt49params[0];
                th_C = th_C - deAxis5Wrt49params[1];

                if (Math.Abs(deAxis5Wrt49params[0]) < eps && Math.Abs(deAxis5Wrt49params[1]) < eps || count >= max_loopCounter)
                    break;

            }

            return new double[] { th_B, th_C};
        }




        ////SolveAxis5BCのサブ関数------------delta_theta(軸5回転分の微小角度)を計算して,目標位置姿勢と現在の位置姿勢の偏差をとるための規範とする
        private static double[] DeRTmatrix(double th_B, double th_C, Matrix<double> data, Matrix<double> Lcoef)
        {
            //////////3*3*4 -> 12*9に減らす
            Vector<double> r = VectorBuilder.Dense(9);          //目標位置・姿勢を格納するためのベクトル
            // Keeps the 9 rows of Lcoef that give A17's 3×3 block (skipping translation rows 3, 7,
            // 11) and the 9 columns for the B/C basis terms. For example, Lcoef row 4 becomes
            // tmpLM row 3, which is A17 entry (1,0), the same position as r[3].
            Matrix<double> tmpLM = MatrixBuilder.Dense(9, 9);
            int count = 0;

            for (int i = 0; i < 12; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    if (i % 4 != 3)
                        tmpLM[count, j] = Lcoef[i, j];
                }
                if (i % 4 != 3)
                    count++;
            }

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    r[i * 3 + j] = data[i, j];
            }

            th_B = th_B * Math.PI / 180;
            th_C = th_C * Math.PI / 180;
            // Degrees are converted to radians here, but the steps returned are used on degree
            // values by SolveAxis5BC.
            Vector<double> L123 = GetFuncValueFromAxis5(new XYZABC(0, 0, 0, 0, th_B, th_C));

            Vector<double> L123_12 = VectorBuilder.Dense(9);
            for (int i = 0; i < 9; i++)
                L123_12[i] = L123[i];

            ////ヤコビアンを求める
            Vector<double> g123_B = VectorBuilder.DenseOfArray(new double[]{ Math.Cos(th_B) ,-Math.Sin(th_B) ,0.0    ,0.0    ,   Math.Cos(th_B)*Math.Sin(th_C),
                Math.Cos(th_B)*Math.Cos(th_C),  -Math.Sin(th_B)*Math.Sin(th_C), -Math.Sin(th_B)*Math.Cos(th_C),0.0 });
            Vector<double> g123_C = VectorBuilder.DenseOfArray(new double[]{ 0.0,0.0,Math.Cos(th_C)    ,-Math.Sin(th_C),Math.Sin(th_B)*Math.Cos(th_C),
                -Math.Sin(th_B)*Math.Sin(th_C),  Math.Cos(th_B)*Math.Cos(th_C),   -Math.Cos(th_B)*Math.Sin(th_C),0.0 });

            double delta_B = 2.0 * (tmpLM * g123_B) * (tmpLM * L123_12 - r);
            double delta_C = 2.0 * (tmpLM * g123_C) * (tmpLM * L123_12 - r);

            return new double[] { delta_B, delta_C};
        }



        ////SolveAxis5XYZ
        private static double[] SolveAxis5XYZ(Matrix<double> A17, double B, double C, Matrix<double> Lcoef)
        {
            // Solves X, Y, Z directly. Each translation entry of A17 equals the B/C part of row
            // 4i+3 (columns 0–8) plus the X, Y, Z coefficients (columns 9–11) times the unknowns.
            // Subtracting the first and inverting the 3×3 second part gives the solution. B and C
            // are in degrees.
            Matrix<double> leftSideMatrix = MatrixBuilder.Dense(3, 9);
            Matrix<double> rightSideMatrix = MatrixBuilder.Dense(3, 3);
            Vector<double> g = GetFuncValueFromAxis5(new XYZABC(0.0, 0.0, 0.0, 0.0, B * Math.PI / 180.0, C * Math.PI / 180.0));
            Vector<double> g_9 = VectorBuilder.Dense(9);

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    leftSideMatrix[i, j] = Lcoef[i * 4 + 3, j];
                    g_9[j] = g[j];
                }

                for (int j = 0; j < 3; j++)
                    rightSideMatrix[i, j] = Lcoef[i * 4 + 3, j + 9];
            }

            Vector<double> leftResult = leftSideMatrix * g_9;
            Vector<double> targetVector = VectorBuilder.Dense(new double[] { A17[0, 3], A17[1, 3], A17[2, 3] });
            Vector<double> result = rightSideMatrix.Inverse() * (targetVector - leftResult);
            return result.ToArray();
        }




        ////Axis5ToA17で使用
        private static Matrix<double> Axis5ToA17(XYZABC Axis5, Matrix<double> Lcoef17)
        {
            // Builds the 4×4 matrix for a reading with B and C in degrees. Entry (i,j) is the
            // basis vector dotted with coefficient row 4i+j, and the bottom row is [0,0,0,1], so
            // these matrices can be inverted as homogeneous transforms.
            Matrix<double> matA = MatrixBuilder.Dense(4, 4);

            //モーターの回転から変換される値をガウシアン関数に挿入、その値はL行列(4行4列)が12個で式を構成するため、12次項行列を算出
            Vector<double> tmpFuncValue = GetFuncValueFromAxis5(new XYZABC(Axis5.X, Axis5.Y, Axis5.Z, 0.0, Axis5.B * Math.PI / 180.0, Axis5.C * Math.PI / 180.0));
            matA[3, 3] = 1;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int index = 4 * i + j;
                    matA[i, j] = tmpFuncValue * Lcoef17.Row(index);
                }
            }
            return matA;
        }
    }
}
