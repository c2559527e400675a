/*
 * Turns a few control points into densely sampled 3D paths and pairs each sample with a tangent
 * vector that the code does not normalize. It produces circular arcs through given points,
 * straight segments, an arc fitted to a longer run of points, a cardinal spline, and an
 * Archimedean spiral or helix around a center. Each generator appends to the output and tangentDir
 * lists passed in by the caller, stepping by a fixed arc length (deta or delta); most then append
 * the exact end point, so the last gap is usually shorter than one step. Arcs and spirals are
 * built as cosine and sine terms in a local frame, then mapped to world coordinates by a 3×3
 * matrix whose columns are that frame's axes, with the center added. GetCircleCurve falls back to
 * GetStraightCurve when its plane normal has zero length, and GetStraightCurve returns -1 without
 * adding anything when its end points coincide.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garretor.Motion.TrajectoryPlannings
{
    public partial class TrajectoryPlanning
    {
        #region FittingCurve
        /// <summary>
        /// 圆弧轨迹
        /// </summary>
        /// <param name="points">输入轨迹中的点</param>
        /// <param name="numOfPoints">输入轨迹中点的个数</param>
        /// <param name="deta">生成轨迹的步长</param>
        /// <param name="output">输出轨迹</param>
        /// <param name="isFull">0:输出轨迹不包含终止点 1:输出轨迹包含终止点</param>
        /// <returns></returns>
        private static int GetCircleCurve(XYZ[] points, int numOfPoints, double deta, List<XYZ> output, int isFull, List<XYZ> tangentDir)
        {
            // The first three points fix the circle; the later points up to numOfPoints-1 only set
            // where each sub-arc ends, so at least three points are needed and numOfPoints must
            // not exceed points.Length.
            var pointA = points[0].ToVector();
            var pointB = points[1].ToVector();
            var pointC = points[2].ToVector();
            Vector<double> center;
            Vector<double> vectorAB = pointB - pointA;
            Vector<double> vectorBC = pointC - pointB;
            Vector<double> vectorAC = pointC - pointA;
            // The unit normal from AB×BC fixes the arc's turning sense; the reflex-angle test in
            // the loop below compares every sub-arc against it.
            Vector<double> normal = VectorCross(vectorAB, vectorBC, 3);
            normal = normal.Normalize(2);
            // When the normal has zero length, the points are passed to GetStraightCurve, which
            // draws a line from the first to the last point and ignores numOfPoints and isFull.
            if (normal.Norm(2) == 0) return GetStraightCurve(points, deta, output, tangentDir);
            //求圆心
            #region 求圆心

            if (VectorCross(vectorAB, vectorBC, 3).Norm(2) == vectorAB.Norm(2) * vectorBC.Norm(2)) center = (pointA + pointC) / 2;
            else if (VectorCross(vectorAB, vectorAC, 3).Norm(2) == vectorAB.Norm(2) * vectorAC.Norm(2))
                center = (pointB + pointC) / 2;
            else if (VectorCross(vectorBC, vectorAC, 3).Norm(2) == vectorBC.Norm(2) * vectorAC.Norm(2))
                center = (pointA + pointB) / 2;
            else
            {
                //拟合副法线得到方程组
                var matrix = MatrixBuilder.DenseOfRowVectors(normal, vectorAB, vectorBC);
                // Reached when none of the three right-angle tests above matched; a right angle at
                // B, A or C makes the opposite side a diameter, so its midpoint is the center.
                // Here the center X solves three linear equations: normal·X = normal·A keeps it in
                // the plane, and AB·X = AB·(A+B)/2 and BC·X = BC·(B+C)/2 put it on the
                // perpendicular bisector planes of AB and BC.
                var solver = VectorBuilder.Dense(new double[3] { normal * pointA, vectorAB * (pointA + pointB) / 2, vectorBC * (pointB + pointC) / 2 });
                center = matrix.Inverse() * solver;
            }

            #endregion 求圆心

            // Every sample is placed at this distance from the center, so the input points beyond
            // A are not checked against it.
            double radius = (pointA - center).Norm(2);
            // The local frame is a (center toward A), n2 = n1×a (the in-plane direction of travel)
            // and n1 (the plane normal); local angle 0 is therefore point A.
            Vector<double> a = (pointA - center).Normalize(2);
            Vector<double> n1, n2;
            n1 = VectorCross(pointB - pointA, pointC - pointA, 3).Normalize(2);
            n2 = VectorCross(n1, a, 3);
            // Columns a, n2, n1 map a local (x, y, z) offset to a world offset: world = x·a + y·n2
            // + z·n1.
            Matrix<double> transMatrix = MatrixBuilder.DenseOfColumnVectors(a, n2, n1);
            //计算正弦曲线和余弦曲线系数
            double wt = 0;
            //经过弧长计算公式计算角度
            //若有G01这种直线插补：由弧长计算段步长，向上取整，进行圆弧的分段插补
            var angleStep = deta / radius; //考虑，圆弧内为等分弧长段
            // One buffer is reused for both the position and the tangent of each sample; each is
            // turned into a new XYZ before the buffer is overwritten.
            var tmpPoint = VectorBuilder.Dense(3);
            //解方程组计算每一点坐标
            for (int i = 1; i < numOfPoints; i++)
            {
                // vectorA and vectorB run from the center to the two input points that bound the
                // current sub-arc.
                var vectorA = VectorBuilder.DenseOfArray(new double[3] { points[i - 1].X - center[0], points[i - 1].Y - center[1], points[i - 1].Z - center[2] });
                var vectorB = VectorBuilder.DenseOfArray(new double[3] { points[i].X - center[0], points[i].Y - center[1], points[i].Z - center[2] });
                // Acos gives only 0..π; when (A×B)·normal is negative, the sub-arc turns against
                // the normal, so the longer way, 2π minus that angle, is taken.
                var angle = Math.Acos(vectorA.DotProduct(vectorB) / (vectorA.Norm(2) * vectorB.Norm(2)));
                if ((normal.DotProduct(VectorCross(vectorA, vectorB, 3))) < 0) angle = 2 * Math.PI - angle;
                // Samples within a sub-arc are deta apart along the arc. Example: radius 10, angle
                // π/2 and deta 1 give an arc of about 15.7, so num = 15 and j runs 0..15, emitting
                // 16 points at arc lengths 0 through 15.
                var num = (int)Math.Floor(angle * radius / deta);
                for (int j = 0; j <= num; j++)
                {
                    // Sample angle = wt + j·angleStep, where wt is the exact angle of the
                    // sub-arc's start point; each sub-arc therefore restarts on its input point
                    // and does not carry over the previous remainder.
                    tmpPoint[0] = radius * Math.Cos(angleStep * j + wt);
                    tmpPoint[1] = radius * Math.Sin(angleStep * j + wt);
                    tmpPoint[2] = 0;
                    //计算结果点
                    output.Add(new XYZ(transMatrix * tmpPoint + center));
                    //坐标系转换
                    tmpPoint[0] = radius * -Math.Sin(angleStep * j + wt);
                    // The tangent is the derivative of the local position with respect to angle,
                    // so its length equals the radius rather than 1.
                    tmpPoint[1] = radius * Math.Cos(angleStep * j + wt);
                    tangentDir.Add(new XYZ(transMatrix * tmpPoint));

                }
                // wt advances by the full sub-arc angle, not by num·angleStep, so the next sub-arc
                // begins exactly at points[i].
                wt += angle;
            }
            // With isFull 0 the arc ends at the last input point. Otherwise it closes back to A.
            // This closing point gets no tangent entry, so output holds one more element than
            // tangentDir.
            if (isFull == 0)
                output.Add(points[numOfPoints - 1]);
            else
                output.Add(new XYZ(pointA));
            // Unless the straight-line fallback was taken, the result is always 1.
            return 1;
        }
        /// <summary>
        /// 直线轨迹
        /// </summary>
        /// <param name="points">输入轨迹中的点</param>
        /// <param name="deta">生成轨迹的步长</param>
        /// <param name="output">输出轨迹</param>
        /// <returns></returns>
        private static int GetStraightCurve(XYZ[] points, double deta, List<XYZ> output, List<XYZ> tangentDir)
        {
            // Only the first and last points are used; any points between them are ignored.
            XYZ pointA = points[0], pointB = points.Last();
            XYZ vectorAB = pointB - pointA;
            // Coincident end points give no direction, so nothing is appended and -1 is returned.
            if (vectorAB.Norm(2) == 0)
                return -1;
            var len = vectorAB.Norm(2);
            // Example: len 10.5 and deta 2 give num 5, samples at distances 0, 2, 4, 6 and 8, then
            // B at 10.5.
            int num = (int)Math.Floor(len / deta);
            // Deta has length num·deta, so (1/num)·i·Deta is exactly i·deta along the unit
            // direction from A.
            XYZ Deta = num * deta * (vectorAB / len);
            // When len is shorter than deta, num is 0 and the loop is skipped, so the division by
            // num never runs and only B with its tangent is added.
            for (int i = 0; i < num; i++)
            {
                output.Add(pointA + (1.0 / num) * i * Deta);
                // Every sample, B included, gets the same tangent: the whole AB vector, whose
                // length is len; output and tangentDir grow by the same count.
                tangentDir.Add(vectorAB);
            }
            output.Add(pointB);
            tangentDir.Add(vectorAB);
            return 1;
        }

        /// <summary>
        /// 拟合圆弧轨迹
        /// </summary>
        /// <param name="points">输入轨迹中的点</param>
        /// <param name="numOfPoints">输入轨迹中点的个数</param>
        /// <param name="deta">生成轨迹的步长</param>
        /// <param name="output">输出轨迹</param>
        /// <returns></returns>
        private static int GetCircleFittingCurve(XYZ[] points, int numOfPoints, double deta, List<XYZ> output, List<XYZ> tangentDir)
        {
            // Requires at least three points, so that there is at least one interior point to
            // build a candidate from and average below.
            XYZ[] cenCandidate = new XYZ[numOfPoints - 2];
            //圆弧起点坐标
            var pointA = points[0];
            //圆弧终点坐标
            var pointC = points[numOfPoints - 1];
            // center and normal are reused first for each candidate circle and then for the final
            // fitted circle.
            Vector<double> center;
            Vector<double> normal;
            //求所有凹点的圆心可能性
            for (int i = 1; i < numOfPoints - 1; i++)
            {
                // Each interior point B, taken with the fixed end points A and C, defines its own
                // circle through A, B and C.
                var pointB = points[i];
                XYZ vectorAB = pointB - pointA;
                XYZ vectorAC = pointC - pointA;
                normal = VectorCross(vectorAB, vectorAC).Normalize(2);
                //拟合副法线得到方程组
                var matrix = MatrixBuilder.DenseOfRowVectors(normal, VectorBuilder.DenseOfArray(vectorAB.ToArray()), VectorBuilder.DenseOfArray((pointC - pointB).ToArray()));
                var solver = VectorBuilder.Dense(new double[3] { normal * VectorBuilder.DenseOfArray(pointA.ToArray()), vectorAB * (pointA + pointB) / 2, (pointC - pointB) * (pointC + pointB) / 2 });
                center = matrix.Inverse() * solver;
                double radius = (pointA - new XYZ(center)).Norm(2);
                Vector<double> vectorAM = (VectorBuilder.DenseOfArray(pointA.ToArray()) - center).Normalize(2);

                // vectorAM, vectorG and vectorBM form the local frame: toward A, the in-plane
                // direction of travel, and the plane normal.
                Vector<double> vectorBM = VectorCross(vectorAB, vectorAC).Normalize(2);
                Vector<double> vectorG = VectorCross(vectorBM, vectorAM, 3);
                Matrix<double> transMatrix = MatrixBuilder.DenseOfColumnVectors(vectorAM, vectorG, vectorBM);

                var vectorPA = VectorBuilder.DenseOfArray(new double[3] { pointA.X - center[0], pointA.Y - center[1], pointA.Z - center[2] });
                var vectorPC = VectorBuilder.DenseOfArray(new double[3] { pointC.X - center[0], pointC.Y - center[1], pointC.Z - center[2] });
                // Central angle from A to C on this candidate circle, switched to the reflex value
                // when A→C turns against the normal.
                double angleAPC = Math.Acos(vectorPA.DotProduct(vectorPC) / (vectorPA.Norm(2) * vectorPC.Norm(2)));
                if (normal.DotProduct(VectorCross(vectorPA, vectorPC, 3)) < 0)
                    angleAPC = 2 * Math.PI - angleAPC; //取其余角度
                //计算点
                Vector<double> tmp = VectorBuilder.DenseOfArray(new double[3] { radius * Math.Cos(angleAPC / 2), radius * Math.Sin(angleAPC / 2), 0 });
                // Each cenCandidate entry is the point halfway along this circle's arc from A to
                // C, at local angle angleAPC/2.
                cenCandidate[i - 1] = new XYZ(transMatrix * tmp + center);
            }
            //对所有圆心可能的点取平均值
            var appro_center = new XYZ();
            foreach (var item in cenCandidate)
            {
                appro_center += item;
            }
            // Averaging the arc midpoints gives one middle point; it is used below as the middle
            // point of a three-point circle together with A and C.
            appro_center /= cenCandidate.Length;
            //拟合得到精度足够的ideal_center点
            normal = VectorCross(appro_center - pointA, pointC - appro_center); //拟合取新的副法线
            var matrixRes = MatrixBuilder.DenseOfRowVectors(normal, VectorBuilder.DenseOfArray((appro_center - pointA).ToArray()), VectorBuilder.DenseOfArray((pointC - appro_center).ToArray()));
            var solverRes = VectorBuilder.Dense(new double[3] { normal * VectorBuilder.DenseOfArray(pointA.ToArray()), (appro_center - pointA) * (pointA + appro_center) / 2, (pointC - appro_center) * (appro_center + pointC) / 2 });
            // The final center comes from the circle through A, the averaged midpoint and C,
            // solved with the same bisector equations.
            center = matrixRes.Inverse() * solverRes;
            double Radius = (pointA - new XYZ(center)).Norm(2);
            //生成圆弧坐标
            Vector<double> ACenter = (VectorBuilder.DenseOfArray(pointA.ToArray()) - center).Normalize(2);
            // The plane normal for the output frame comes from (midpoint − A)×(C − A), so the arc
            // turns from A through the midpoint toward C.
            Vector<double> BCenter = VectorCross(appro_center - pointA, pointC - pointA).Normalize(2);
            Vector<double> g = VectorCross(BCenter, ACenter, 3);
            Matrix<double> Transmatrix = MatrixBuilder.DenseOfColumnVectors(ACenter, g, BCenter);

            var vectorCA = VectorBuilder.DenseOfArray(new double[3] { pointA.X - center[0], pointA.Y - center[1], pointA.Z - center[2] });
            var vectorCB = VectorBuilder.DenseOfArray(new double[3] { pointC.X - center[0], pointC.Y - center[1], pointC.Z - center[2] });
            // Sweep angle from A to C about the final center; when the sign test shows the turn
            // runs against the normal, the reflex angle is used.
            var Angle = Math.Acos(vectorCA.DotProduct(vectorCB) / (vectorCA.Norm(2) * vectorCB.Norm(2)));//劣弧
            if ((normal.DotProduct(VectorCross(vectorCA, vectorCB, 3))) < 0)
                Angle = 2 * Math.PI - Angle; //取其余角度
            // Example: Radius 5, Angle π and deta 2 give an arc of about 15.7, so num = 7 and
            // samples sit at arc lengths 0, 2, …, 12, with C appended after them.
            int num = (int)Math.Floor(Angle * Radius / deta);
            //解方程组计算每一点坐标
            var angle_step = deta / Radius;
            // Samples start at A (local angle 0) and step by angle_step = deta/Radius, so they are
            // deta apart along the arc.
            for (int i = 0; i <= num - 1; i++)
            {
                Vector<double> tmpPoint = VectorBuilder.Dense(3);
                tmpPoint[0] = Radius * Math.Cos(angle_step * i);
                tmpPoint[1] = Radius * Math.Sin(angle_step * i);
                tmpPoint[2] = 0;
                output.Add(new XYZ(Transmatrix * tmpPoint + center)); //坐标系转换
                // Each tangent is the derivative with respect to angle, so its length equals
                // Radius.
                tmpPoint[0] = Radius * -Math.Sin(angle_step * i);
                tmpPoint[1] = Radius * Math.Cos(angle_step * i);
                tangentDir.Add(new XYZ(Transmatrix * tmpPoint)); //坐标系转换

            }
            // C gets no tangent entry, so output grows by one more element than tangentDir.
            output.Add(pointC);
            return 1;
        }
        /// <summary>
        /// 三次样条轨迹
        /// </summary>
        /// <param name="points">输入轨迹中的点</param>
        /// <param name="deta">生成轨迹的步长</param>
        /// <param name="outp">输出轨迹</param>
        /// <param name="tension">张力参数，默认为0.5</param>
        /// <returns></returns>
        private static int GetCardinalSplineCurve(XYZ[] points, double deta, List<XYZ> outp, List<XYZ> tangentDir, double tension = 0.5)
        {
            // numEmitted counts the points emitted so far. The copy loops use it only as an offset,
            // so every segment's samples are appended in order.
            int numEmitted = 0;
            // Each pass covers the segment from points[j] to points[j+1], using four control
            // points. At least three points are needed, because the first segment reads points[2].
            for (int j = 0; j < points.Length - 1; j++)
            {
                // One tan value is filled for each sample and added to tangentDir.
                XYZ tan = new XYZ();

                // The first segment has no point before it, so points[0] is repeated as its
                // leading control point.
                if (j == 0)
                {
                    double[,] pointMatrix = { { points[j].X, points[j].Y, points[j].Z }, { points[j].X, points[j].Y, points[j].Z }, { points[j + 1].X, points[j + 1].Y, points[j + 1].Z }, { points[j + 2].X, points[j + 2].Y, points[j + 2].Z } };
                    // Length of this segment for parameter 0..1, used to decide how many deta
                    // steps fit in it.
                    double curveLength = CardinalSplineGuassLengendre(0, 1, pointMatrix, tension);

                    // Samples run from arc length 0 to numOfSteps·deta. The segment's start knot
                    // is included and its end knot is left to the next segment, so knots are not
                    // duplicated.
                    int numOfSteps = (int)Math.Floor(curveLength / deta);
                    // Example: a segment of length 3.7 with deta 1 gives numOfSteps 3 and samples
                    // at arc lengths 0, 1, 2 and 3, so count ends at 4.
                    int count = 0;
                    var p = new XYZ[numOfSteps + 1];
                    for (int i = 0; i <= numOfSteps; i++)
                    {
                        // arcLength is the target within the segment. Newton iteration with
                        // tolerance 0.01 turns it into the spline parameter, which makes the
                        // spacing even in distance rather than in parameter.
                        double arcLength = deta * i;
                        double curveParameter = NewtonIteration_SolveCardinalSplinePoint(0, 1, arcLength, 0.01, pointMatrix, tension);

                        // The position uses the same four control points and tension as
                        // pointMatrix, so the sample lies on the curve whose length was measured.
                        p[count].X = CalculateAxisCoordinate(points[j].X, points[j].X, points[j + 1].X, points[j + 2].X, tension, curveParameter);
                        p[count].Y = CalculateAxisCoordinate(points[j].Y, points[j].Y, points[j + 1].Y, points[j + 2].Y, tension, curveParameter);
                        p[count].Z = CalculateAxisCoordinate(points[j].Z, points[j].Z, points[j + 1].Z, points[j + 2].Z, tension, curveParameter);

                        count++;

                        // The _de calls take the same arguments as the position calls and supply
                        // the tangent entry for this sample.
                        tan.X = CalculateAxisCoordinate_de(points[j].X, points[j].X, points[j + 1].X, points[j + 2].X, tension, curveParameter);
                        tan.Y = CalculateAxisCoordinate_de(points[j].Y, points[j].Y, points[j + 1].Y, points[j + 2].Y, tension, curveParameter);
                        tan.Z = CalculateAxisCoordinate_de(points[j].Z, points[j].Z, points[j + 1].Z, points[j + 2].Z, tension, curveParameter);
                        tangentDir.Add(tan);
                    }

                    for (int i = numEmitted; i < numEmitted + count; i++)
                    {
                        outp.Add(p[i - numEmitted]);
                    }
                    numEmitted += count;
                }
                else if (j == points.Length - 2)
                {
                    // The last segment has no point after it, so points[j+1] is repeated as its
                    // trailing control point.
                    double[,] pointMatrix = { { points[j - 1].X, points[j - 1].Y, points[j - 1].Z }, { points[j].X, points[j].Y, points[j].Z }, { points[j + 1].X, points[j + 1].Y, points[j + 1].Z }, { points[j + 1].X, points[j + 1].Y, points[j + 1].Z } };
                    double curveLength = CardinalSplineGuassLengendre(0, 1, pointMatrix, tension);

                    // Sampling follows the same rule as the first segment: floor(length/deta)+1
                    // samples starting at the segment's start knot.
                    int numOfSteps = (int)Math.Floor(curveLength / deta);
                    int count = 0;
                    var p = new XYZ[numOfSteps + 1];
                    for (int i = 0; i <= numOfSteps; i++)
                    {
                        double arcLength = deta * i;
                        double curveParameter = NewtonIteration_SolveCardinalSplinePoint(0, 1, arcLength, 0.01, pointMatrix, tension);

                        p[count].X = CalculateAxisCoordinate(points[j - 1].X, points[j].X, points[j + 1].X, points[j + 1].X, tension, curveParameter);
                        p[count].Y = CalculateAxisCoordinate(points[j - 1].Y, points[j].Y, points[j + 1].Y, points[j + 1].Y, tension, curveParameter);
                        p[count].Z = CalculateAxisCoordinate(points[j - 1].Z, points[j].Z, points[j + 1].Z, points[j + 1].Z, tension, curveParameter);

                        count++;

                        tan.X = CalculateAxisCoordinate_de(points[j - 1].X, points[j].X, points[j + 1].X, points[j + 1].X, tension, curveParameter);
                        tan.Y = CalculateAxisCoordinate_de(points[j - 1].Y, points[j].Y, points[j + 1].Y, points[j + 1].Y, tension, curveParameter);
                        tan.Z = CalculateAxisCoordinate_de(points[j - 1].Z, points[j].Z, points[j + 1].Z, points[j + 1].Z, tension, curveParameter);
                        tangentDir.Add(tan);

                    }
                    for (int i = numEmitted; i < numEmitted + count; i++)
                    {
                        outp.Add(p[i - numEmitted]);
                    }
                    numEmitted += count;
                }
                else
                {
                    // Interior segments use the true neighbors points[j-1] and points[j+2] as
                    // their outer control points.
                    double[,] pointMatrix = { { points[j - 1].X, points[j - 1].Y, points[j - 1].Z }, { points[j].X, points[j].Y, points[j].Z }, { points[j + 1].X, points[j + 1].Y, points[j + 1].Z }, { points[j + 2].X, points[j + 2].Y, points[j + 2].Z } };
                    double curveLength = CardinalSplineGuassLengendre(0, 1, pointMatrix, tension);

                    // Same spacing rule: floor(curveLength/deta)+1 samples starting at arc length
                    // 0.
                    int numOfSteps = (int)Math.Floor(curveLength / deta);
                    int count = 0;
                    var p = new XYZ[numOfSteps + 1];
                    for (int i = 0; i <= numOfSteps; i++)
                    {
                        double arcLength = deta * i;
                        double curveParameter = NewtonIteration_SolveCardinalSplinePoint(0, 1, arcLength, 0.01, pointMatrix, tension);

                        p[count].X = CalculateAxisCoordinate(points[j - 1].X, points[j].X, points[j + 1].X, points[j + 2].X, tension, curveParameter);
                        p[count].Y = CalculateAxisCoordinate(points[j - 1].Y, points[j].Y, points[j + 1].Y, points[j + 2].Y, tension, curveParameter);
                        p[count].Z = CalculateAxisCoordinate(points[j - 1].Z, points[j].Z, points[j + 1].Z, points[j + 2].Z, tension, curveParameter);

                        count++;

                        tan.X = CalculateAxisCoordinate_de(points[j - 1].X, points[j].X, points[j + 1].X, points[j + 2].X, tension, curveParameter);
                        tan.Y = CalculateAxisCoordinate_de(points[j - 1].Y, points[j].Y, points[j + 1].Y, points[j + 2].Y, tension, curveParameter);
                        tan.Z = CalculateAxisCoordinate_de(points[j - 1].Z, points[j].Z, points[j + 1].Z, points[j + 2].Z, tension, curveParameter);

                        tangentDir.Add(tan);
                    }
                    for (int i = numEmitted; i < numEmitted + count; i++)
                    {
                        outp.Add(p[i - numEmitted]);
                    }
                    numEmitted += count;
                }
            }

            // The final knot is appended without a tangent, so outp holds one more element than
            // tangentDir.
            outp.Add(points[points.Length - 1]);
            // The result is always 1; no input path returns another code.
            return 1;
        }
        /// <summary>
        /// Builds a spiral or helix from points[0] to points[numOfPoints-1] around Center, adding
        /// numOfTurns full turns to the sweep. With isClose set, it ends with a circle at the end
        /// point's height.
        /// </summary>
        private static int GetEvolventCurve(XYZ[] points, XYZ Center, int numOfPoints, double delta, List<XYZ> output, int numOfTurns, List<XYZ> tangentDir, RotationDirection rotationDirection = RotationDirection.Clockwise, bool isClose = false, double[] normal = null)
        {

            Vector<double> startPoint = VectorBuilder.DenseOfArray(points[0].ToArray());
            Vector<double> endPoint = VectorBuilder.DenseOfArray(points[numOfPoints - 1].ToArray());
            Vector<double> center = VectorBuilder.DenseOfArray(Center.ToArray());
            Vector<double> normalv;
            double r0, r1, d, h, p, t0, t1, l;

            Vector<double> x, y, z;

            bool startOnCenter;//是螺旋线
            var rotateMatrix = MatrixBuilder.Dense(3, 3);
            // When the start and end coincide, the path is one or more full circles in the start's
            // Z plane around Center: one, and numOfTurns more.
            if (GetDistance(startPoint, endPoint) < MathHelper.epsilon)
            {
                // The circle is drawn in the start's horizontal plane, so the center's Z is
                // replaced by the start's Z in the local copy.
                center[2] = startPoint[2];
                var r = (startPoint - center).Norm(2);
                var z0 = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });
                var x0 = (startPoint - center).Normalize(2);
                var y0 = VectorCross(z0, x0, 3).Normalize(2);
                // y0 = z0×x0 turns counterclockwise about +Z; for Clockwise, x0×z0 reverses it.
                if (rotationDirection == RotationDirection.Clockwise) y0 = VectorCross(x0, z0, 3).Normalize(2);
                // Example: r 10, delta 1 and numOfTurns 0 give floor(62.83)+1 = 63 samples at arc
                // lengths 0..62, one step apart.
                int num = (int)Math.Floor((2 * Math.PI) * (numOfTurns + 1) * r / delta) + 1;
                double deltaZ = (endPoint[2] - startPoint[2]);
                // The Z step spreads any start-to-end height difference evenly over the samples;
                // as start and end coincide here, it stays near zero.
                double h0 = deltaZ / (num);
                for (int i = 0; i <= num - 1; i++)
                {
                    double angle = delta * i / r;
                    Vector<double> vec = r * Math.Cos(angle) * x0 + r * Math.Sin(angle) * y0 + center;
                    XYZ tmpPoint = new XYZ(vec) { Z = startPoint[2] + i * h0 };
                    output.Add(tmpPoint);
                    vec = -r * Math.Sin(angle) * x0 + r * Math.Cos(angle) * y0;
                    tangentDir.Add(new XYZ(vec));
                }
                // This branch appends no closing point, so output and tangentDir grow by the same
                // count.
                return 1;
            }

            #region 获取渐开线系数

            // An axis is used only when normal has exactly three entries; otherwise +Z is the
            // axis. The start-on-center branch below ignores it and always uses +Z.
            if (normal != null && normal.Length == 3)
                normalv = VectorBuilder.DenseOfArray(normal);
            else normalv = VectorBuilder.DenseOfArray(new double[] { 0, 0, 1 });
            normalv = normalv.Normalize(2);
            r0 = 0;
            r1 = 0;
            d = 0;
            h = 0;
            p = 0;
            t0 = 0;
            t1 = 0;
            l = 0;
            x = VectorBuilder.Dense(3);
            y = VectorBuilder.Dense(3);
            z = VectorBuilder.Dense(3);
            // A start within epsilon of the center on all three axes selects a spiral that grows
            // outward from the center itself.
            startOnCenter = (Math.Abs(startPoint[0] - center[0]) <= MathHelper.epsilon)
                      && (Math.Abs(startPoint[1] - center[1]) <= MathHelper.epsilon)
                      && (Math.Abs(startPoint[2] - center[2]) <= MathHelper.epsilon);
            //此处处理了螺旋渐开线的两个种类，当中心点与起点相同时，此渐开线有简便算法处理
            if (startOnCenter)
            {
                Vector<double> origin = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 0 });
                Vector<double> actualStart = startPoint - origin;
                // With origin zero, actualStart is the start point, so actualEnd is the offset
                // from start to end.
                Vector<double> actualEnd = endPoint - actualStart;
                // The total sweep is numOfTurns+1 full turns, so the spiral ends facing the same
                // direction it started in.
                double turn = (numOfTurns + 1) * 2 * Math.PI;
                // r1 is the radial growth per radian: the horizontal distance to the end divided
                // by the sweep. h is the rise per radian.
                r1 = Math.Sqrt((Math.Pow(actualEnd[0], 2) + Math.Pow(actualEnd[1], 2)) / Math.Pow(turn, 2));
                h = actualEnd[2] / turn;
                // Polar angle of the end offset in the XY plane, with Acos's 0..π range widened to
                // 0..2π for negative Y.
                double angle = Math.Acos(actualEnd[0] / Math.Sqrt(Math.Pow(actualEnd[0], 2) + Math.Pow(actualEnd[1], 2)));
                if (actualEnd[1] < 0) angle = 2 * Math.PI - angle;
                // y points toward the end horizontally and z is 90° from it, flipped for
                // Clockwise. After the whole turns, cos t = 1 and sin t = 0, so the last position
                // lies along y (and up along x).
                y = VectorBuilder.DenseOfArray(new double[] { Math.Cos(angle), Math.Sin(angle), 0 });
                z = VectorBuilder.DenseOfArray(new double[] { -Math.Sin(angle), Math.Cos(angle), 0 });
                if (rotationDirection == RotationDirection.Clockwise)
                    z *= -1;
                x = VectorBuilder.DenseOfArray(new double[] { 0, 0, 1 });
                // p and d are the radial growth and the rise per full turn, the form that
                // GetLengthOfArchimedesHelix takes.
                p = r1 * 2 * Math.PI;
                d = h * 2 * Math.PI;
                t0 = 0;
                t1 = turn;
                l = GetLengthOfArchimedesHelix(p, d, turn);
            }
            else
            {
                var vectorPS = startPoint - center;
                var temp = normalv * (vectorPS);
                // The center is moved along the axis to the start's height, making virCenter the
                // foot of the start point on the axis.
                var virCenter = center + normalv * temp;
                if (virCenter != center) center = virCenter;
                temp = normalv * (endPoint - virCenter);
                // virEndPoint is the axis point at the end's height, so r0 and r1_0 are the start
                // and end distances from the axis.
                var virEndPoint = center + normalv * temp;
                r0 = (startPoint - virCenter).Norm(2);
                var r1_0 = (endPoint - virEndPoint).Norm(2);

                vectorPS = startPoint - virCenter;
                var vectorPE = endPoint - virEndPoint;
                // Angle between the start and end radial directions, in 0..π, corrected below for
                // direction and added turns.
                double angle = Math.Acos(vectorPS * vectorPE / vectorPS.Norm(2) / vectorPE.Norm(2));

                //在逆时针状态下 起点按照直线旋转一周的方向 角度 大于0 <180
                //在顺时针状态下 起点按照直线旋转一周的方向 角度 大于180 <360
                //即：此时判断 逆时针状态下，若旋转方式为逆时针：为正常角度 若旋转方式为顺时针:角度为2pi - angle
                //                        顺时针状态下，若旋转方式为逆时针状态下，则:角度为2pi - angle
                if (VectorCross(vectorPS.Normalize(2), vectorPE.Normalize(2), 3)[2] * normalv[2] < 0 && rotationDirection == RotationDirection.CounterClockwise)
                {
                    // The sign test reads only the Z components of the cross product and the axis.
                    // When the turn runs against the requested direction, the complementary angle
                    // is taken.
                    angle = 2 * Math.PI - angle;

                }
                else if (VectorCross(vectorPS.Normalize(2), vectorPE.Normalize(2), 3)[2] * normalv[2] > 0 && rotationDirection == RotationDirection.Clockwise)
                {
                    angle = 2 * Math.PI - angle;
                }
                else if (angle == 0 && numOfTurns == 0)  //起点与终点重合，则将旋转一周加入
                {
                    // A start and end at the same angle with no extra turns still sweep one full
                    // revolution instead of zero.
                    angle = 2 * Math.PI;
                }
                angle += numOfTurns * 2 * Math.PI;



                // Frame: x is the axis, y points from the axis to the start, and z is the
                // direction of travel, reversed for Clockwise.
                x = normalv;
                y = vectorPS.Normalize(2);
                z = VectorCross(x, y, 3).Normalize(2);
                if (rotationDirection == RotationDirection.Clockwise)
                    z *= -1;
                // Radius changes linearly with angle: from r0 at t = 0 to r1_0 at t = angle. h
                // uses only the Z difference of the two axis points.
                r1 = (r1_0 - r0) / angle;
                h = (virEndPoint[2] - virCenter[2]) / angle;
                // t0 is the spiral parameter at which radius r1·τ equals r0, so local angle t maps
                // to spiral parameter t0 + t.
                t0 = r0 / r1;
                t1 = t0 + angle;
                p = r1 * 2 * Math.PI;
                d = h * 2 * Math.PI;
                // For a shrinking radius, p is made positive and the parameter range is mirrored.
                // Example: r0 10, r1_0 5 and angle π give t0 = -2π and t1 = -π, which become π and
                // 2π.
                if (p < 0)
                {
                    p = p * -1;
                    var swap = t0 * -1;
                    t0 = t1 * -1;
                    t1 = swap;
                }
                // The arc length of the spiral is the difference of the length function at the two
                // ends of the parameter range.
                l = GetLengthOfArchimedesHelix(p, d, t1) - GetLengthOfArchimedesHelix(p, d, t0);
            }

            // Columns y, z, x map local (x, y, z) to world: the radial start direction, the travel
            // direction and the axis.
            rotateMatrix = MatrixBuilder.DenseOfColumnVectors(y, z, x);
            // Example: l = 25.3 and delta 2 give num0 = 13 samples at arc lengths 0, 2, …, 24.
            int num0 = (int)Math.Floor(l / delta) + 1;
            var tmpPoint1 = VectorBuilder.Dense(3);

            for (int i = 0; i <= num0 - 1; i++)
            {
                // Each sample's target arc length is offset by the length at t0, because the
                // length function is measured from parameter 0.
                double u = delta * i + GetLengthOfArchimedesHelix(p, d, t0);
                // Bisection with tolerance 0.00001 finds the spiral parameter reaching that
                // length; subtracting t0 gives the local angle from the start direction.
                double t = DichotomySolveHelix(t0, t1, u, 0.00001, p, d, GetLengthOfArchimedesHelix) - t0;
                tmpPoint1[0] = (r0 + r1 * t) * Math.Cos(t);
                tmpPoint1[1] = (r0 + r1 * t) * Math.Sin(t);
                tmpPoint1[2] = h * t;
                output.Add(new XYZ(rotateMatrix * tmpPoint1 + center));
                // The tangent is the derivative of the local position with respect to t: r1·cos t
                // − (r0 + r1·t)·sin t, r1·sin t + (r0 + r1·t)·cos t, and h.
                tmpPoint1[0] = (r0 + r1 * t) * -Math.Sin(t) + r1 * Math.Cos(t);
                tmpPoint1[1] = (r0 + r1 * t) * Math.Cos(t) + r1 * Math.Sin(t);
                tmpPoint1[2] = h;
                tangentDir.Add(new XYZ(rotateMatrix * tmpPoint1));
            }
            if (!isClose)
            {
                // The end point gets no tangent entry; num0 is advanced to count it.
                output.Add(new XYZ(endPoint));
                num0++;
            }
            else
            {
                var point = VectorBuilder.Dense(3);
                var forward = VectorBuilder.Dense(3);
                // The closing circle lies at the end point's height around Center. Its radius is
                // the horizontal distance from center to end.
                Center.Z = endPoint[2];
                Vector<double> EndPoint = VectorBuilder.DenseOfArray(new double[3] { endPoint[0] - center[0], endPoint[1] - center[1], 0 });
                double r = EndPoint.Norm(2);
                EndPoint = EndPoint.Normalize(2);
                point = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });
                // forward = radial×(+Z) turns clockwise when viewed from +Z. For CounterClockwise,
                // delta is negated below so the angles run the other way.
                forward = VectorCross(EndPoint, point, 3);
                forward = forward.Normalize(2);
                // Example: r 10 and delta 1 give num1 = 62, and the loop adds 63 circle points, at
                // angle 0 through 62·delta/r.
                int num1 = (int)Math.Floor((2 * Math.PI) * r / delta);
                // op is the last spiral sample; output holds exactly num0 entries at this point,
                // so the first circle point will land at index num0.
                XYZ op = output[num0 - 1];

                if (rotationDirection == RotationDirection.CounterClockwise)
                    delta *= -1;
                for (int i = num0; i <= num0 + num1; i++)
                {
                    var angle_step = (i - num0) * delta / r;
                    point = r * Math.Cos(angle_step) * EndPoint + r * Math.Sin(angle_step) * forward;
                    output.Add(new XYZ(point[0] + Center.X, point[1] + Center.Y, point[2] + Center.Z));
                    point = r * -Math.Sin(angle_step) * EndPoint + r * Math.Cos(angle_step) * forward;
                    tangentDir.Add(new XYZ(point));
                }
                // The first circle point is overwritten with op, and op is appended once more
                // after the circle, with no tangent entry.
                output[num0] = op;
                output.Add(output[num0 - 1]);
                num0 = num0 + num1 + 1;
            }
            // The result is always 1. Apart from the coincident-endpoint branch, output ends one
            // element longer than tangentDir.
            return 1;

            #endregion 获取渐开线系数
        }
        #endregion
    }
}
