/*
 * Plans a counter-clockwise arc through three key points on the circle of radius 10 around (0, 0,
 * 5), sampled at a 0.5 step. It then prints the result code, the sample count, the planned length
 * next to the half-circle length π·10, the time, the first and last samples, and the largest
 * radial error of any sample.
 */
using System;
using System.Collections.Generic;
using Garretor.Motion.TrajectoryPlannings;
using static Garretor.Motion.TrajectoryPlannings.TrajectoryPlanning;

// Plans a 3-axis arc through three points of the circle of radius 10 around (0, 0, 5).
var keyPoints = new List<TrajectoryPlanning.XYZABC>
{
    new TrajectoryPlanning.XYZABC(10, 0, 5),
    new TrajectoryPlanning.XYZABC(0, 10, 5),
    new TrajectoryPlanning.XYZABC(-10, 0, 5),
};
// By the order the tests use, this is start speed 0, running speed 20, end speed 0, and
// acceleration and deceleration 50.
var velParam = new TrajectoryPlanning.VelParam(0, 20, 0, 50, 50);
var input = new InputParam(keyPoints, velParam, 0.5, TrajectoryPlanning.RotationDirection.CounterClockwise,
    PathIntplCurveType.PathIntpl, new List<ControlPoint>());
var output = new OutputParam();
ErrorCode result = RobotTrajectoryPlanningFunc(0, input, output, MachineType._3Axis);

Console.WriteLine($"result: {result}");
Console.WriteLine($"points: {output.motionData.Count}");
Console.WriteLine($"length: {output.length:F4} (half circle: {Math.PI * 10:F4})");
Console.WriteLine($"time:   {output.time:F4}");
Console.WriteLine($"first:  {output.motionData[0]}");
Console.WriteLine($"last:   {output.motionData[^1]}");
double worst = 0;
foreach (var p in output.motionData)
    worst = Math.Max(worst, Math.Abs(Math.Sqrt(p.X * p.X + p.Y * p.Y) - 10));
Console.WriteLine($"largest distance of a point from the radius 10: {worst:E2}");
