using System;
using System.Collections.Generic;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        /// <summary>
        /// 梯形速度规划: one sample per path point, with the distance along the path, the speed
        /// and the time to reach it, both continuing from pre. The last count - 1 entries of
        /// lengths are the gaps between consecutive points; their sum is the length planned, so
        /// the last sample holds the total length and time. The speed starts at startVel, rises at
        /// Acc to runningVel, holds it and falls at Dec to endVel, peaking lower on a short path.
        /// </summary>
        private static ErrorCode Trapezoidal(ref DisVelTime[] dvt, DisVelTime pre, VelParam vp, List<double> lengths, double length, int count)
        {
            // A profile with no running speed, or that cannot leave or reach rest, is refused.
            if (!vp.Check() || vp.runningVel <= 0 || (vp.startVel == 0 && vp.Acc == 0) || (vp.endVel == 0 && vp.Dec == 0))
                return ErrorCode.VelparamError;
            double[] s = new double[Math.Max(count, 0)];
            for (int i = 1; i < count; i++)
            {
                int k = lengths.Count - count + i;
                s[i] = s[i - 1] + (k >= 0 ? lengths[k] : 0);
            }
            double total = count > 0 ? s[count - 1] : 0;
            double acc = vp.Acc, dec = vp.Dec;
            double v0 = Math.Min(vp.startVel, vp.runningVel), v2 = Math.Min(vp.endVel, vp.runningVel);
            double peak = vp.runningVel;
            if (acc > 0 && dec > 0)
                peak = Math.Min(peak, Math.Sqrt((2 * total * acc * dec + v0 * v0 * dec + v2 * v2 * acc) / (acc + dec)));
            else if (acc > 0)
                peak = Math.Min(peak, Math.Sqrt(v0 * v0 + 2 * acc * total));
            else if (dec > 0)
                peak = Math.Min(peak, Math.Sqrt(v2 * v2 + 2 * dec * total));
            // Accelerating up to sAcc, running up to sDec, decelerating to the end.
            double sAcc = acc > 0 ? Math.Max(0, (peak * peak - v0 * v0) / (2 * acc)) : 0;
            double sDec = dec > 0 ? Math.Max(sAcc, total - Math.Max(0, (peak * peak - v2 * v2) / (2 * dec))) : total;

            double Speed(double x)
            {
                if (x < sAcc)
                    return Math.Sqrt(v0 * v0 + 2 * acc * x);
                if (x <= sDec)
                    return peak;
                return Math.Sqrt(v2 * v2 + 2 * dec * (total - x));
            }
            double Time(double x)
            {
                double t = 0;
                if (Math.Min(x, sAcc) > 0)
                    t += (Math.Sqrt(v0 * v0 + 2 * acc * Math.Min(x, sAcc)) - v0) / acc;
                if (Math.Min(x, sDec) > sAcc)
                    t += (Math.Min(x, sDec) - sAcc) / peak;
                if (x > sDec)
                    t += (Speed(sDec) - Speed(x)) / dec;
                return t;
            }

            dvt = new DisVelTime[s.Length];
            for (int i = 0; i < s.Length; i++)
                dvt[i] = new DisVelTime(pre.dis + s[i], Speed(s[i]), pre.time + Time(s[i]));
            return ErrorCode.Success;
        }

        /// <summary>
        /// Rotation-led segment of count points, each deta_deg apart, in the RTCP straight line.
        /// After a segment that moved in XYZ, the linear block gathered in para is planned into
        /// dvt and 1 is returned so that the caller appends it; para then starts a new block with
        /// this segment's angular steps. After another rotation the steps are only added and 0 is
        /// returned.
        /// </summary>
        private static int RtcpDVT(double length, int count, bool lastWasRotation, ref GetDVTpara para, double deta_deg, ref DisVelTime[] dvt, DisVelTime pre, VelParam vp)
        {
            int flushed = 0;
            if (!lastWasRotation)
            {
                Trapezoidal(ref dvt, pre, vp, para.lengthBetweenPoints, para.length, para.indexOfEnd - para.indexOfStart);
                para = new GetDVTpara(para.indexOfEnd, para.indexOfEnd + 1, 0.0);
                flushed = 1;
            }
            for (int i = 0; i < count; i++)
                para.lengthBetweenPoints.Add(deta_deg / 180.0 * Math.PI);
            para.Modify(count, length);
            return flushed;
        }

        /// <summary>
        /// 控制点计算: Output becomes the index of the first sample where the control point's
        /// event is reached, or -1. 距离比例 takes Value as a share of length (0 to 1); 距离脉冲
        /// gets one index per pulse edge in Output_pulse, Number pulses of pulse_on on and
        /// pulse_off off from the distance Value.
        /// </summary>
        private static void CalculateControlPoints(ref List<ControlPoint> controlPoints, DisVelTime[] dvt, double length, double time)
        {
            foreach (ControlPoint cp in controlPoints)
            {
                switch (cp.Mode)
                {
                    case ControlMode.剩余时间:
                        cp.Output = Array.FindIndex(dvt, p => time - p.time <= cp.Value);
                        break;
                    case ControlMode.完成时间:
                        cp.Output = Array.FindIndex(dvt, p => p.time >= cp.Value);
                        break;
                    case ControlMode.剩余距离:
                        cp.Output = Array.FindIndex(dvt, p => length - p.dis <= cp.Value);
                        break;
                    case ControlMode.完成距离:
                        cp.Output = Array.FindIndex(dvt, p => p.dis >= cp.Value);
                        break;
                    case ControlMode.距离比例:
                        cp.Output = Array.FindIndex(dvt, p => p.dis >= cp.Value * length);
                        break;
                    case ControlMode.距离脉冲:
                        cp.Output_pulse = new List<int>();
                        for (int k = 0; k < 2 * cp.Number; k++)
                        {
                            double edge = cp.Value + (k / 2) * (cp.pulse_on + cp.pulse_off) + (k % 2) * cp.pulse_on;
                            int index = Array.FindIndex(dvt, p => p.dis >= edge);
                            if (index >= 0)
                                cp.Output_pulse.Add(index);
                        }
                        break;
                }
            }
        }
    }
}
