using MathNet.Numerics.LinearAlgebra;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// 错误代码
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Success is 1, so default(ErrorCode), which is 0, matches no member. Each later code
            /// counts up from 2, so adding or reordering members changes every following value.
            /// </summary>
            Success = 1,  // 成功
            ParameterSettingsInvalid,  // 参数设置无效
            ParameterFileReadError,  // 参数文件读取错误
            ParameterFileWriteError,  // 参数文件写入错误
            CameraChangeError,  // 摄像机旋转轴度数不匹配
            ValuesOutOfLimit,  // XYZ值超出限位范围
            LimitNotSet,  // 限位未设置
            NotEnoughPoints,  // 插值点数量少于3个
            VelparamError,  // 切削速度参数设置错误
            StationIDNotExist,  // 不存在此工站ID
            StructuralParamError,  // 几何误差系数矩阵设置错误
            StructuralParamNullError,  // 几何误差系数矩阵未设置
        }
        /// <summary>
        /// 插值类型
        /// </summary>
        public enum PathIntplCurveType
        {
            PathIntpl,  // 插值
            CircleFitting,  // 圆弧拟合
            Helix,  // 螺旋线
            Evolvent,  // 渐开线
            Evolvent_Close,  // 闭环渐开线
        }

        /// <summary>
        /// 机床类型
        /// </summary>
        public enum MachineType
        {
            _3Axis,  // 三轴机床
            _3AxisRotate,  // 三轴机床带旋转轴
            _4Axis,  // 四轴机床
            _5AxisAC,  // 五轴机床AC轴
            _5AxisBC,  // 五轴机床BC轴
        }

        /// <summary>
        /// 模式切换
        /// </summary>
        public enum ControlMode
        {
            /// <summary>
            /// Members take their values 0 to 5 in declaration order, so reordering changes what
            /// stored or compared values mean.
            /// </summary>
            剩余时间,
            完成时间,
            剩余距离,
            完成距离,
            距离比例,
            距离脉冲,
        }


        /// <summary>
        /// 直线路径插补中输出类型
        /// </summary>
        private enum PathIntplOutputType
        {
            CompletedDist,  // 输出完成距离
            RemainingDist,  // 输出剩余距离
            Immediate       // 输出瞬时距离
        }

        /// <summary>
        /// 系数表ID
        /// </summary>
        public enum LcoefID
        {
            Lcoef17,  // 工站1到工站7的系数矩阵表
            Lcoef28,  // 工站2到工站8的系数矩阵表
        }

        /// <summary>
        /// 插补曲线的旋转方向
        /// </summary>
        public enum RotationDirection
        {
            /// <summary>
            /// 顺时针                   
            /// </summary>
            Clockwise,
            /// <summary>
            /// 逆时针
            /// </summary> 
            CounterClockwise,
        }

        /// <summary>
        /// 工站参数结构体, 包含工站ID, 刀具偏移量, 工件偏移量, 系数表, 轴限位
        /// </summary>
        private struct StationParam
        {
            public int stationID;
            public XYZ Tool_offset;
            public XYZ Workpiece_offset;
            public Matrix<double> Lcoef17ParamSave;
            public Matrix<double> Lcoef28ParamSave;
            public Matrix<double> Lcoef28;
            public AxisLimit axisLimit;
        }

        /// <summary>
        /// Unlike ErrorCode, Success here is 0, so an unassigned Result reads as Success.
        /// </summary>
        private enum Result
        {
            Success,
            KeyPointsError,
            ParameterError,
            Error
        }
    }
}
