/*
 * Defines the data passed into and out of five-axis trajectory planning. Poses are XYZABC values
 * that can be added, subtracted and scaled. Linear and angular motion limits each travel as a set
 * of start, cruise and end speeds plus acceleration and deceleration. Input classes derive from
 * InputParamOf5Axis, which carries the key points and segmentation settings, and add circle,
 * helix, evolvent or spline options. Results come back in OutputParamOf5Axis as a list of poses, a
 * distance-velocity-time table and per-sample TimeOrDisSetOfOutput arrays.
 */
using System.Collections.Generic;

namespace Garretor.Motion.TrajectoryPlannings
{
    public struct VelParam
    {
        public double v0;
        public double v1;
        public double v2;
        public double a0;
        public double a1;
        /// <summary>
        /// The array order is v0, v1, v2, a0, a1, which matches the constructor's start, cruise,
        /// end, acceleration and deceleration arguments.
        /// </summary>
        public double[] ToArray() //struct轉陣列函數
        {
            return new double[] { v0, v1, v2, a0, a1 };
        }
        public VelParam(double velStart, double vel, double velEnd, double acc, double dec)
        {
            this.v0 = velStart;
            this.v1 = vel;
            this.v2 = velEnd;
            this.a0 = acc;
            this.a1 = dec;
        }
    }

    public struct AngVelParam
    {
        public double w0;
        public double w1;
        public double w2;
        public double alpha0;
        public double alpha1;
        /// <summary>
        /// Uses the same five-element order as VelParam.ToArray: w0, w1, w2, alpha0, alpha1.
        /// </summary>
        public double[] ToArray() //struct轉陣列函數
        {
            return new double[] { w0, w1, w2, alpha0, alpha1 };
        }
        public AngVelParam(double velStart, double vel, double velEnd, double acc, double dec)
        {
            this.w0 = velStart;
            this.w1 = vel;
            this.w2 = velEnd;
            this.alpha0 = acc;
            this.alpha1 = dec;
        }
    }

    public struct XYZABC
    {
        public double X;
        public double Y;
        public double Z;
        public double A;
        public double B;
        public double C;
        /// <summary>
        /// The constructors set this value, but no ToArray variant includes it and all four
        /// arithmetic operators return it as 0.
        /// </summary>
        public double velocityOf_5Axis;
        public double[] ToArray() //struct轉陣列函數
        {
            return new double[] { X, Y, Z, A, B, C };
        }
        /// <summary>
        /// Returns five values and skips A, while ToArrayXYZ keeps only the position.
        /// </summary>
        public double[] ToArrayXYZBC() //struct轉陣列函數
        {
            return new double[] { X, Y, Z, B, C };
        }
        public double[] ToArrayXYZ() //struct轉陣列函數
        {
            return new double[] { X, Y, Z };
        }
        /// <summary>
        /// Reads indices 0 to 5, so the array needs at least six elements or indexing throws; any
        /// extra elements are ignored.
        /// </summary>
        public XYZABC(double[] array, double vel = 0)
        {
            this.X = array[0];
            this.Y = array[1];
            this.Z = array[2];
            this.A = array[3];
            this.B = array[4];
            this.C = array[5];
            this.velocityOf_5Axis = vel;
        }
        public XYZABC(double x, double y, double z, double a, double b, double c, double vel = 0)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.A = a;
            this.B = b;
            this.C = c;
            this.velocityOf_5Axis = vel;
        }
        /// <summary>
        /// Works component by component on the six pose values only. For example, (1,2,3,0,0,90) +
        /// (1,0,0,0,0,-90) gives (2,2,3,0,0,0), with velocityOf_5Axis 0.
        /// </summary>
        public static XYZABC operator +(XYZABC left, XYZABC right) //兩個位置姿態相加函式
        {
            return new XYZABC(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.A + right.A, left.B + right.B, left.C + right.C);
        }
        public static XYZABC operator -(XYZABC left, XYZABC right) //兩個位置姿態相減函式
        {
            return new XYZABC(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.A - right.A, left.B - right.B, left.C - right.C);
        }
        /// <summary>
        /// Both operand orders scale all six components, so 0.5 * p and p * 0.5 give the same pose,
        /// and a + t * (b - a) compiles with t on the left.
        /// </summary>
        public static XYZABC operator *(double left, XYZABC right) //純量乘上位置姿態函式
        {
            return new XYZABC(left * right.X, left * right.Y, left * right.Z, left * right.A, left * right.B, left * right.C);
        }
        public static XYZABC operator *(XYZABC left, double right) //純量乘上位置姿態函式
        {
            return new XYZABC(left.X * right, left.Y * right, left.Z * right, left.A * right, left.B * right, left.C * right);
        }
    }

    public struct DisVelTime //等時距片段移動距離速度時間表
    {
        public double dis;
        public double vel;
        public double time;
        public DisVelTime(double d, double v, double t)
        {
            this.dis = d;
            this.vel = v;
            this.time = t;
        }
        /// <summary>
        /// Compares all three fields with exact floating-point equality, so values that differ only
        /// by rounding compare unequal; != is the negation of the same test.
        /// </summary>
        public static bool operator ==(DisVelTime left, DisVelTime right)
        {
            return (left.dis == right.dis) && (left.vel == right.vel) && (left.time == right.time);
        }
        public static bool operator !=(DisVelTime left, DisVelTime right)
        {
            return !((left.dis == right.dis) && (left.vel == right.vel) && (left.time == right.time));
        }
    }

    public struct TimeOrDisSetOfOutput
    {
        public XYZABC positionAndPosture;    //位置姿態
        public int seqNumLeft;               //左輪馬達子序列
        public int seqNumRight;              //右輪馬達子序列
        public double disLeft;               //左輪軸移動距離
        public double disRight;              //右輪軸移動距離

        //constructor:
        public TimeOrDisSetOfOutput(XYZABC positAndPostu)
        {
            this.positionAndPosture = positAndPostu;
            this.seqNumLeft = 0;
            this.seqNumRight = 0;
            this.disLeft = 0.0;
            this.disRight = 0.0;
        }
        //Overrload ToString method:
        public override string ToString() //成員函數之多載
        {
            return "(" + this.positionAndPosture.X.ToString() + " " + this.positionAndPosture.Y.ToString() + " " + this.positionAndPosture.Z.ToString() + "   " + this.positionAndPosture.A.ToString() + " " + this.positionAndPosture.B.ToString() + " " + this.positionAndPosture.C.ToString() + ") " + this.seqNumLeft.ToString() + "   " + this.disLeft.ToString() + "   " + this.disRight.ToString() + "   " + this.seqNumRight.ToString() + "   ";
        }
    }

    public enum RotationDirection
    {
        Clockwise,        //順時針
        CounterClockwise  //逆時針
    }
    public enum CurveType //曲線類型
    {
        CircleFitting, //圓弧指令
        Helix,         //圓螺線指令
        Evolvent       //圓漸開線指令
    }
    /// <summary>
    /// Has no access modifier, so it is internal to the assembly; Success is the default value 0.
    /// </summary>
    enum Result //計算結果代碼
    {
        Success,         //解出來
        KeyPointsError,  //解出來但輸入按鍵點有誤
        ParameterError,
    }
    public abstract class InputParamOf5Axis
    {
        public XYZABC[] points;          //輸入點陣列
        public VelParam velParam;        //起始速度、中間返回速度、結束速度、爬升加速度、下降減速度
        public AngVelParam angVelParam;        //起始速度、中間返回速度、結束速度、爬升加速度、下降減速度
        public int numTime;              //等時間片段數
        public int numDis;               //等距離片段數
        public double[] timeSet;         //等時間片段時間設定值
        public double[] disSet;          //等距離片段距離設定值
        public int stationID;            //0:右腳站立,1:左腳站立,2:not defined
        public double deta_len;          //距離解析度
        public double deta_deg;          //角度解析度

        //constructor:
        public InputParamOf5Axis()
        {
            // Defaults are start and end speed 0, cruise 1, and acceleration and deceleration 5;
            // the angular set has cruise 0.05 with rates of 1. points, timeSet and disSet stay
            // null.
            this.velParam = new VelParam(0, 1, 0, 5, 5);
            this.angVelParam = new AngVelParam(0, 0.05, 0, 1, 1);
            // Only this constructor sets stationID; the key-point constructor leaves it at 0.
            this.stationID = 1;
        }
        public InputParamOf5Axis(XYZABC[] keyPoints, VelParam velparam, AngVelParam angvelparam)
        {
            this.points = keyPoints;
            this.velParam = velparam;
            this.angVelParam = angvelparam;
        }
        public int NumOfPoint
        {
            // Throws NullReferenceException while points is null, as it is after the parameterless
            // constructor.
            get { return this.points.Length; }
        }
        
    }
    public class InputParamForStraightLine : InputParamOf5Axis
    {
        //constructor:
        public InputParamForStraightLine() { }
        
    }
    public class InputParamForCircle : InputParamOf5Axis
    {
        public XYZABC center;               //圓心
        public int insideOrOutside;         //圓內接或圓外切
        public RotationDirection rotationDirection;   //圓旋向
        public int isClose;
        public int numOfTurns = 1;          //Turn of rotation(circle: must be a integer)
        /// <summary>
        /// Chains to the base defaults. numOfTurns starts at 1, and rotationDirection starts at
        /// Clockwise, the enum's first value.
        /// </summary>
        public InputParamForCircle() { }
    }
    public class InputParamForHelix : InputParamForCircle
    {
        public TrajectoryPlanning.XYZ normal;                //單位法向量
        public InputParamForHelix() { }
    }
    public class InputParamForEvolvent : InputParamForCircle
    {
        public bool endWithCircle;       //是否接一個完整圓
        public InputParamForEvolvent() { }
    }
    public class InputParamForSpline : InputParamOf5Axis
    {
        /// <summary>
        /// Set to 0.5 whenever a spline input is created, unless the caller assigns another value.
        /// </summary>
        public double tension = 0.5;     //tension
        public InputParamForSpline() { }
    }

    public class OutputParamOf5Axis
    {
        /// <summary>
        /// Starts as an empty list so poses can be appended right away; disVelTime and the two
        /// point arrays stay null until they are assigned.
        /// </summary>
        public List<XYZABC> coordinates = new List<XYZABC>();   //紀錄XYZABC
        public DisVelTime[] disVelTime;       //等時距片段資訊:移動距離速度時間表
        public double length;                 //總長(線)或度數(角)
        public double time;
        public int numInterpPoints;           //等周期，內差點數
        public TimeOrDisSetOfOutput[] PointTimeSet; //等時距子程序輸出結果
        public TimeOrDisSetOfOutput[] PointDisSet;  //等距離子程序輸出結果

    }




}
