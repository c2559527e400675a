/*
 * Turns trajectory requests for straight line, arc, helix, involute, spline and fitted-circle
 * paths into calls on a native interpolation library, then maps the results back into managed
 * objects. Each public wrapper packs the speed and angular-speed limits into five-element arrays
 * and allocates flat pose buffers of ten doubles per requested sample. It then calls its native
 * routine and, only when that routine returns 1, splits each ten-double record into a
 * PointTimeOrDisSet appended to the output lists. The input classes share their defaults and point
 * count through InputParamOfTra. OutputOfTra carries both the arrays the native side writes into
 * and the lists the wrappers append to.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;

namespace Garretor.Motion.TrajectoryPlannings {
    /// <summary>
    /// Holds no fields; every wrapper builds fresh local buffers on each call, so on the managed
    /// side the calls share only the OutputOfTra object a caller chooses to pass in.
    /// </summary>
    public static class TrajectoryPlanningByCPP {
        //9. 直线插补
        [DllImport("TrajectoryPlanning.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetStraightLine(int numPoint,
            double[] point,
            double[] deta_t,
            int num1,
            double[] coordinates,
            out int numInterpPoints,
            double[] v_a,
            double[] w_alpha,
            ref double length,
            ref double time,
            int num2,
            double[] dis_v_time,
            int numTime,
            int numDis,
            double[] timeSet,
            double[] disSet,
            double[] pointTimeSet,
            double[] pointDisSet);
        //10. 空间圆弧曲线插补
        [DllImport("TrajectoryPlanning.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCircle(int numPoint,
           double[] point,
           int numCir,
            double[] deta_t,
            int num1,
            double[] coordinates,
            out int numInterpPoints,
            ref double length,
            ref double time,
            double[] v_a,
            double[] w_alpha,
            int num2,
            double[] dis_v_time,
            int numTime,
            int numDis,
            double[] timeSet,
            double[] disSet,
            double[] pointTimeSet,
            double[] pointDisSet);
        //11. 空间螺旋线曲线插补
        [DllImport("TrajectoryPlanning.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetHelix(int numPoint,
          double[] point,
          double[] center,
          int numCir,
          int rotationDirection,
           double[] deta_t,
           int num1,
           double[] coordinates,
           out int numInterpPoints,
              double[] v_a,
            double[] w_alpha,
           ref double length,
           ref double time,
           int num2,
            double[] dis_v_time,
            int numTime,
            int numDis,
            double[] timeSet,
            double[] disSet,
            double[] pointTimeSet,
            double[] pointDisSet);
        //12. 空间渐开线曲线插补
        [DllImport("TrajectoryPlanning.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetEvolvent(int numPoint,
          double[] point,
           double[] center,
           int numCir,
           double[] deta_t,
           int num1,
           double[] coordinates,
           out int numInterpPoints,
           ref double length,
           ref double time,
           int rotationDirection,
              double[] v_a,
            double[] w_alpha,
            int num2,
            double[] dis_v_time,
            int numTime,
            int numDis,
            double[] timeSet,
            double[] disSet,
            double[] pointTimeSet,
            double[] pointDisSet);
        //13. 样条曲线插补
        [DllImport("TrajectoryPlanning.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetSpline(int numPoint,
          double[] point,
          int numDivisions,
          double deta_deg,
          int num1,
          double[] coordinates,
          out int numInterpPoints,
           ref double length,
           ref double time,
              double[] v_a,
            double[] w_alpha,
            int num2,
            double[] dis_v_time,
            int numTime,
            int numDis,
            double[] timeSet,
            double[] disSet,
            double[] pointTimeSet,
            double[] pointDisSet);
        //拟合圆 
        [DllImport("TrajectoryPlanning.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetFittingCircle(int numPoint,
        double[] point,
         int numCir,
         double[] deta_t,
         int num1,
         double[] coordinates,
         ref int numInterpPoints,
         ref double length,
         ref double time,
            double[] v_a,
          double[] w_alpha,
          int num2,
          double[] dis_v_time,
          int numTime,
          int numDis,
          double[] timeSet,
          double[] disSet,
          double[] pointTimeSet,
          double[] pointDisSet,
          int station_ID,
          double[] motionData);
        /// <summary>
        /// Packs the input into the flat arrays the native routine expects and unpacks the per-time
        /// and per-distance poses into Output; returns 1 on success and 0 otherwise. Results are
        /// appended, so reusing an OutputOfTra across calls accumulates entries in both lists.
        /// The native side fills Output.coordinates and Output.dis_v_time in place, so the caller
        /// must allocate them with at least num1 and num2 elements.
        /// </summary>
        public static int StraightLine(InputParamOfStraightLine Input, OutputOfTra Output) {
            // The two spacing values travel as one two-element array, length spacing first and
            // angular spacing second; Spline is the one wrapper that sends deta_deg alone instead.
            double[] deta = new double[2] { Input.deta_len, Input.deta_deg };
            // The order v0, v1, v2, a0, a1 matches V_a.ToArray; the native routine reads these by
            // position, so reordering here changes which limit it applies.
            double[] v_a = new double[] { Input.v_a.v0, Input.v_a.v1, Input.v_a.v2, Input.v_a.a0, Input.v_a.a1 };
            // Same positional packing for the angular limits as W_alpha.ToArray produces.
            double[] w_alpha = new double[5] { Input.w_alpha.w0, Input.w_alpha.w1, Input.w_alpha.w2, Input.w_alpha.alpha0, Input.w_alpha.alpha1 };
            // Each requested time sample gets a ten-double record: six pose values, then left
            // index, left distance, right index and right distance. With numTime = 3 this is 30
            // doubles; with numTime = 0 the array is empty and no time entries are added.
            double[] pointTimeSet=new double[10*Input.numTime];
            // Same ten-double record layout, sized from numDis for the distance samples.
            double[] pointDisSet=new double[10*Input.numDis];
            // Arguments follow the GetStraightLine declaration exactly, with v_a and w_alpha
            // placed before length and time; the other routines order these differently, so each
            // call must be matched to its own declaration. Any return value other than 1 makes the
            // wrapper return 0 without adding to either list.
            if (GetStraightLine(Input.NumPoint, Input.point, deta,
                Input.num1, Output.coordinates, out Output.numInterpPoints,
                v_a, w_alpha, ref Output.length,
                ref Output.time, Input.num2, Output.dis_v_time,
                Input.numTime, Input.numDis, Input.timeSet, Input.disSet,
                pointTimeSet, pointDisSet) == 1) {
                // numTime is both the count sent to the native side and the number of records read
                // back here.
                for(int i=0;i<Input.numTime;i++) {
                    // A fresh array per entry matters because PointTimeOrDisSet holds only a
                    // reference to its pose array; reusing one array would make every list entry
                    // show the last pose.
                    double[] positionAndPosture = new double[6];
                    // The constructor stores this array reference, so the writes below through
                    // temp.positionAndPosture fill this same array.
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for(int j = 0;j<6;j++) {
                        // Record i starts at 10*i; for i = 2 the pose is read from indices 20 to
                        // 25.
                        temp.positionAndPosture[j] = pointTimeSet[10 * i + j];
                    }
                    // Indices come back as doubles and the int cast truncates toward zero; for i =
                    // 2 this reads index 26, disLeft index 27, seqNumRight index 28 and disRight
                    // index 29.
                    temp.seqNumLeft = (int)pointTimeSet[10 * i + 6];
                    temp.disLeft = pointTimeSet[10 * i + 7];
                    temp.seqNumRight = (int)pointTimeSet[10 * i + 8];
                    temp.disRight = pointTimeSet[10 * i + 9];
                    // Adding copies the struct value into the list, but the copy still shares the
                    // pose array allocated for this entry.
                    Output.PointTimeSet.Add(temp);
                }
                // Same unpacking for the distance samples, read from pointDisSet into PointDisSet.
                for (int i = 0; i < Input.numDis; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointDisSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointDisSet[10 * i + 6];
                    temp.disLeft = pointDisSet[10 * i + 7];
                    temp.seqNumRight = (int)pointDisSet[10 * i + 8];
                    temp.disRight = pointDisSet[10 * i + 9];
                    Output.PointDisSet.Add(temp);
                }
                // Success is reported only after both lists have been extended.
                return 1;
            }
            // On failure the lists keep whatever entries they held before the call.
            return 0;
        }
        /// <summary>
        /// Same pack, call and unpack flow as StraightLine, with numCir passed as an extra count
        /// right after the points; the same appending behavior and pre-allocation needs for Output
        /// apply.
        /// </summary>
        public static int Circle(InputParamOfCircle Input, OutputOfTra Output) {
            double[] deta = new double[2] { Input.deta_len, Input.deta_deg };
            double[] v_a = new double[] { Input.v_a.v0, Input.v_a.v1, Input.v_a.v2, Input.v_a.a0, Input.v_a.a1 };
            double[] w_alpha = new double[5] { Input.w_alpha.w0, Input.w_alpha.w1, Input.w_alpha.w2, Input.w_alpha.alpha0, Input.w_alpha.alpha1 };
            double[] pointTimeSet = new double[10 * Input.numTime];
            double[] pointDisSet = new double[10 * Input.numDis];
            // GetCircle takes length and time before v_a and w_alpha, unlike GetStraightLine and
            // GetHelix.
            if (GetCircle(Input.NumPoint, Input.point, Input.numCir, deta,
                Input.num1, Output.coordinates, out Output.numInterpPoints,
                ref Output.length, ref Output.time,v_a, w_alpha,
                 Input.num2, Output.dis_v_time,
                Input.numTime, Input.numDis, Input.timeSet, Input.disSet,
                pointTimeSet, pointDisSet) == 1) {
                // Unpacks time records with the same ten-double stride as StraightLine.
                for (int i = 0; i < Input.numTime; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointTimeSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointTimeSet[10 * i + 6];
                    temp.disLeft = pointTimeSet[10 * i + 7];
                    temp.seqNumRight = (int)pointTimeSet[10 * i + 8];
                    temp.disRight=pointTimeSet[10 * i + 9];
                    Output.PointTimeSet.Add(temp);
                }
                // Unpacks distance records with the same stride and field positions.
                for (int i = 0; i < Input.numDis; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointDisSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointDisSet[10 * i + 6];
                    temp.disLeft = pointDisSet[10 * i + 7];
                    temp.seqNumRight = (int)pointDisSet[10 * i + 8];
                    temp.disRight=pointDisSet[10 * i + 9];
                    Output.PointDisSet.Add(temp);
                }
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Adds center, numCir and rotationDirection ahead of the spacing array; everything after
        /// the native call mirrors StraightLine.
        /// </summary>
        public static int Helix(InputParamOfHelix Input, OutputOfTra Output) {
            double[] deta = new double[2] { Input.deta_len, Input.deta_deg };
            double[] v_a = new double[] { Input.v_a.v0, Input.v_a.v1, Input.v_a.v2, Input.v_a.a0, Input.v_a.a1 };
            double[] w_alpha = new double[5] { Input.w_alpha.w0, Input.w_alpha.w1, Input.w_alpha.w2, Input.w_alpha.alpha0, Input.w_alpha.alpha1 };
            double[] pointTimeSet = new double[10 * Input.numTime];
            double[] pointDisSet = new double[10 * Input.numDis];
            // GetHelix keeps the StraightLine order of v_a, w_alpha, length and time, with center,
            // numCir and rotationDirection inserted between the points and the spacing array;
            // center is passed exactly as the caller set it.
            if (GetHelix(Input.NumPoint, Input.point, Input.center, Input.numCir, Input.rotationDirection, deta,
                Input.num1, Output.coordinates, out Output.numInterpPoints,
                v_a, w_alpha, ref Output.length,
                ref Output.time,  Input.num2, Output.dis_v_time,
                Input.numTime, Input.numDis, Input.timeSet, Input.disSet,
                pointTimeSet, pointDisSet) == 1) {
                for (int i = 0; i < Input.numTime; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointTimeSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointTimeSet[10 * i + 6];
                    temp.disLeft = pointTimeSet[10 * i + 7];
                    temp.seqNumRight = (int)pointTimeSet[10 * i + 8];
                    temp.disRight=pointTimeSet[10 * i + 9];
                    Output.PointTimeSet.Add(temp);
                }
                for (int i = 0; i < Input.numDis; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointDisSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointDisSet[10 * i + 6];
                    temp.disLeft = pointDisSet[10 * i + 7];
                    temp.seqNumRight = (int)pointDisSet[10 * i + 8];
                    temp.disRight=pointDisSet[10 * i + 9];
                    Output.PointDisSet.Add(temp);
                }
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Same inputs as Helix, but the native routine expects rotationDirection much later in its
        /// argument list.
        /// </summary>
        public static int Evolvent(InputParamOfEvolvent Input, OutputOfTra Output) {
            double[] deta = new double[2] { Input.deta_len, Input.deta_deg };
            double[] v_a = new double[] { Input.v_a.v0, Input.v_a.v1, Input.v_a.v2, Input.v_a.a0, Input.v_a.a1 };
            double[] w_alpha = new double[5] { Input.w_alpha.w0, Input.w_alpha.w1, Input.w_alpha.w2, Input.w_alpha.alpha0, Input.w_alpha.alpha1 };
            double[] pointTimeSet = new double[10 * Input.numTime];
            double[] pointDisSet = new double[10 * Input.numDis];
            // rotationDirection is passed after length and time here, not right after numCir as in
            // GetHelix.
            if (GetEvolvent(Input.NumPoint, Input.point, Input.center, Input.numCir, deta,
                Input.num1, Output.coordinates, out Output.numInterpPoints,
                 ref Output.length,
                ref Output.time, Input.rotationDirection, v_a, w_alpha,
                Input.num2, Output.dis_v_time,
                Input.numTime, Input.numDis, Input.timeSet, Input.disSet,
                pointTimeSet, pointDisSet) == 1) {
                // Time records unpacked with the shared ten-double layout.
                for (int i = 0; i < Input.numTime; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointTimeSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointTimeSet[10 * i + 6];
                    temp.disLeft = pointTimeSet[10 * i + 7];
                    temp.seqNumRight = (int)pointTimeSet[10 * i + 8];
                    temp.disRight=pointTimeSet[10 * i + 9];
                    Output.PointTimeSet.Add(temp);
                }
                // Distance records unpacked with the shared ten-double layout.
                for (int i = 0; i < Input.numDis; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointDisSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointDisSet[10 * i + 6];
                    temp.disLeft = pointDisSet[10 * i + 7];
                    temp.seqNumRight = (int)pointDisSet[10 * i + 8];
                    temp.disRight=pointDisSet[10 * i + 9];
                    Output.PointDisSet.Add(temp);
                }
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Builds no spacing array: numDivisions and deta_deg go to the native routine as scalars,
        /// and deta_len is not used by this path.
        /// </summary>
        public static int Spline(InputParamOfSpline Input, OutputOfTra Output) {
            double[] v_a = new double[] { Input.v_a.v0, Input.v_a.v1, Input.v_a.v2, Input.v_a.a0, Input.v_a.a1 };
            double[] w_alpha = new double[5] { Input.w_alpha.w0, Input.w_alpha.w1, Input.w_alpha.w2, Input.w_alpha.alpha0, Input.w_alpha.alpha1 };
            double[] pointTimeSet = new double[10 * Input.numTime];
            double[] pointDisSet = new double[10 * Input.numDis];
            // deta_deg is passed by value rather than inside a two-element array, matching the
            // GetSpline declaration.
            if (GetSpline(Input.NumPoint, Input.point, Input.numDivisions, Input.deta_deg,
                Input.num1, Output.coordinates, out Output.numInterpPoints,
                ref Output.length, ref Output.time, v_a, w_alpha,
                Input.num2, Output.dis_v_time,
                Input.numTime, Input.numDis, Input.timeSet, Input.disSet,
                pointTimeSet, pointDisSet) == 1) {
                // Time records unpacked with the shared ten-double layout.
                for (int i = 0; i < Input.numTime; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointTimeSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointTimeSet[10 * i + 6];
                    temp.disLeft = pointTimeSet[10 * i + 7];
                    temp.seqNumRight = (int)pointTimeSet[10 * i + 8];
                    temp.disRight=pointTimeSet[10 * i + 9];
                    Output.PointTimeSet.Add(temp);
                }
                // Distance records unpacked with the shared ten-double layout.
                for (int i = 0; i < Input.numDis; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j] = pointDisSet[10 * i + j];
                    }
                    temp.seqNumLeft = (int)pointDisSet[10 * i + 6];
                    temp.disLeft = pointDisSet[10 * i + 7];
                    temp.seqNumRight = (int)pointDisSet[10 * i + 8];
                    temp.disRight=pointDisSet[10 * i + 9];
                    Output.PointDisSet.Add(temp);
                }
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Like the other wrappers, this one passes coordinates, dis_v_time, both pose buffers
        /// and motionData as plain arrays the native side fills in place, so Output.coordinates and
        /// Output.dis_v_time must already be allocated with at least num1 and num2 elements.
        /// </summary>
        public static int FittingCircle(InputParamOfCircle Input, OutputOfTra Output) {
            // Takes the same InputParamOfCircle as Circle, so numCir and the spacing pair are
            // packed the same way.
            double[] deta = new double[2] { Input.deta_len, Input.deta_deg };
            double[] v_a = new double[] { Input.v_a.v0, Input.v_a.v1, Input.v_a.v2, Input.v_a.a0, Input.v_a.a1 };
            double[] w_alpha = new double[5] { Input.w_alpha.w0, Input.w_alpha.w1, Input.w_alpha.w2, Input.w_alpha.alpha0, Input.w_alpha.alpha1 };
            double[] pointTimeSet = new double[10 * Input.numTime];
            double[] pointDisSet = new double[10 * Input.numDis];
            // numInterpPoints is passed by ref here rather than out, so the value Output already
            // holds is sent in as well. stationID and Output.motionData are the two extra trailing
            // arguments, and motionData is used by no other wrapper.
            if (GetFittingCircle(Input.NumPoint, Input.point, Input.numCir, deta,
                Input.num1, Output.coordinates, ref Output.numInterpPoints,
                 ref Output.length, ref Output.time, v_a, w_alpha,
                Input.num2, Output.dis_v_time,
                Input.numTime, Input.numDis, Input.timeSet, Input.disSet,
                pointTimeSet, pointDisSet, Input.stationID, Output.motionData) == 1) {
                // Time records unpacked with the shared ten-double layout.
                for (int i = 0; i < Input.numTime; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j]=pointTimeSet[10 * i + j];
                    }
                    temp.seqNumLeft=(int)pointTimeSet[10 * i + 6];
                    temp.disLeft=pointTimeSet[10 * i + 7];
                    temp.seqNumRight=(int)pointTimeSet[10 * i + 8];
                    temp.disRight=pointTimeSet[10 * i + 9];
                    Output.PointTimeSet.Add(temp);
                }
                // Distance records unpacked with the shared ten-double layout.
                for (int i = 0; i < Input.numDis; i++) {
                    double[] positionAndPosture = new double[6];
                    PointTimeOrDisSet temp = new PointTimeOrDisSet(positionAndPosture);
                    for (int j = 0; j < 6; j++) {
                        temp.positionAndPosture[j]=pointDisSet[10 * i + j];
                    }
                    temp.seqNumLeft=(int)pointDisSet[10 * i + 6];
                    temp.disLeft=pointDisSet[10 * i + 7];
                    temp.seqNumRight=(int)pointDisSet[10 * i + 8];
                    temp.disRight=pointDisSet[10 * i + 9];
                    Output.PointDisSet.Add(temp);
                }
                return 1;
            }
            return 0;
        }
    }
    /// <summary>
    /// Five speed-profile values in the order the native routines read them. The wrappers copy the
    /// fields by hand rather than calling ToArray, so the order here and in those array literals
    /// must stay the same.
    /// </summary>
    public struct V_a {
        /// <summary>
        /// 速度规划参数
        /// </summary>
        public double v0; /*起点速度*/
        public double v1; /*直线段速度*/
        public double v2; /*终点速度*/
        public double a0; /*加速度*/
        public double a1; /*减速度*/
        /// <summary>
        /// Returns a new array on each call, so changing that array does not change the struct.
        /// </summary>
        public double[] ToArray() {
            return new double[5] { v0, v1, v2, a0, a1 };
        }
        /// <summary>
        /// Parameter order startVel, vel, endVel, acc, dec maps to v0, v1, v2, a0, a1.
        /// </summary>
        public V_a(double startVel,double vel,double endVel,double acc,double dec) {
            v0=startVel;
            v1=vel;
            v2=endVel;
            a0=acc;
            a1=dec;
        }
    }
    /// <summary>
    /// Angular counterpart of V_a with the same five-slot order.
    /// </summary>
    public struct W_alpha {
        /// <summary>
        /// 角速度规划参数
        /// </summary>
        public double w0; /*起点角速度*/
        public double w1; /*直线段角速度*/
        public double w2; /*终点角速度*/
        public double alpha0; /*角加速度*/
        public double alpha1; /*角减速度*/
        /// <summary>
        /// Same slot order the wrappers build inline for w_alpha.
        /// </summary>
        public double[] ToArray() {
            return new double[5] { w0, w1, w2, alpha0, alpha1 };
        }
        /// <summary>
        /// Parameter order startVel, vel, endVel, acc, dec maps to w0, w1, w2, alpha0, alpha1.
        /// </summary>
        public W_alpha(double startVel,double vel,double endVel,double acc,double dec) {
            w0=startVel;
            w1=vel;
            w2=endVel;
            alpha0=acc;
            alpha1=dec;
        }
    }
    //设定点位时间或路程
    public struct PointTimeOrDisSet {
        /*输入输出参数*/
        public double[] positionAndPosture;       //存储需要设定的时间或路程点样本的6维空间坐标,前3个坐标：位置，后3个坐标：姿态
                                                  /*输出参数*/
        public int seqNumLeft;                       //插补点集的左边序号(如果刚好为一个路径插补点就是该该点的序号;否则表示时间或是路程两边的插补点序号)
        public int seqNumRight;                       //插补点集的右边序号(如果刚好为一个路径插补点就是该该点的序号;否则表示时间或是路程两边的插补点序号)
        public double disLeft;                     //插补点集的左边序号相应的路径长度
        public double disRight;                   //插补点集的右边序号相应的路径长度
        /// <summary>
        /// Stores the given array reference, not a copy, and zeroes the four index and distance
        /// outputs.
        /// </summary>
        public PointTimeOrDisSet(double[] positAndPostu) {
            positionAndPosture=positAndPostu;
            seqNumLeft=0;
            seqNumRight=0;
            disLeft=0;
            disRight=0;
        }
    }

    //插补输入参数
    public abstract class InputParamOfTra {
        /*输入参数*/
        public double[] point;                /*路径上的离散点集P*/
        public int num1;                      /*点集coordinates的长度*/
        public V_a v_a;                     /*速度规划参数*/
        public W_alpha w_alpha;                 /*角速度规划参数*/
        /// <summary>
        /// Used only as a count passed to the native routine; nothing here ties it to the actual
        /// length of Output.dis_v_time.
        /// </summary>
        public int num2;                      /*点集dis_v_time的长度*/
        public int numTime;                   /*t的长度*/
        public int numDis;                    /*d的长度*/
        public double[] timeSet;                /*输出时间段的插补点集*/
        public double[] disSet;                 /*输出路程段的插补点集*/
        /// <summary>
        /// Only FittingCircle passes this value to native code; the other wrappers ignore it.
        /// </summary>
        public int stationID;                 /*计算条件：1工位1机器人，2工位2机器人*/

        //路径的插补密化参数
        public double deta_len;                 //插补弧长间距
        /// <summary>
        /// deta_len and deta_deg get no defaults in the constructor, so they stay zero unless set.
        /// </summary>
        public double deta_deg;                 //插补角度间距
        /// <summary>
        /// Defaults are capacities of 12000 and 6000 for coordinates and dis_v_time, plus a speed
        /// profile of 0.1 start, 1 cruise and 0.2 end with 0.2 acceleration and deceleration.
        /// Angular limits are small and the station is 1. point, timeSet and disSet stay null and
        /// numTime and numDis stay 0, so without further setup both sample lists come back empty.
        /// </summary>
        public InputParamOfTra() {
            num1=12000;
            num2=6000;
            // v_a is a struct field, so its members can be assigned in place without constructing
            // it first.
            v_a.v0=0.1;
            v_a.v1=1;
            v_a.v2=0.2;
            v_a.a0=0.2;
            v_a.a1=0.2;

            // Same in-place assignment for the angular struct.
            w_alpha.w0=0.01;
            w_alpha.w1=0.05;
            w_alpha.w2=0.01;
            w_alpha.alpha0=0.01;
            w_alpha.alpha1=0.01;
            stationID=1;
        }
        /// <summary>
        /// 需要插补的路径离散点的数量，计算公式（point数组长度/6）
        /// </summary>
        public int NumPoint {
            get {
                // Integer division: 20 doubles give 3 points and the last 2 values are ignored; a
                // null point array throws NullReferenceException here, before any native call.
                return point.Length/6;
            }
        }
    }
    //直线插补
    public class InputParamOfStraightLine : InputParamOfTra {
    }
    //空间圆弧曲线插补
    public class InputParamOfCircle : InputParamOfTra {
        /*输入参数*/
        public int numCir;                    //构成该圆弧轨迹的超点个数
    }
    //空间螺旋线曲线插补
    public class InputParamOfHelix : InputParamOfTra {
        /// <summary>
        /// Passed to GetHelix exactly as set.
        /// </summary>
        public double[] center;                 /*旋转中心的唯一坐标*/

        /*输入参数*/
        public int numCir;                    /*生成旋线的圆的个数(小于等于轨迹点的数量)*/
        /// <summary>
        /// Sent to GetHelix as a plain int right after numCir.
        /// </summary>
        public int rotationDirection;         /*旋转方向(1-顺时针;-1-逆时针)*/
    }
    //空间渐开线曲线插补
    public class InputParamOfEvolvent : InputParamOfTra {
        public double[] center;               /*起始圆心坐标(1x6)*/

        /*输入参数*/
        public int numCir;                    /*以圆代弧的个数(小于等于轨迹点的数量)*/
        /// <summary>
        /// Sent to GetEvolvent after length and time, not next to numCir.
        /// </summary>
        public int rotationDirection;         /*旋转方向(1-顺时针;-1-逆时针)*/
    }
    //样条曲线插补
    public class InputParamOfSpline : InputParamOfTra {
        /*输入参数*/
        public int numDivisions;              //样条插补的分段数
    }

    //插补输出参数
    public class OutputOfTra {
        /// <summary>
        /// Not allocated by this class; callers size it for num1 values before calling a wrapper,
        /// since the native routine writes into it.
        /// </summary>
        public double[] coordinates;            /*参数阵路径插补后的坐标点*/
        /// <summary>
        /// Also caller-allocated, sized for num2 values.
        /// </summary>
        public double[] dis_v_time;             /*参数阵(参考点速度+角速度+路径长度+插补时间)*/
        /// <summary>
        /// Created empty together with the object, so the wrappers can append without null checks.
        /// </summary>
        public List<PointTimeOrDisSet> PointTimeSet=new List<PointTimeOrDisSet>();//指定时间处的位姿
        public List<PointTimeOrDisSet> PointDisSet=new List<PointTimeOrDisSet>();//指定路程处的位姿
        /// <summary>
        /// Filled by each native call; for FittingCircle its current value is also sent in.
        /// </summary>
        public int numInterpPoints;             /*插补后坐标点的数量*/
        /// <summary>
        /// Every output object allocates these 30000 doubles, though only FittingCircle passes them
        /// to native code.
        /// </summary>
        public double[] motionData=new double[30000];//拟合复合轨迹的参数
        /// <summary>
        /// Passed by ref to all six routines, so any prior value also reaches the native side.
        /// </summary>
        public double length;                /*轮廓路径总长*/
        /// <summary>
        /// Passed by ref in the same way as length.
        /// </summary>
        public double time;                  /*轨迹插补的总时间*/
    }
}
