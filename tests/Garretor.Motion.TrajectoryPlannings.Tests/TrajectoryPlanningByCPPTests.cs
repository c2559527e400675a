/*
 * Runs each planning entry point of TrajectoryPlanningByCPP on one shared two-leg path and checks
 * its output against poses computed here by linear interpolation. In fills the input, Out
 * preallocates the output arrays, and Check verifies the sample count, length, time, every sample
 * and the time and distance lookups through Rec. Each test builds its own output, so only the
 * read-only point table and constants are shared.
 */
using System;
using Xunit;

namespace Garretor.Motion.TrajectoryPlannings.Tests;

// Runs the wrappers against the stand-in native planner (stubs/TrajectoryPlanning), which plans
// the polyline through the points at the running speed v_a.v1.
public class TrajectoryPlanningByCPPTests {
    // Two 5-long legs: (0,0,0) -> (3,4,0) -> (3,4,5), with a rising from 0 to 10 to 20.
    static readonly double[] P = { 0, 0, 0, 0, 0, 0, 3, 4, 0, 10, 0, 0, 3, 4, 5, 20, 0, 0 };
    /// <summary>
    /// L is the summed length of the two legs and V the speed written into v_a.v1. The time lookup
    /// T at speed V lands at distance 3, inside the first leg.
    /// </summary>
    const double L = 10, V = 2, T = 1.5, D = 7.5;

    static T0 In<T0>(T0 i, int points = 3) where T0 : InputParamOfTra {
        // Six values per point, so points = 1 keeps only the first pose.
        i.point = P[..(6 * points)];
        i.deta_len = 1;
        i.v_a.v1 = V;
        i.numTime = 2;
        i.timeSet = new[] { T, 100.0 };
        i.numDis = 1;
        i.disSet = new[] { D };
        return i;
    }

    /// <summary>
    /// The sizes keep six coordinate values and three dis_v_time values per sample.
    /// </summary>
    static OutputOfTra Out() => new OutputOfTra { coordinates = new double[12000], dis_v_time = new double[6000] };

    // Pose at distance s along the polyline, linear on all six values.
    static double[] Pose(double s) {
        // s = 5 stays in leg 0 with f = 1, which gives the corner. For s = 7.5, seg = 1 and f =
        // 0.5, giving the pose (3,4,2.5,15,0,0).
        int seg = s <= 5 ? 0 : 1;
        double f = (s - 5 * seg) / 5;
        var p = new double[6];
        for (int j = 0; j < 6; j++) p[j] = P[6 * seg + j] + f * (P[6 * seg + 6 + j] - P[6 * seg + j]);
        return p;
    }

    static void Near(double[] expected, double[] actual, int offset = 0) {
        for (int j = 0; j < expected.Length; j++) Assert.Equal(expected[j], actual[offset + j], 9);
    }

    static void Rec(PointTimeOrDisSet r, double s, double h) {
        Near(Pose(s), r.positionAndPosture);
        // The 1e-9 nudges stop rounding from splitting an s that falls on a sample: s = 3 with h =
        // 1 gives left and right both 3.
        Assert.Equal((int)Math.Floor(s / h + 1e-9), r.seqNumLeft);
        Assert.Equal((int)Math.Ceiling(s / h - 1e-9), r.seqNumRight);
        Assert.Equal(r.seqNumLeft * h, r.disLeft, 9);
        Assert.Equal(r.seqNumRight * h, r.disRight, 9);
    }

    // n samples evenly spaced over the 10-long path, ends included.
    static void Check(int result, OutputOfTra o, int n) {
        Assert.Equal(1, result);
        Assert.Equal(n, o.numInterpPoints);
        Assert.Equal(L, o.length, 9);
        Assert.Equal(L / V, o.time, 9);
        // For n = 11 this gives h = 1; Spline's n = 9 gives h = 1.25.
        double h = L / (n - 1);
        for (int k = 0; k < n; k++) {
            Near(Pose(k * h), o.coordinates, 6 * k);
            // Each triple holds the distance, the constant speed V and the elapsed time, which is
            // distance / V.
            Near(new[] { k * h, V, k * h / V }, o.dis_v_time, 3 * k);
        }
        Rec(o.PointTimeSet[0], T * V, h);
        Rec(o.PointTimeSet[1], L, h); // past the end: clamped to the last sample
        Rec(o.PointDisSet[0], D, h);
    }

    [Fact]
    public void StraightLine() {
        var o = Out();
        Check(TrajectoryPlanningByCPP.StraightLine(In(new InputParamOfStraightLine()), o), o, 11);
    }

    [Fact]
    public void Circle() {
        var o = Out();
        Check(TrajectoryPlanningByCPP.Circle(In(new InputParamOfCircle { numCir = 1 }), o), o, 11);
    }

    [Fact]
    public void Helix() {
        var o = Out();
        var i = In(new InputParamOfHelix { center = new double[6], numCir = 1, rotationDirection = 1 });
        Check(TrajectoryPlanningByCPP.Helix(i, o), o, 11);
    }

    [Fact]
    public void Evolvent() {
        var o = Out();
        var i = In(new InputParamOfEvolvent { center = new double[6], numCir = 1, rotationDirection = -1 });
        Check(TrajectoryPlanningByCPP.Evolvent(i, o), o, 11);
    }

    [Fact]
    public void Spline() {
        var o = Out();
        // Each of the two legs cut into 4 pieces: 2 * 4 + 1 samples, 1.25 apart.
        Check(TrajectoryPlanningByCPP.Spline(In(new InputParamOfSpline { numDivisions = 4 }), o), o, 9);
    }

    [Fact]
    public void FittingCircle() {
        var o = Out();
        Check(TrajectoryPlanningByCPP.FittingCircle(In(new InputParamOfCircle { numCir = 1 }), o), o, 11);
        // FittingCircle also fills motionData, which must match coordinates over all 11 samples.
        for (int j = 0; j < 6 * 11; j++) Assert.Equal(o.coordinates[j], o.motionData[j]);
    }

    [Fact]
    public void SinglePointFails() {
        var o = Out();
        // With a single point, the call returns 0 and both lookup sets stay empty.
        Assert.Equal(0, TrajectoryPlanningByCPP.StraightLine(In(new InputParamOfStraightLine(), 1), o));
        Assert.Empty(o.PointTimeSet);
        Assert.Empty(o.PointDisSet);
    }
}
