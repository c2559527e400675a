/*
 * Holds one output sample of a trajectory: a pose plus per-wheel subsequence numbers and axis
 * distances. It is built from a pose with the four wheel fields set to zero, and can be printed as
 * a single space-separated line.
 */
using Garretor.Motion.TrajectoryPlannings;

namespace Garretor.Motion.TrajectoryPlanningsCPP
{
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
            // Prints the six pose values in parentheses, then seqNumLeft, disLeft, disRight and
            // seqNumRight in that order, each followed by three spaces. The pose's
            // velocityOf_5Axis is not printed.
            return "(" + this.positionAndPosture.X.ToString() + " " + this.positionAndPosture.Y.ToString() + " " + this.positionAndPosture.Z.ToString() + "   " + this.positionAndPosture.A.ToString() + " " + this.positionAndPosture.B.ToString() + " " + this.positionAndPosture.C.ToString() + ") " + this.seqNumLeft.ToString() + "   " + this.disLeft.ToString() + "   " + this.disRight.ToString() + "   " + this.seqNumRight.ToString() + "   ";
        }
    }
}
