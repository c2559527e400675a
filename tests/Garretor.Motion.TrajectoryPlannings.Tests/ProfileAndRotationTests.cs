using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning;
using P = Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning.XYZABC;
using Vel = Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning.VelParam;

namespace Garretor.Motion.TrajectoryPlannings.Tests
{
    /// <summary>
    /// The speed profile and the quaternion rules, through the public calls that use them.
    /// </summary>
    public class ProfileAndRotationTests
    {
        static OutputParam PlanLine(Vel vel, double length, out ErrorCode result)
        {
            var input = new InputParam(new List<P> { new P(0, 0, 0), new P(length, 0, 0) }, vel, 0.125, TrajectoryPlanning.RotationDirection.Clockwise, PathIntplCurveType.PathIntpl, new List<ControlPoint>());
            var output = new OutputParam();
            result = RobotTrajectoryPlanningFunc(0, input, output, MachineType._3Axis);
            return output;
        }

        [Fact]
        public void ShortPath_PeaksBelowTheRunningSpeed_FromStartSpeedToEndSpeed()
        {
            // Start 2, end 4, running 100 never reached: v² = 4 + 2·10·s meets 16 + 2·30·(8 - s)
            // at s = 6.15 with v² = 127; time = (v - 2)/10 + (v - 4)/30. Samples lie 0.125 apart.
            var o = PlanLine(new Vel(2, 100, 4, 10, 30), 8, out var result);
            Assert.Equal(ErrorCode.Success, result);
            var v = o.motionData.Select(p => p.velocityOf_5Axis).ToList();
            double peak = Math.Sqrt(127);
            Assert.Equal(2, v[0], 9);
            Assert.Equal(4, v[^1], 9);
            Assert.Equal(Math.Sqrt(4 + 20 * 6.125), v.Max(), 9);
            Assert.Equal(49, v.IndexOf(v.Max()));
            Assert.Equal((peak - 2) / 10 + (peak - 4) / 30, o.time, 9);
        }

        [Theory]
        [InlineData(0, 0, 0, 0, 0)]    // no running speed (a default VelParam)
        [InlineData(0, 10, 1, 0, 5)]   // cannot leave rest
        [InlineData(1, 10, 0, 5, 0)]   // cannot reach rest
        public void UnusableVelParam_GivesVelparamError(double start, double run, double end, double acc, double dec)
        {
            var vel = new Vel { startVel = start, runningVel = run, endVel = end, Acc = acc, Dec = dec };
            PlanLine(vel, 8, out var result);
            Assert.Equal(ErrorCode.VelparamError, result);
        }

        static double[,] Rotation(P p)
        {
            double a = p.A * Math.PI / 180, b = p.B * Math.PI / 180, c = p.C * Math.PI / 180;
            double[,] rz = { { Math.Cos(c), -Math.Sin(c), 0 }, { Math.Sin(c), Math.Cos(c), 0 }, { 0, 0, 1 } };
            double[,] ry = { { Math.Cos(b), 0, Math.Sin(b) }, { 0, 1, 0 }, { -Math.Sin(b), 0, Math.Cos(b) } };
            double[,] rx = { { 1, 0, 0 }, { 0, Math.Cos(a), -Math.Sin(a) }, { 0, Math.Sin(a), Math.Cos(a) } };
            return Mul(Mul(rz, ry), rx);
        }
        static double[,] Mul(double[,] l, double[,] r)
        {
            var m = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        m[i, j] += l[i, k] * r[k, j];
            return m;
        }
        /// <summary>
        /// The angle of the rotation taking one pose to the other, from the trace of R1ᵀR2.
        /// </summary>
        static double AngleBetween(P p, P q)
        {
            double[,] r1 = Rotation(p), r2 = Rotation(q);
            double trace = 0;
            for (int i = 0; i < 3; i++)
                for (int k = 0; k < 3; k++)
                    trace += r1[k, i] * r2[k, i];
            return Math.Acos(Math.Max(-1, Math.Min(1, (trace - 1) / 2)));
        }

        [Fact]
        public void QuaternionInterpolation_EndsAtBothPoses_WithEvenAngularSteps()
        {
            P start = new P(0, 0, 0, 10, 20, 30), end = new P(0, 0, 0, -15, 50, 100);
            PositionIntplFor5AxisWithQuaternion(start, end, 2, out double degree, out P[] poses, 9);
            Assert.Equal(9, poses.Length);
            Assert.True(AngleBetween(poses[0], start) < 1e-9 && AngleBetween(poses[8], end) < 1e-9);
            Assert.Equal(start.B, poses[0].B, 9);
            Assert.Equal(end.C, poses[8].C, 9);
            double total = AngleBetween(start, end);
            for (int i = 1; i < poses.Length; i++)
                Assert.Equal(total / 8, AngleBetween(poses[i - 1], poses[i]), 9);
            // degree is the angle between the quaternions, half the rotation angle, in radians.
            Assert.Equal(total / 2, degree, 9);
            // Without a count, one point per full step of delta degrees.
            PositionIntplFor5AxisWithQuaternion(start, end, 2, out _, out P[] stepped);
            Assert.Equal((int)Math.Floor(degree / (2 * Math.PI / 180)), stepped.Length);
            // The same pose twice is no turn, so no step is due, even where the dot product
            // rounds above one.
            PositionIntplFor5AxisWithQuaternion(new P(0, 0, 0, 5, 5, 5), new P(0, 0, 0, 5, 5, 5), 2, out double none, out P[] same);
            Assert.Equal(0, none);
            Assert.Empty(same);
        }

        [Fact]
        public void SquadControlPoints_KeepTheEnds_AndAreUnitLength()
        {
            // Turns about Z by 0, 30 and 60 degrees lie on one great arc, so the inner control
            // point is the middle quaternion itself; a bend off the arc gives another unit one.
            Func<double, Quaternion> aboutZ = d => new Quaternion(Math.Cos(d * Math.PI / 360), 0, 0, Math.Sin(d * Math.PI / 360));
            var onArc = new[] { aboutZ(0), aboutZ(30), aboutZ(60) };
            var cps = Quaternion.GetControlPointsForSquad(onArc);
            Assert.Same(onArc[0], cps[0]);
            Assert.Same(onArc[2], cps[2]);
            Assert.Equal(1, Quaternion.DotProduct(cps[1], onArc[1]), 9);

            var bent = new[] { aboutZ(0), aboutZ(30), new Quaternion(Math.Cos(0.3), Math.Sin(0.3), 0, 0) };
            var q = Quaternion.GetControlPointsForSquad(bent)[1];
            Assert.Equal(1, Math.Sqrt(q.W * q.W + q.X * q.X + q.Y * q.Y + q.Z * q.Z), 9);
            Assert.True(Quaternion.DotProduct(q, bent[1]) < 1 - 1e-6);
            // Only null equals null.
            Quaternion none = null;
            Assert.True(q != null && !(null == q) && none == null);
        }
    }
}
