/*
 * Checks the station calls end to end: each test registers a station from a parameter file built
 * around a known table model, then drives kinematics, offsets, locks, recentring and five-axis
 * planning through the public static calls. Results are compared with values worked out by hand
 * from that model. Register is the shared setup: it writes the file, calls SetStructData and sets
 * the axis limits, so every later call for that ID sees the same geometry. Stations are looked up
 * by ID, so an ID that was never registered answers StationIDNotExist.
 */
using System;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Xunit;
using static Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning;

namespace Garretor.Motion.TrajectoryPlannings.Tests;

using XYZABC = TrajectoryPlanning.XYZABC;
using VelParam = TrajectoryPlanning.VelParam;

// A table whose pose is Ry(B)·Rz(C) with translation (X, Y, Z) plus the offsets Off, so both rotary
// axes pass through -Off, and the tool direction of a pose (B, C) is the one PosAng2PosDir gives.
// Registered with camera and tool at -Off and the altimeter in the plane of the motors, the derived
// Lcoef28 equals this Lcoef17. Each test uses its own station IDs.
public class StationTests
{
    /// <summary>
    /// Centre is -Off, the point (100, 50, 20) that both rotary axes pass through.
    /// </summary>
    static readonly double[] Off = { -100, -50, -20 };
    static readonly PositionArray Centre = new(100, 50, 20, 0, 0);

    /// <summary>
    /// Takes the offsets as a parameter so that the same table model can be written with its axes
    /// elsewhere.
    /// </summary>
    static Matrix<double> Model(double[] off)
    {
        var L = Matrix<double>.Build.Dense(12, 12);
        L[0, 7] = 1; L[1, 6] = -1; L[2, 0] = 1; L[4, 2] = 1; L[5, 3] = 1; L[8, 5] = -1; L[9, 4] = 1; L[10, 1] = 1;
        // Column 8 carries the offsets into rows 3, 7 and 11. In column-major order these sit at
        // 8·12 + 3 = 99, 8·12 + 7 = 103 and 107, the indices the recentring test reads back.
        L[3, 9] = 1; L[7, 10] = 1; L[11, 11] = 1; L[3, 8] = off[0]; L[7, 8] = off[1]; L[11, 8] = off[2];
        return L;
    }

    // The parameter file: Lcoef17 column by column, then 48 + 18 + 144 zeros.
    static string ParamFile(double[] off)
    {
        string f = Path.GetTempFileName();
        using var w = new BinaryWriter(File.Create(f));
        foreach (double v in Model(off).ToColumnMajorArray()) w.Write(v);
        // The 210 zeros reserve the motor, camera/tool/altimeter and Lcoef28 blocks that
        // SetStructData fills in, at 144, 192 and 210.
        for (int i = 0; i < 210; i++) w.Write(0.0);
        return f;
    }

    /// <summary>
    /// Reads the file back as consecutive 8-byte doubles; the integer division drops any trailing
    /// partial value.
    /// </summary>
    static double[] Doubles(string f) { var b = File.ReadAllBytes(f); return Enumerable.Range(0, b.Length / 8).Select(i => BitConverter.ToDouble(b, 8 * i)).ToArray(); }

    /// <summary>
    /// Eight distinct motor positions on a circle of radius 10 at height 5. Only their storage is
    /// checked, as six-value records; motor 1 sits at 150 to 155.
    /// </summary>
    static readonly PositionArray[] Motors = Enumerable.Range(0, 8).Select(i => new PositionArray(10 * Math.Cos(i), 10 * Math.Sin(i), 5, 0, 45 * i)).ToArray();

    /// <summary>
    /// Set_Axis_Limit takes the maximum before the minimum. A is pinned to 0..0, X, Y and Z get
    /// ±500, C gets ±720, and B defaults to ±90. The altimeter at (3, 4, 5) is stored after camera
    /// and tool.
    /// </summary>
    static string Register(int id, double bMin = -90, double bMax = 90, PositionArray cam = null, PositionArray tool = null, double[] off = null)
    {
        string f = ParamFile(off ?? Off);
        Assert.Equal(ErrorCode.Success, SetStructData(id, f, Motors, cam ?? Centre, tool ?? Centre, new PositionArray(3, 4, 5, 0, 0)));
        foreach (Axis a in new[] { Axis.X, Axis.Y, Axis.Z }) Set_Axis_Limit(id, a, 500, -500);
        Set_Axis_Limit(id, Axis.A, 0, 0); Set_Axis_Limit(id, Axis.B, bMax, bMin); Set_Axis_Limit(id, Axis.C, 720, -720);
        return f;
    }

    /// <summary>
    /// ToAxis passes XYZABC.Zero as the reference axis position. Both helpers fail the test on any
    /// code other than Success, so they can be used inline.
    /// </summary>
    static XYZABC ToAxis(int id, XYZABC pose) { var a = new XYZABC(); Assert.Equal(ErrorCode.Success, PosAngToAxis5Dot(id, pose, ref a, XYZABC.Zero)); return a; }
    static XYZABC ToPose(int id, XYZABC axis) { var p = new XYZABC(); Assert.Equal(ErrorCode.Success, Axis5ToPosAngDot(id, axis, ref p)); return p; }
    /// <summary>
    /// Near takes the norm over all six coordinates. NearXYZ compares position only, for checks
    /// where an angle may come back in another equivalent form.
    /// </summary>
    static void Near(XYZABC e, XYZABC a, double tol = 1e-6) => Assert.True((e - a).Norm(2) < tol, $"expected {e}, got {a}");
    static void NearXYZ(XYZABC e, XYZABC a, double tol = 1e-6) => Assert.True((e.ToXYZ() - a.ToXYZ()).Norm(2) < tol, $"expected {e}, got {a}");
    /// <summary>
    /// Adding 360 before the second % maps negatives into [0, 360): -150 gives (-150 + 360) % 360 =
    /// 210.
    /// </summary>
    static double Mod360(double a) => ((a % 360) + 360) % 360;

    [Fact]
    public void SetStructData_RegistersRewritesAndRefuses()
    {
        var cam = new PositionArray(105, 56, 20, 0, 0);
        string f = Register(101, cam: cam, tool: Centre);
        var d = Doubles(f);
        // 354 doubles: 144 for Lcoef17, 48 for eight motors, 18 for camera, tool and altimeter,
        // and 144 for Lcoef28.
        Assert.Equal(354, d.Length);
        Assert.Equal(Model(Off).ToColumnMajorArray(), d[..144]);
        Assert.Equal(new[] { 10 * Math.Cos(1), 10 * Math.Sin(1), 5, 0, 0, 45 }, d[150..156]);
        // Camera, tool and altimeter follow the motors as six-value records, each padded with a
        // zero.
        Assert.Equal(new double[] { 105, 56, 20, 0, 0, 0, 100, 50, 20, 0, 0, 0, 3, 4, 5, 0, 0, 0 }, d[192..210]);
        // The tool position sees the reference point under the camera at XY = 0, the camera position
        // sees it shifted by tool - camera.
        var tool = ToPose(101, Centre.ToXYZABC());
        Assert.Equal(0, tool.X, 6); Assert.Equal(0, tool.Y, 6);
        var atCam = ToPose(101, cam.ToXYZABC());
        // tool - camera = (100 - 105, 50 - 56) = (-5, -6).
        Assert.Equal(-5, atCam.X, 6); Assert.Equal(-6, atCam.Y, 6);
        // Registered again with the camera at the centre, the file holds the new Lcoef28, which
        // then equals Lcoef17.
        Assert.Equal(ErrorCode.Success, SetStructData(103, f, Motors, Centre, Centre, new PositionArray(3, 4, 5, 0, 0)));
        // Compares the Lcoef28 block from index 210 with the Lcoef17 values saved in d before the
        // rewrite.
        Assert.All(Doubles(f)[210..].Zip(d[..144]), p => Assert.Equal(p.Second, p.First, 9));

        string cut = Path.GetTempFileName();
        // 800 bytes hold only 100 of the 354 doubles.
        File.WriteAllBytes(cut, File.ReadAllBytes(f)[..800]);
        Assert.Equal(ErrorCode.ParameterFileReadError, SetStructData(102, cut, Motors, Centre, Centre, Centre));
        Assert.Equal(ErrorCode.ParameterFileReadError, SetStructData(102, f + ".missing", Motors, Centre, Centre, Centre));
        // The file is valid here, so the null camera is the only cause of the error.
        Assert.Equal(ErrorCode.StructuralParamNullError, SetStructData(102, f, Motors, null, Centre, Centre));
    }

    [Fact]
    public void AxisLimits_SetBeforeAndAfterRegistration()
    {
        var axes = Enum.GetValues<Axis>();
        // The limits are set on ID 111 before it is registered. Using 10 + n and -1 - n, with n
        // the axis's enum value, gives each axis its own pair.
        foreach (var a in axes) Assert.Equal(ErrorCode.Success, Set_Axis_Limit(111, a, 10 + (int)a, -1 - (int)a));
        SetStructData(111, ParamFile(Off), Motors, Centre, Centre, Centre);
        double[] lim = null;
        // Get returns [min, max], the reverse of the argument order to Set, and registration has
        // kept the limits set earlier.
        foreach (var a in axes) { Assert.Equal(ErrorCode.Success, Get_Axis_Limit(111, a, ref lim)); Assert.Equal(new double[] { -1 - (int)a, 10 + (int)a }, lim); }
        foreach (var a in axes) Set_Axis_Limit(111, a, 20 + (int)a, -2);
        // Setting the limits again after registration replaces both bounds.
        foreach (var a in axes) { Get_Axis_Limit(111, a, ref lim); Assert.Equal(new double[] { -2, 20 + (int)a }, lim); }
        Assert.Equal(ErrorCode.StationIDNotExist, Get_Axis_Limit(112, Axis.X, ref lim));
    }

    [Fact]
    public void Kinematics_RoundTripsAndKeepsTheRotaryCentre()
    {
        Register(121, bMin: -30, bMax: 110);
        // The workpiece origin sits on both rotary axes, so it stays at -Off whatever B and C are.
        NearXYZ(new XYZABC(100, 50, 20), ToAxis(121, new XYZABC(0, 0, 0, 0, 35, 70)));
        var pose = new XYZABC(1, 2, 3, 0, 20, 30);
        var axis = ToAxis(121, pose);
        var back = ToPose(121, axis);
        NearXYZ(pose, back);
        Assert.Equal(20, back.B, 6); Assert.Equal(30, Mod360(back.C), 6);
        var viaMatrix = new XYZABC();
        // The overload taking the 12×12 model instead of a station ID must reach the same pose as
        // station 121.
        Axis5ToPosAngDot(Model(Off), axis, ref viaMatrix);
        Near(back, viaMatrix);
        // B limits favour B+, so a B- pose comes back as the same tool direction (-B, C + 180).
        back = ToPose(121, ToAxis(121, new XYZABC(1, 2, 3, 0, -20, 30)));
        NearXYZ(pose, back);
        // The C angle may come back as -150 or as 210; Mod360 folds either form to 210.
        Assert.Equal(20, back.B, 6); Assert.Equal(210, Mod360(back.C), 6);

        XYZABC none = new();
        // ID 122 is never registered.
        Assert.Equal(ErrorCode.StationIDNotExist, PosAngToAxis5Dot(122, pose, ref none, XYZABC.Zero));
        Assert.Equal(ErrorCode.StationIDNotExist, Axis5ToPosAngDot(122, axis, ref none));
    }

    [Fact]
    public void CameraChanged_RecentresTheTableFromFivePoints()
    {
        // The camera sees the mark q at five C positions of a table whose axes really pass through -Off2.
        double[] q = { 7, 3, 0 }, off2 = { -90, -60, -20 };
        // Each point is -(Rz(c)·q) - off2. At c = 0 this gives (-7 + 90, -3 + 60, 20) = (83, 57,
        // 20).
        var pts = new[] { 0.0, 30, 120, 210, 300 }.Select(c =>
        {
            double r = c * Math.PI / 180;
            return new PositionArray(-(Math.Cos(r) * q[0] - Math.Sin(r) * q[1]) - off2[0], -(Math.Sin(r) * q[0] + Math.Cos(r) * q[1]) - off2[1], -q[2] - off2[2], 0, c);
        }).ToArray();
        string f = Register(131);
        // The int overload returns -1 on failure, as the missing-file case shows, and writes the
        // recentred model back to the file.
        Assert.NotEqual(-1, SetStructDataAfterCameraChanged(131, f, pts));
        var d = Doubles(f);
        // Indices 99 and 103 are the X and Y offsets of Lcoef17. They now hold off2's -90 and -60
        // instead of -100 and -50.
        Assert.Equal(-90, d[99], 6); Assert.Equal(-60, d[103], 6);
        double error = -1;
        // The overload with an error out-value returns an ErrorCode and is run on a fresh station.
        Assert.Equal(ErrorCode.Success, SetStructDataAfterCameraChanged(132, Register(132), pts, ref error));
        foreach (int id in new[] { 131, 132 })
        {
            var c = TheCenterOfAxisC(id);
            Assert.Equal(90, c.X, 6); Assert.Equal(60, c.Y, 6);
        }
        // At B = -20 the tool Z axis leans toward -X, and the mark runs on a circle of radius 8 in
        // the plane square to it, round the same centre.
        double s = Math.Sin(Math.PI / 9), co = Math.Cos(Math.PI / 9);
        // At C = 0 the mark sits at (8·cos 20°, 0, 8·sin 20°) from the centre, about (7.52, 0,
        // 2.74). With B = -20 in every point, the fit has to undo the tilt.
        var tilted = new[] { 0.0, 30, 120, 210, 300 }.Select(c => new PositionArray(8 * co * Math.Cos(c * Math.PI / 180) - off2[0],
            8 * Math.Sin(c * Math.PI / 180) - off2[1], 8 * s * Math.Cos(c * Math.PI / 180) - off2[2], -20, c)).ToArray();
        f = Register(134);
        Assert.NotEqual(-1, SetStructDataAfterCameraChanged(134, f, tilted));
        d = Doubles(f);
        Assert.Equal(-90, d[99], 6); Assert.Equal(-60, d[103], 6);
        // A missing file gives -1 from the int overload and ParameterFileReadError from the
        // ErrorCode overload.
        Assert.Equal(-1, SetStructDataAfterCameraChanged(133, f + ".missing", pts));
        Assert.Equal(ErrorCode.ParameterFileReadError, SetStructDataAfterCameraChanged(133, f + ".missing", pts, ref error));
    }

    [Fact]
    public void Offsets_ShiftThePoseOrTheAxes()
    {
        Register(141);
        var p = new XYZABC(1, 2, 3, 0, 20, 30);
        var d = new XYZABC(4, -5, 6);
        // Both values are taken before any offset is set.
        XYZABC before = ToAxis(141, p), shifted = ToAxis(141, p + d);
        Assert.Equal(ErrorCode.Success, WorkPiece_Offset(141, d.ToArrayXYZ()));
        Near(shifted, ToAxis(141, p));
        // The tool offset starts again from the saved calibration and moves the axes by -d.
        Assert.Equal(ErrorCode.Success, Tool_PhyAxis_Offset(141, d.ToArrayXYZ()));
        // With d = (4, -5, 6), every axis value moves by (-4, 5, -6) from before. The earlier
        // workpiece offset no longer shows.
        Near(before - d, ToAxis(141, p));
        Assert.Equal(ErrorCode.StationIDNotExist, WorkPiece_Offset(142, d.ToArrayXYZ()));
        Assert.Equal(ErrorCode.StationIDNotExist, Tool_PhyAxis_Offset(142, d.ToArrayXYZ()));
    }

    [Fact]
    public void Locks_FreezeTheLockedRotaryAxes()
    {
        Register(151);
        var at = new XYZABC(10, 20, 30, 0, 25, 40);
        var before = ToPose(151, at);
        // Locked at B = 25 (and C = 40), other B (and C) values give the position of the locked ones.
        Assert.Equal(ErrorCode.Success, Lock_RotAxis_A(151, 25));
        NearXYZ(before, ToPose(151, at with { B = 70 }));
        Assert.Equal(ErrorCode.Success, Lock_RotAxis_AC(151, 25, 40));
        NearXYZ(before, ToPose(151, at with { B = 70, C = 100 }));
        Assert.Equal(ErrorCode.StationIDNotExist, Lock_RotAxis_A(152, 25));
        Assert.Equal(ErrorCode.StationIDNotExist, Lock_RotAxis_AC(152, 25, 40));
    }

    [Fact]
    public void Centres_OfAxisCAndB()
    {
        Register(161);
        // The C axis centre is -Off.
        Near(new XYZABC(100, 50, 20), TheCenterOfAxisC(161));
        var b = TheCenterOfAxisB(161);
        Assert.Equal(100, b.X, 6); Assert.Equal(20, b.Z, 6);
    }

    [Theory]
    [InlineData(-7)]   // stepping along the tool direction
    [InlineData(7)]    // stepping away: Z is set directly
    public void AxisZ_RaiseAndArrive(double dz)
    {
        Register(171);
        var start = new XYZABC(1, 2, 3, 0, 20, 30);
        var a0 = ToAxis(171, start);
        // Near compares all six values, so raising by 5 changes only the axis Z, by -5.
        Near(a0 - new XYZABC(0, 0, 5), ToAxis(171, AxisZ_Raise(171, start, 5)));
        var a = ToAxis(171, AxisZ_ArriveTo(171, start, a0.Z + dz));
        Assert.Equal(a0.X, a.X, 6); Assert.Equal(a0.Y, a.Y, 6);
        // Z only has to land within 0.1 of the target, while X and Y must stay put.
        Assert.InRange(a.Z, a0.Z + dz - 0.1, a0.Z + dz + 0.1);
    }

    /// <summary>
    /// The step is 1 in position and 2 in angle. Both profiles start and end at rest, with running
    /// speed 10 and acc/dec 50, so each speed-up and slow-down covers 10²/(2·50) = 1.
    /// </summary>
    static InputParam Input(PathIntplCurveType t, params XYZABC[] k) => new()
    {
        keyPoints = k.ToList(), deta = 1, deta_deg = 2, curveType = t,
        velParam = new VelParam(0, 10, 0, 50, 50), angVelParam = new VelParam(0, 10, 0, 50, 50),
    };

    /// <summary>
    /// All four key points lie 10 from the Z axis through the origin, so circles and fits through
    /// them have radius 10; only K3 is raised, to Z = 5.
    /// </summary>
    static readonly XYZABC K0 = new(10, 0, 0, 0, 10, 20), K1 = new(0, 10, 0, 0, 20, 40), K2 = new(-10, 0, 0, 0, 30, 60), K3 = new(0, -10, 5, 0, 20, 80);

    // Each plan ends on its last key point, stays in the limits, moves in small steps, and keeps
    // its positions on its curve: r(pose) gives the radius about the Z axis through the origin.
    // Repeated key points count once.
    [Theory]
    [InlineData(181, "orientation", MachineType._5AxisAC, 0)]
    [InlineData(182, "line", MachineType._5AxisBC, 0)]
    [InlineData(183, "circle", MachineType._5AxisAC, 0)]
    [InlineData(184, "spline", MachineType._5AxisBC, 0)]
    [InlineData(185, "helix", MachineType._5AxisAC, 1)]
    [InlineData(186, "evolvent", MachineType._5AxisBC, 1)]
    [InlineData(187, "evolvent from the centre", MachineType._5AxisAC, 2)]
    [InlineData(188, "fitting", MachineType._5AxisBC, 0)]
    [InlineData(189, "spline turning in place", MachineType._5AxisAC, 0)]
    [InlineData(190, "line shorter than the step", MachineType._5AxisBC, 0)]
    public void FiveAxisPlans(int id, string kind, MachineType type, int turns)
    {
        // The default B limits of ±90 are what the range check below relies on.
        Register(id);
        var input = kind switch
        {
            "orientation" => Input(PathIntplCurveType.PathIntpl, K0, K0 with { B = 40, C = 90 }),
            "line" => Input(PathIntplCurveType.PathIntpl, K0, K0, K1),
            "circle" => Input(PathIntplCurveType.PathIntpl, K0, K0, K1, K2),
            "spline" => Input(PathIntplCurveType.PathIntpl, K0, K1, K2, K3),
            "spline turning in place" => Input(PathIntplCurveType.PathIntpl, K0, K1, K1 with { B = 24 }, K2, K3),
            "line shorter than the step" => Input(PathIntplCurveType.PathIntpl, K0, K0 with { B = 11 }, K0 with { B = 12 }, K0 with { X = 10.5, B = 13 }),
            "helix" => Input(PathIntplCurveType.Helix, K0, K1 with { Z = 5 }),
            "evolvent" => Input(PathIntplCurveType.Evolvent, K0, K1 with { Y = 20 }),
            "evolvent from the centre" => Input(PathIntplCurveType.Evolvent, K0 with { X = 0 }, K1 with { Y = 20 }),
            _ => Input(PathIntplCurveType.CircleFitting, K0, K1, K2, K3 with { Z = 0 }),
        };
        input.numOfTurns = turns;
        var keys = input.keyPoints.ToArray();
        var output = new OutputParam();
        Assert.Equal(ErrorCode.Success, RobotTrajectoryPlanningFunc(id, input, output, type));
        var axes = output.motionData;
        var poses = axes.Select(a => ToPose(id, a)).ToList();
        Near(ToAxis(id, keys[0]), axes[0], 1e-4);
        // The first sample is at rest because startVel is 0.
        Assert.Equal(0, axes[0].velocityOf_5Axis);
        Assert.All(axes, a => { Assert.InRange(a.X, -500, 500); Assert.InRange(a.B, -90, 90); Assert.InRange(a.C, -720, 720); Assert.True(a.velocityOf_5Axis >= 0); });
        for (int i = 1; i < poses.Count; i++)
        {
            // Accepts position steps up to twice deta and B steps up to 5 degrees.
            Assert.True((poses[i].ToXYZ() - poses[i - 1].ToXYZ()).Norm(2) <= 2 * input.deta, $"step {i}");
            Assert.True(Math.Abs(poses[i].B - poses[i - 1].B) <= 5, $"B step {i}");
        }
        double R(XYZABC p) => Math.Sqrt(p.X * p.X + p.Y * p.Y);
        switch (kind)
        {
            case "orientation":
                // Only the angles change, so every position stays at K0 and the path length is 0.
                Assert.All(poses, p => NearXYZ(K0, p));
                Assert.Equal(0, output.length);
                break;
            case "line":
                // The path runs from K0 (10, 0) to K1 (0, 10), so X + Y stays 10. The repeated K0
                // adds no segment.
                Assert.All(poses, p => Assert.Equal(10, p.X + p.Y, 6));
                Assert.Equal(Math.Sqrt(200), output.length, 6);
                // Acc and dec take 10/50 = 0.2 each over distance 1. The remaining 14.142 - 2 =
                // 12.142 at speed 10 takes 1.214, for a total of 1.614 = √200/10 + 0.2.
                Assert.Equal(Math.Sqrt(200) / 10 + 10.0 / 50, output.time, 6);
                break;
            case "circle": case "fitting": Assert.All(poses, p => Assert.Equal(10, R(p), 4)); break;
            case "helix": Assert.All(poses, p => Assert.Equal(10, R(p), 4)); break;
            // The spline must pass through K2 to within 1e-4 in position.
            case "spline": case "spline turning in place": Assert.Contains(poses, p => (p.ToXYZ() - K2.ToXYZ()).Norm(2) < 1e-4); break;
            // Only the last key point moves the position, by 0.5 in X, which is less than the step
            // of 1.
            case "line shorter than the step": Assert.Equal(0.5, output.length, 6); break;
            // The evolvents grow outwards and turn clockwise, the default direction.
            default:
                for (int i = 1; i < poses.Count; i++)
                {
                    // The radius never shrinks and never passes 20, the radius of the end point
                    // (0, 20, 0). A cross product of consecutive positions ≤ 0 means each step
                    // turns clockwise about the origin.
                    Assert.InRange(R(poses[i]), R(poses[i - 1]) - 1e-9, 20 + 1e-9);
                    Assert.True(poses[i - 1].X * poses[i].Y - poses[i - 1].Y * poses[i].X <= 1e-9, $"turn {i}");
                }
                break;
        }
        var last = keys[^1];
        // The helix end is checked only to within one step in position. The other plans must hit
        // the last key's axes to 1e-4.
        if (kind == "helix") NearXYZ(last, poses[^1], input.deta);
        else Near(ToAxis(id, last), axes[^1], 1e-4);
        Assert.True(output.time > 0);
    }

    [Fact]
    public void FiveAxisClosedEvolvent_AddsOneCircleAtTheEndRadius()
    {
        // From a start off the centre (5, 5) and from the centre itself; the end lies 20 from it.
        foreach (var (id, start) in new[] { (191, new XYZABC(15, 5, 0, 0, 10, 20)), (192, new XYZABC(5, 5, 0, 0, 10, 20)) })
        {
            Register(id);
            // The same ends are planned as an open and as a closed evolvent about the centre (5,
            // 5).
            var outputs = new[] { PathIntplCurveType.Evolvent, PathIntplCurveType.Evolvent_Close }.Select(t =>
            {
                var input = Input(t, start, new XYZABC(5, 25, 0, 0, 20, 40));
                input.center = new TrajectoryPlanning.XY(5, 5);
                var output = new OutputParam();
                Assert.Equal(ErrorCode.Success, RobotTrajectoryPlanningFunc(id, input, output, MachineType._5AxisAC));
                return output;
            }).ToArray();
            // spiral is the last index of the open plan; the closed plan is expected to match it
            // up to that index.
            int spiral = outputs[0].motionData.Count - 1;
            // The circle runs from that index, dropping the final sample.
            var circle = outputs[1].motionData.Skip(spiral).Take(outputs[1].motionData.Count - spiral - 1).Select(a => ToPose(id, a)).ToList();
            Assert.All(circle, p => Assert.Equal(20, Math.Sqrt((p.X - 5) * (p.X - 5) + (p.Y - 5) * (p.Y - 5)), 4));
            // floor(2π·20) + 1 = floor(125.66) + 1 = 126 points.
            Assert.Equal((int)Math.Floor(2 * Math.PI * 20) + 1, circle.Count);
            // The circle's whole steps replace the spiral's last step, which is 1 to 2 long.
            Assert.InRange(outputs[1].length - outputs[0].length, 2 * Math.PI * 20 - 3, 2 * Math.PI * 20 - 1);
        }
    }

    [Fact]
    public void FiveAxisPlans_RefuseOutOfLimitsAndUnknownStations()
    {
        Register(201);
        // Y is limited to 45..60, maximum first, so K0 at Y = 0 falls outside.
        Set_Axis_Limit(201, Axis.Y, 60, 45);
        var output = new OutputParam();
        Assert.Equal(ErrorCode.ValuesOutOfLimit, RobotTrajectoryPlanningFunc(201, Input(PathIntplCurveType.PathIntpl, K0, K1), output, MachineType._5AxisAC));
        // An unknown station is refused whatever the machine type.
        Assert.Equal(ErrorCode.StationIDNotExist, RobotTrajectoryPlanningFunc(202, Input(PathIntplCurveType.PathIntpl, K0, K1), output, MachineType._5AxisBC));
    }

    [Fact]
    public void PublicOrientationInterpolation()
    {
        // PositionIntpl plans for station 0, with angles as the machine takes them.
        Register(0);
        var output = new OutputParam();
        var input = Input(PathIntplCurveType.PathIntpl, K0, K0 with { B = 40, C = -90 });
        // One control point in mode 剩余时间 with value 0. Its output index is read after planning.
        input.controlPointsInput.Add(new ControlPoint(ControlMode.剩余时间, 0));
        Assert.Equal(ErrorCode.Success, PositionIntpl(input, ref output));
        Assert.All(output.motionData, a => NearXYZ(K0, ToPose(0, a)));
        // C ends at -90 exactly as given, not as a wrapped equivalent such as 270.
        Assert.Equal(40, output.motionData[^1].B, 6); Assert.Equal(-90, output.motionData[^1].C, 6);
        // No time remains only at the last point.
        Assert.Equal(output.motionData.Count - 1, output.GetControlPointOutput(0));
    }
}
