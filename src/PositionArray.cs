/*
 * Holds one machine position as a five-slot double array ordered X, Y, Z, A, C, and its named
 * properties read and write those slots directly. Arrays passed in or handed out are the same
 * instance, so a change made through either side shows in both.
 */
namespace Garretor.Motion.TrajectoryPlannings
{
    /// <summary>
    /// 保存坐标和角度数据。
    /// </summary>
    public class PositionArray
    {
        public PositionArray()
        {
            Motor_Array = new double[5];
        }
        public PositionArray(double[] array)
        {
            // The caller's array is kept by reference and its length is not checked, so the
            // properties need at least five elements.
            Motor_Array = array;
        }
        public PositionArray(double x, double y, double z, double a, double c)
        {
            Motor_Array = new double[5] { x, y, z, a, c };
        }
        public double X
        {
            get => Motor_Array[0];
            set => Motor_Array[0] = value;
        }
        public double Y
        {
            get => Motor_Array[1];
            set => Motor_Array[1] = value;
        }
        public double Z
        {
            get => Motor_Array[2];
            set => Motor_Array[2] = value;
        }
        public double C
        {
            get => Motor_Array[4];
            set => Motor_Array[4] = value;
        }
        public double[] ToArray()
        {
            return Motor_Array;
        }

        /// <summary>
        /// 将数组转换为PositionArray。
        /// </summary>
        /// <param name="Motor_Array"></param>
        public void ArrayTo(double[] Motor_Array)
        {
            // Copies element by element into the existing array, so other holders of it see the
            // new values; both arrays need at least five elements.
            this.Motor_Array[0] = Motor_Array[0];
            this.Motor_Array[1] = Motor_Array[1];
            this.Motor_Array[2] = Motor_Array[2];
            this.Motor_Array[3] = Motor_Array[3];
            this.Motor_Array[4] = Motor_Array[4];
        }


        /// <summary>
        /// XYZ坐标和角度A、角度C的数组。
        /// </summary>
        public double[] Motor_Array;

        public double A
        {
            get => Motor_Array[3];
            set => Motor_Array[3] = value;
        }

        public int GetLength => Motor_Array.Length;

        public void ConvertC_axis()
        {
            // Shifts C in place, and each call subtracts again: 200 becomes 20, then -160.
            Motor_Array[4] -= 180;
        }
        public TrajectoryPlanning.XYZABC ToXYZABC()
        {
            return new TrajectoryPlanning.XYZABC(X, Y, Z, 0, A, C, 0);
        }
    }
}
