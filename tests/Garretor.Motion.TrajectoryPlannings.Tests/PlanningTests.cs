/*
 * These tests run the planner on lines, circles, splines, fitted circles, helices, involutes, a
 * 4-axis path, a polar path, control points and bad input. Plan builds an InputParam from the
 * shared profile and the given key points, lets a callback adjust it, and calls the planner with
 * station 0. AssertPath checks the two ends and every gap, and checks that the reported length
 * equals the sum of the gaps. Tests that compare two plans, as with Helix turns and
 * Evolvent_Close, rely on both sharing the same leading samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning;
using P = Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning.XYZABC;
using Vel = Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning.VelParam;
using Dir = Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning.RotationDirection;

namespace Garretor.Motion.TrajectoryPlannings.Tests
{
    /// <summary>
    /// RobotTrajectoryPlanningFunc for the machines that need no station: 3-axis, 4-axis, polar.
    /// </summary>
    public class PlanningTests
    {
        /// <summary>
        /// Start speed 0, running speed 10, end speed 0, and acceleration and deceleration 20:
        /// reaching 10 from rest takes 10²/(2·20) = 2.5 of distance and 0.5 s.
        /// </summary>
        static readonly Vel Profile = new Vel(0, 10, 0, 20, 20);

        /// <summary>
        /// The out output is created here and filled by the planner, and the planner's error code
        /// is returned.
        /// </summary>
        static ErrorCode Plan(MachineType type, PathIntplCurveType curve, double deta, out OutputParam output, Action<InputParam> set, params P[] points)
        {
            var input = new InputParam(points.ToList(), Profile, deta, Dir.CounterClockwise, curve, new List<ControlPoint>());
            // The callback runs after the input is built, so a test can change the centre, turns,
            // direction, step or control points; passing null keeps the defaults.
            set?.Invoke(input);
            output = new OutputParam();
            return RobotTrajectoryPlanningFunc(0, input, output, type);
        }

        /// <summary>
        /// Only X, Y and Z count, so any A, B or C in the samples is ignored.
        /// </summary>
        static double Dist(P a, P b) => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));
        /// <summary>
        /// Radius and Angle work in the XY plane around (cx, cy); Angle is in radians in (-π, π].
        /// </summary>
        static double Radius(P p, double cx, double cy) => Math.Sqrt(Math.Pow(p.X - cx, 2) + Math.Pow(p.Y - cy, 2));
        static double Angle(P p, double cx, double cy) => Math.Atan2(p.Y - cy, p.X - cx);

        /// <summary>
        /// Ends at the given points, no gap longer than the step, the length the sum of the gaps.
        /// </summary>
        static List<double> AssertPath(OutputParam output, P first, P last, double deta, double tolerance = 1e-6)
        {
            var m = output.motionData;
            var gaps = Enumerable.Range(1, m.Count - 1).Select(i => Dist(m[i], m[i - 1])).ToList();
            // Both ends only need to lie within 1e-3 of the given points.
            Assert.True(Dist(m[0], first) < 1e-3 && Dist(m[^1], last) < 1e-3);
            // Curved paths pass a larger tolerance, because a gap is a chord while the sampling
            // may step by arc length.
            Assert.All(gaps, g => Assert.True(g <= deta + tolerance, $"gap {g}"));
            // The length is compared to 6 decimal places.
            Assert.Equal(gaps.Sum(), output.length, 6);
            return gaps;
        }

        [Fact]
        public void TwoPoints_GiveLineAtTheStep_WithTrapezoidalProfile()
        {
            // The repeated first point leaves two distinct points, which the test expects to give
            // a straight line of length 10.
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out var o, null, new P(0, 0, 0), new P(0, 0, 0), new P(6, 8, 0)));
            var gaps = AssertPath(o, new P(0, 0, 0), new P(6, 8, 0), 0.5);
            // A length of 10 at step 0.5 gives 20 gaps and so 21 samples.
            Assert.Equal(21, o.motionData.Count);
            Assert.All(gaps, g => Assert.Equal(0.5, g, 9));
            // 0 -> 10 at 20 over 2.5, 5 at 10, 10 -> 0 over 2.5: 0.5 s + 0.5 s + 0.5 s.
            Assert.Equal(1.5, o.time, 9);
            Assert.Equal(0, o.motionData[0].velocityOf_5Axis);
            // Sample 10 lies at distance 5, inside the running stretch from 2.5 to 7.5.
            Assert.Equal(10, o.motionData[10].velocityOf_5Axis, 9);
            Assert.Equal(0, o.motionData[^1].velocityOf_5Axis, 9);
            // Sample 2 lies at distance 1, still accelerating: sqrt(0 + 2·20·1) = sqrt(40) ≈ 6.32.
            Assert.Equal(Math.Sqrt(2 * 20 * 1.0), o.motionData[2].velocityOf_5Axis, 9);
        }

        [Fact]
        public void ThreePoints_GiveCircleThroughThem()
        {
            // All three points lie on the circle of radius 10 around (1, 2) at Z = 3, at angles 0,
            // 90 and 180 degrees; the half circle is 10π ≈ 31.42 long.
            P a = new P(11, 2, 3), b = new P(1, 12, 3), c = new P(-9, 2, 3);
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out var o, null, a, b, c));
            AssertPath(o, a, c, 0.5);
            Assert.All(o.motionData, p => Assert.Equal(10, Radius(p, 1, 2), 9));
            // The middle key point must appear among the samples, not just near the path.
            Assert.Contains(o.motionData, p => Dist(p, b) < 1e-9);
            Assert.Equal(Math.PI * 10, o.length, 1);
        }

        [Fact]
        public void ThreeCollinearPoints_GiveLineFromFirstToThird()
        {
            // The middle point at X = 4 is not a sample; the line still runs from X = 0 to X = 10
            // in 20 steps.
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out var o, null, new P(0, 0, 0), new P(4, 0, 0), new P(10, 0, 0)));
            AssertPath(o, new P(0, 0, 0), new P(10, 0, 0), 0.5);
            Assert.Equal(21, o.motionData.Count);
            Assert.All(o.motionData, p => Assert.Equal(0, p.Y));
        }

        [Fact]
        public void FourPoints_GiveSplineThroughEveryKeyPointAtTheStep()
        {
            // Four key points give three segments.
            P[] keys = { new P(0, 0, 0), new P(10, 5, 0), new P(20, 0, 0), new P(30, 5, 2) };
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out var o, null, keys));
            // The gap tolerance is 0.02, because samples are spaced by arc length and the chords
            // between them come out slightly shorter.
            var gaps = AssertPath(o, keys[0], keys[3], 0.5, 0.02);
            foreach (var k in keys)
                Assert.Contains(o.motionData, p => Dist(p, k) < 1e-9);
            // Inside a segment the samples are one step of arc length apart.
            Assert.True(gaps.Count(g => Math.Abs(g - 0.5) < 0.02) >= gaps.Count - 3);
        }

        [Fact]
        public void CircleFitting_SamplesOneArcThroughTheGivenPoints()
        {
            // Seven points at angles 0, π/8, …, 6π/8 on the circle of radius 10 around (1, 2) at Z
            // = 3; the arc from first to last is 10·3π/4 ≈ 23.56 long.
            var arc = Enumerable.Range(0, 7).Select(i => new P(1 + 10 * Math.Cos(i * Math.PI / 8), 2 + 10 * Math.Sin(i * Math.PI / 8), 3)).ToArray();
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.CircleFitting, 0.5, out var o, null, arc));
            // Gaps here are only held to 1.0, twice the step.
            AssertPath(o, arc[0], arc[6], 1.0);
            Assert.All(o.motionData, p => Assert.Equal(10, Radius(p, 1, 2), 6));
            Assert.Equal(10 * 6 * Math.PI / 8, o.length, 2);
        }

        [Theory]
        [InlineData(Dir.CounterClockwise, Math.PI / 2)]
        [InlineData(Dir.Clockwise, 3 * Math.PI / 2)]
        public void Helix_GrowsRadiusAndHeightWithTheAngleTurned(Dir direction, double sweep)
        {
            // The start lies at radius 5 and angle 0 around (1, 2); the end lies at radius 10 and
            // angle π/2, 5 higher. That is a sweep of π/2 counter-clockwise or 3π/2 clockwise.
            P start = new P(6, 2, 0), end = new P(1, 12, 5);
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out var o, i => { i.center = new XY(1, 2); i.rotationDirection = direction; }, start, end));
            AssertPath(o, start, end, 0.5, 1e-4);
            double sign = direction == Dir.CounterClockwise ? 1 : -1;
            foreach (var p in o.motionData.Take(o.motionData.Count - 1))
            {
                // Flipping the sign for clockwise and wrapping into [0, 2π) gives the angle turned
                // so far; for example, a clockwise sample at -π/2 has turned π/2.
                double turned = (sign * Angle(p, 1, 2) + 2 * Math.PI) % (2 * Math.PI);
                // Radius and height both grow in proportion to the angle turned: from 5 to 10, and
                // from 0 to 5.
                Assert.Equal(5 + 5 * turned / sweep, Radius(p, 1, 2), 3);
                Assert.Equal(5 * turned / sweep, p.Z, 3);
            }
        }

        [Fact]
        public void Helix_WithTurns_WindsFullCirclesAtTheEndRadiusAndHeight()
        {
            P start = new P(6, 2, 0), end = new P(1, 12, 5);
            Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out var once, i => i.center = new XY(1, 2), start, end);
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out var o, i => { i.center = new XY(1, 2); i.numOfTurns = 2; }, start, end));
            // The samples past the single-pass plan are the extra turns.
            var turns = o.motionData.Skip(once.motionData.Count).ToList();
            // Two full circles of radius 10 at step 0.5 give about 2π·10·2/0.5 ≈ 251.3 samples, so
            // 250 to 253 are accepted.
            Assert.InRange(turns.Count, (int)Math.Floor(2 * Math.PI * 10 * 2 / 0.5) - 1, (int)Math.Floor(2 * Math.PI * 10 * 2 / 0.5) + 2);
            Assert.All(turns.Take(turns.Count - 1), p => { Assert.Equal(10, Radius(p, 1, 2), 9); Assert.Equal(5, p.Z, 9); });
            // A 0.5 arc on radius 10 has a chord of 0.5 to three decimals.
            Assert.Equal(0.5, Dist(turns[1], turns[2]), 3);
        }

        [Fact]
        public void Helix_FromOneKeyPointAwayFromTheCentre_IsAFullCircle()
        {
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out var o, i => i.center = new XY(0, 0), new P(5, 0, 1), new P(5, 0, 1)));
            // A circle of radius 5 at step 0.5: floor(31.42/0.5) + 1 = 63 samples.
            Assert.Equal((int)Math.Floor(2 * Math.PI * 5 / 0.5) + 1, o.motionData.Count);
            Assert.All(o.motionData, p => Assert.Equal(5, Radius(p, 0, 0), 9));
            Assert.All(o.motionData, p => Assert.Equal(1, p.Z, 9));
            // A single key point gives the same circle.
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out var one, i => i.center = new XY(0, 0), new P(5, 0, 1)));
            Assert.Equal(o.motionData.Count, one.motionData.Count);
            Assert.All(one.motionData, p => Assert.Equal(5, Radius(p, 0, 0), 9));
            // Each extra turn adds a full circle.
            foreach (var curve in new[] { PathIntplCurveType.Helix, PathIntplCurveType.Evolvent })
            {
                Plan(MachineType._3Axis, curve, 0.5, out var turns, i => { i.center = new XY(0, 0); i.numOfTurns = 1; }, new P(5, 0, 1), new P(5, 0, 1));
                // numOfTurns = 1 doubles the circle: floor(62.83/0.5) + 1 = 126 samples.
                Assert.Equal((int)Math.Floor(2 * Math.PI * 5 * 2 / 0.5) + 1, turns.motionData.Count);
            }
        }

        [Fact]
        public void Helix_FromTheCentre_SpiralsOutToTheEndPoint()
        {
            P end = new P(0, 8, 4);
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out var o, i => i.center = new XY(0, 0), new P(0, 0, 0), end));
            AssertPath(o, new P(0, 0, 0), end, 0.5, 1e-4);
            Assert.All(o.motionData, p => Assert.True(Radius(p, 0, 0) <= 8 + 1e-6));
            // Out to radius 4, the first half turn, the spiral lies on the side it turns to.
            foreach (var curve in new[] { PathIntplCurveType.Helix, PathIntplCurveType.Evolvent })
                foreach (var d in new[] { Dir.Clockwise, Dir.CounterClockwise })
                {
                    Plan(MachineType._3Axis, curve, 0.5, out var s, i => { i.center = new XY(0, 0); i.rotationDirection = d; }, new P(0, 0, 0), new P(8, 0, 0));
                    // Samples at the centre or at radius 4 and beyond are left out of this check.
                    Assert.All(s.motionData.Where(p => Radius(p, 0, 0) is > 0.1 and < 4), p => Assert.Equal(d == Dir.CounterClockwise ? 1 : -1, Math.Sign(p.Y)));
                }
        }

        [Fact]
        public void Evolvent_SpiralsFromStartToEnd_AndEvolventCloseAddsACircleAtTheEndRadius()
        {
            // The start lies at radius 2 and angle 0; the end lies at radius 8 and angle π/2,
            // reached counter-clockwise.
            P start = new P(2, 0, 0), end = new P(0, 8, 0);
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Evolvent, 0.5, out var o, i => i.center = new XY(0, 0), start, end));
            AssertPath(o, start, end, 0.5, 1e-4);
            foreach (var p in o.motionData.Take(o.motionData.Count - 1))
                Assert.Equal(2 + 6 * ((Angle(p, 0, 0) + 2 * Math.PI) % (2 * Math.PI)) / (Math.PI / 2), Radius(p, 0, 0), 3);

            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.Evolvent_Close, 0.5, out var closed, i => i.center = new XY(0, 0), start, end));
            // Skipping one sample fewer makes the circle start at the sample the two plans share
            // at the end point.
            var circle = closed.motionData.Skip(o.motionData.Count - 1).ToList();
            // At least (int)(2π·8/0.5) = 100 samples on the closing circle.
            Assert.True(circle.Count >= (int)(2 * Math.PI * 8 / 0.5));
            Assert.All(circle, p => Assert.Equal(8, Radius(p, 0, 0), 1));
        }

        [Theory]
        [InlineData(Dir.CounterClockwise, 10, -1)]
        [InlineData(Dir.Clockwise, -10, 1)]
        public void FourAxis_RotaryAxisFollowsThePathHeading(Dir direction, double startX, double sense)
        {
            // A half circle of radius 10 run counter-clockwise from (10, 0) or clockwise from (-10, 0).
            Assert.Equal(ErrorCode.Success, Plan(MachineType._4Axis, PathIntplCurveType.PathIntpl, 0.5, out var o,
                i => { i.ToolLengthAndStartAngle = new double[] { 2, 30 }; i.RotateAxisConnectWith = Axis.Z; i.rotationDirection = direction; },
                new P(startX, 0, 0), new P(0, 10, 0), new P(-startX, 0, 0)));
            var m = o.motionData;
            Assert.Equal(30, m[0].C);
            for (int i = 0; i < m.Count - 1; i++)
            {
                // The tool tip, shifted back by the tool length along C, lies on the circle.
                double c = m[i].C * Math.PI / 180;
                var tip = new P(m[i].X + 2 * Math.Cos(c), m[i].Y + 2 * Math.Sin(c), 0);
                Assert.Equal(10, Radius(tip, 0, 0), 9);
                // Counter-clockwise C keeps its angle to the heading; clockwise C mirrors it.
                double heading = Angle(tip, 0, 0) * 180 / Math.PI + (direction == Dir.CounterClockwise ? 90 : -90);
                // IEEERemainder compares modulo 360. Counter-clockwise at the start: the tip is at
                // (10, 0), the heading is 90, and C = 90 - 60 = 30. Clockwise: the tip is at (-10,
                // 0), the heading is 180 - 90 = 90, and C = 120 - 90 = 30.
                Assert.Equal(0, Math.IEEERemainder(m[i].C + sense * heading - (30 + sense * 90), 360), 6);
            }
        }

        [Fact]
        public void Polar_KeyPointsArePlannedAsTheirCartesianCircle()
        {
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3AxisRotate, PathIntplCurveType.PathIntpl, 0.5, out var polar, null,
                new P(10, 0, 0, 0, 0, 0), new P(10, 0, 0, 0, 0, 90), new P(10, 0, 0, 0, 0, 180)));
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out var cart, null,
                new P(10, 0, 0), new P(0, 10, 0), new P(-10, 0, 0)));
            Assert.Equal(cart.motionData.Count, polar.motionData.Count);
            for (int i = 0; i < cart.motionData.Count; i++)
            {
                var p = polar.motionData[i];
                // Converting each polar sample back to Cartesian must reproduce the Cartesian plan
                // sample for sample.
                var back = new P(p.X * Math.Cos(p.C * Math.PI / 180), p.X * Math.Sin(p.C * Math.PI / 180), p.Z);
                Assert.True(Dist(back, cart.motionData[i]) < 1e-9);
            }
            Assert.Equal(cart.time, polar.time);
        }

        [Fact]
        public void ControlPoints_GiveTheIndexWhereEachEventHappens()
        {
            // A 10-long line at step 0.5: sample k lies at 0.5·k; the profile runs 0 -> 10 over
            // 2.5 (0.5 s), holds 10 to 7.5 (1.0 s) and stops at 10 (1.5 s).
            var cps = new List<ControlPoint>
            {
                new ControlPoint(ControlMode.剩余时间, 0.72),
                new ControlPoint(ControlMode.完成时间, 0.72),
                new ControlPoint(ControlMode.剩余距离, 2.3),
                new ControlPoint(ControlMode.完成距离, 2.3),
                new ControlPoint(ControlMode.距离比例, 0.51),
                new ControlPoint(ControlMode.距离脉冲, 1.2, 2, 1, 2),
            };
            Assert.Equal(ErrorCode.Success, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out var o, i => i.controlPointsInput = cps, new P(0, 0, 0), new P(10, 0, 0)));
            // A distance maps to the first sample at or beyond it, at index distance/0.5 rounded
            // up: 5.3 gives 10.6, so 11.
            Assert.Equal(11, o.GetControlPointOutput(0));  // time >= 0.78: distance >= 5.3
            // 4.7 gives 9.4, so 10.
            Assert.Equal(10, o.GetControlPointOutput(1));  // time >= 0.72: distance >= 4.7
            Assert.Equal(16, o.GetControlPointOutput(2));  // distance >= 7.7
            // 2.3 gives 4.6, so 5.
            Assert.Equal(5, o.GetControlPointOutput(3));
            // The share 0.51 of length 10 is 5.1, which gives 10.2, so 11.
            Assert.Equal(11, o.GetControlPointOutput(4));  // distance >= 5.1
            // Edges at 1.2, 2.2 (on 1), 4.2 (off 2), 5.2.
            Assert.Equal(new[] { 3, 5, 9, 11 }, Enumerable.Range(0, 4).Select(k => o.GetControlPointOutput(5, k)));
            // Two pulses give only four edges, so a fifth index gives -1.
            Assert.Equal(-1, o.GetControlPointOutput(5, 4));
        }

        [Fact]
        public void BadInput_GivesItsErrorCode()
        {
            // A step of 0 is refused.
            Assert.Equal(ErrorCode.ParameterSettingsInvalid, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out _, i => i.deta = 0, new P(0, 0, 0), new P(1, 0, 0)));
            // Two equal points leave a single point, too few for a path.
            Assert.Equal(ErrorCode.NotEnoughPoints, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out _, null, new P(1, 1, 1), new P(1, 1, 1)));
            // Unlike a point away from the centre, which gives a full circle, a helix from a
            // single point on the centre itself is refused.
            Assert.Equal(ErrorCode.NotEnoughPoints, Plan(MachineType._3Axis, PathIntplCurveType.Helix, 0.5, out _, i => i.center = new XY(1, 1), new P(1, 1, 1), new P(1, 1, 1)));
            // No key point: the spline fails; a third point back on the first: no line.
            Assert.Equal(ErrorCode.ParameterSettingsInvalid, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out _, null));
            Assert.Equal(ErrorCode.NotEnoughPoints, Plan(MachineType._3Axis, PathIntplCurveType.PathIntpl, 0.5, out _, null, new P(0, 0, 0), new P(10, 0, 0), new P(0, 0, 0)));
        }
    }
}
