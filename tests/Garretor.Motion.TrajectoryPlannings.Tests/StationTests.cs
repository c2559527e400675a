using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using static Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning;

namespace Garretor.Motion.TrajectoryPlannings.Tests;

using XYZABC = TrajectoryPlanning.XYZABC;
using VelParam = TrajectoryPlanning.VelParam;

public class StationTests
{
    readonly ITestOutputHelper o;
    public StationTests(ITestOutputHelper o) { this.o = o; }
    static readonly double[] Off = { -100, -50, -20 };

    static string WriteFile(double[] off)
    {
        var L = new double[12, 12];
        L[0, 7] = 1; L[1, 2] = -1; L[2, 5] = 1; L[3, 9] = 1; L[4, 6] = 1; L[5, 3] = 1;
        L[6, 4] = 1; L[7, 10] = 1; L[8, 0] = -1; L[10, 1] = 1; L[11, 11] = 1;
        L[3, 8] = off[0]; L[7, 8] = off[1]; L[11, 8] = off[2];
        string f = Path.GetTempFileName();
        using var w = new BinaryWriter(File.Create(f));
        for (int j = 0; j < 12; j++) for (int i = 0; i < 12; i++) w.Write(L[i, j]);
        for (int i = 0; i < 48 + 18 + 144; i++) w.Write(0.0);
        return f;
    }

    static ErrorCode Register(int id, double[] off)
    {
        var motors = Enumerable.Range(0, 8).Select(i => new PositionArray(10 * Math.Cos(i), 10 * Math.Sin(i), 0, 0, 45 * i)).ToArray();
        return SetStructData(id, WriteFile(off), motors, new PositionArray(5, 6, 0, 0, 0), new PositionArray(1, 2, 0, 0, 0), new PositionArray(3, 4, 10, 0, 0));
    }
    static void Limits(int id)
    {
        Set_Axis_Limit(id, Axis.X, 1000, -1000); Set_Axis_Limit(id, Axis.Y, 1000, -1000); Set_Axis_Limit(id, Axis.Z, 1000, -1000);
        Set_Axis_Limit(id, Axis.A, 1, -1); Set_Axis_Limit(id, Axis.B, 95, -95); Set_Axis_Limit(id, Axis.C, 720, -720);
    }

    [Fact]
    public void Explore()
    {
        o.WriteLine(Register(1, Off).ToString());
        Limits(1);
        var pose = new XYZABC(10, 20, 30, 0, 40, 60);
        var ax = new XYZABC();
        o.WriteLine(PosAngToAxis5Dot(1, pose, ref ax, XYZABC.Zero) + " " + ax);
        var back = new XYZABC();
        o.WriteLine(Axis5ToPosAngDot(1, ax, ref back) + " " + back);
        o.WriteLine("tool " + (Axis5ToPosAngDot(1, new XYZABC(1, 2, 0, 0, 0, 0), ref back)) + " " + back);
        o.WriteLine("C centre " + TheCenterOfAxisC(1));
        o.WriteLine("B centre " + TheCenterOfAxisB(1));
    }

    void Dump(string name, ErrorCode e, OutputParam r)
    {
        o.WriteLine($"{name}: {e} n={r.motionData.Count} len={r.length} t={r.time}");
        var poses = r.motionData.Select(a => { var q = new XYZABC(); Axis5ToPosAngDot(2, a, ref q); return q; }).ToList();
        foreach (var k in Enumerable.Range(0, poses.Count).Where(k => k < 2 || k > poses.Count - 4))
            o.WriteLine($"  {k}: {poses[k]}");
        double mx = 0; int at = 0;
        for (int k = 1; k < poses.Count; k++) { double d = (poses[k].ToXYZ() - poses[k - 1].ToXYZ()).Norm(2); if (d > mx) { mx = d; at = k; } }
        o.WriteLine($"  maxstep {mx} at {at}");
    }
    InputParam In(PathIntplCurveType t, params XYZABC[] k) => new InputParam
    {
        keyPoints = k.ToList(), deta = 1, deta_deg = 2, curveType = t, velParam = new VelParam(0, 10, 0, 50, 50),
        angVelParam = new VelParam(0, 10, 0, 50, 50)
    };

    [Fact]
    public void ExplorePaths()
    {
        Register(2, Off); Limits(2);
        var P = new XYZABC[] { new(0, 0, 0, 0, 10, 20), new(10, 0, 0, 0, 20, 40), new(10, 10, 5, 0, 30, 60), new(0, 10, 0, 0, 20, 80), new(-5, 5, 0, 0, 10, 100) };
        foreach (var mt in new[] { MachineType._5AxisAC, MachineType._5AxisBC })
        {
            try { var r = new OutputParam(); Dump("orient", RobotTrajectoryPlanningFunc(2, In(PathIntplCurveType.PathIntpl, P[0], P[0] with { B = 40, C = 90 }), r, mt), r); } catch (Exception e) { o.WriteLine("orient " + e); }
            for (int n = 2; n <= 5; n++)
                try { var r = new OutputParam(); Dump("path" + n, RobotTrajectoryPlanningFunc(2, In(PathIntplCurveType.PathIntpl, P.Take(n).ToArray()), r, mt), r); } catch (Exception e) { o.WriteLine("path" + n + e); }
            try { var i = In(PathIntplCurveType.Helix, P[0] with { X = 10 }, new XYZABC(0, 10, 5, 0, 30, 60)); i.numOfTurns = 1; var r = new OutputParam(); Dump("helix", RobotTrajectoryPlanningFunc(2, i, r, mt), r); } catch (Exception e) { o.WriteLine("helix " + e); }
            try { var i = In(PathIntplCurveType.Evolvent, P[0] with { X = 10 }, new XYZABC(0, 20, 0, 0, 30, 60)); i.numOfTurns = 1; var r = new OutputParam(); Dump("evol", RobotTrajectoryPlanningFunc(2, i, r, mt), r); } catch (Exception e) { o.WriteLine("evol " + e); }
            try { var r = new OutputParam(); Dump("fit", RobotTrajectoryPlanningFunc(2, In(PathIntplCurveType.CircleFitting, new XYZABC(10, 0, 0, 0, 10, 20), new XYZABC(0, 10, 0, 0, 20, 30), new XYZABC(-10, 0, 0, 0, 30, 40), new XYZABC(0, -10, 0, 0, 20, 50)), r, mt), r); } catch (Exception e) { o.WriteLine("fit " + e); }
        }
    }
}
