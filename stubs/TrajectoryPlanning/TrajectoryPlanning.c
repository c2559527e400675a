/* Plain stand-in for the native trajectory planner (the real TrajectoryPlanning library is not
 * available). Every entry point computes the same simple polyline plan: the polyline through the
 * input points (6 values each: x y z a b c), resampled at spacing deta_t[0] (GetSpline: each
 * segment cut into numDivisions equal pieces), travelled at the running speed v_a[1]. Inputs that
 * only matter to the real curves (numCir, center, rotationDirection, w_alpha, angle steps,
 * station_ID) are ignored. Returns 1, or 0 for fewer than two points, a spacing <= 0 (GetSpline:
 * numDivisions <= 0) or a running speed v_a[1] <= 0. */
#include <limits.h>
#include <math.h>
#include <stdlib.h>

#define MOTION_DATA_CAP 30000 /* size of OutputOfTra.motionData on the C# side */

typedef struct {
    int n;           /* number of input points */
    const double *p; /* input points, 6 values each */
    double *cum;     /* polyline (XYZ) length up to each input point */
    double step;     /* sample spacing, or 0 when div is used */
    int div;         /* pieces per segment when step is 0 */
    int count;       /* number of samples */
} Path;

/* Distance along the path of sample k. */
static double sample_dis(const Path *q, int k)
{
    if (k >= q->count - 1)
        return q->cum[q->n - 1];
    if (q->step > 0)
        return k * q->step;
    int i = k / q->div;
    return q->cum[i] + (q->cum[i + 1] - q->cum[i]) * (k % q->div) / q->div;
}

/* Pose at distance s, linearly interpolated on all six values. */
static void pose_at(const Path *q, double s, double *out)
{
    int i = 0, j;
    if (s >= q->cum[q->n - 1]) {
        for (j = 0; j < 6; j++)
            out[j] = q->p[6 * (q->n - 1) + j];
        return;
    }
    while (i < q->n - 2 && q->cum[i + 1] < s)
        i++;
    double seg = q->cum[i + 1] - q->cum[i];
    double f = seg > 0 ? (s - q->cum[i]) / seg : 0;
    if (f < 0)
        f = 0;
    for (j = 0; j < 6; j++)
        out[j] = q->p[6 * i + j] + f * (q->p[6 * (i + 1) + j] - q->p[6 * i + j]);
}

/* 10-value record: pose at s, left index, left distance, right index, right distance. */
static void record(const Path *q, double s, double *rec)
{
    double len = q->cum[q->n - 1], eps = 1e-9 * (len > 1 ? len : 1);
    int lo = 0, hi = q->count - 1;
    if (s < 0)
        s = 0;
    if (s > len)
        s = len;
    pose_at(q, s, rec);
    while (lo < hi) { /* last sample at or before s */
        int mid = (lo + hi + 1) / 2;
        if (sample_dis(q, mid) <= s + eps)
            lo = mid;
        else
            hi = mid - 1;
    }
    int right = fabs(sample_dis(q, lo) - s) <= eps ? lo : lo + 1;
    rec[6] = lo;
    rec[7] = sample_dis(q, lo);
    rec[8] = right;
    rec[9] = sample_dis(q, right);
}

/* The common work of all entry points. */
static int plan(int numPoint, const double *point, double step, int div, int num1,
                double *coordinates, int *numInterpPoints, const double *v_a, double *length,
                double *time, int num2, double *dis_v_time, int numTime, int numDis,
                const double *timeSet, const double *disSet, double *pointTimeSet,
                double *pointDisSet, double *motionData)
{
    int i, j, k;
    if (numPoint < 2 || !point || !v_a || !(v_a[1] > 0) || (!(step > 0) && div <= 0))
        return 0;
    Path q = { numPoint, point, malloc(numPoint * sizeof(double)), step, div, 0 };
    if (!q.cum)
        return 0;
    q.cum[0] = 0;
    for (i = 1; i < numPoint; i++) {
        const double *a = point + 6 * (i - 1), *b = a + 6;
        q.cum[i] = q.cum[i - 1] + sqrt((b[0] - a[0]) * (b[0] - a[0]) +
                                       (b[1] - a[1]) * (b[1] - a[1]) +
                                       (b[2] - a[2]) * (b[2] - a[2]));
    }
    double len = q.cum[numPoint - 1], v = v_a[1];
    double c = step > 0 ? ceil(len / step - 1e-7) : (double)(numPoint - 1) * div;
    if (c < 1)
        c = 1;
    if (!(c < INT_MAX - 1)) { /* too many samples, or not a number */
        free(q.cum);
        return 0;
    }
    q.count = (int)c + 1;
    *numInterpPoints = q.count;
    *length = len;
    *time = len / v;
    /* Only as many samples as the buffers hold are written. */
    int nCoord = coordinates && num1 > 0 ? num1 / 6 : 0;
    int nMotion = motionData && num1 > 0
                      ? (num1 < MOTION_DATA_CAP ? num1 : MOTION_DATA_CAP) / 6 : 0;
    int nDvt = dis_v_time && num2 > 0 ? num2 / 3 : 0;
    for (k = 0; k < q.count && (k < nCoord || k < nMotion || k < nDvt); k++) {
        double s = sample_dis(&q, k), pose[6];
        pose_at(&q, s, pose);
        for (j = 0; j < 6; j++) {
            if (k < nCoord)
                coordinates[6 * k + j] = pose[j];
            if (k < nMotion)
                motionData[6 * k + j] = pose[j];
        }
        if (k < nDvt) {
            dis_v_time[3 * k] = s;
            dis_v_time[3 * k + 1] = v;
            dis_v_time[3 * k + 2] = s / v;
        }
    }
    for (k = 0; timeSet && pointTimeSet && k < numTime; k++)
        record(&q, timeSet[k] * v, pointTimeSet + 10 * k);
    for (k = 0; disSet && pointDisSet && k < numDis; k++)
        record(&q, disSet[k], pointDisSet + 10 * k);
    free(q.cum);
    return 1;
}

int GetStraightLine(int numPoint, double *point, double *deta_t, int num1, double *coordinates,
                    int *numInterpPoints, double *v_a, double *w_alpha, double *length,
                    double *time, int num2, double *dis_v_time, int numTime, int numDis,
                    double *timeSet, double *disSet, double *pointTimeSet, double *pointDisSet)
{
    return plan(numPoint, point, deta_t ? deta_t[0] : 0, 0, num1, coordinates, numInterpPoints,
                v_a, length, time, num2, dis_v_time, numTime, numDis, timeSet, disSet,
                pointTimeSet, pointDisSet, NULL);
}

int GetCircle(int numPoint, double *point, int numCir, double *deta_t, int num1,
              double *coordinates, int *numInterpPoints, double *length, double *time,
              double *v_a, double *w_alpha, int num2, double *dis_v_time, int numTime,
              int numDis, double *timeSet, double *disSet, double *pointTimeSet,
              double *pointDisSet)
{
    return plan(numPoint, point, deta_t ? deta_t[0] : 0, 0, num1, coordinates, numInterpPoints,
                v_a, length, time, num2, dis_v_time, numTime, numDis, timeSet, disSet,
                pointTimeSet, pointDisSet, NULL);
}

int GetHelix(int numPoint, double *point, double *center, int numCir, int rotationDirection,
             double *deta_t, int num1, double *coordinates, int *numInterpPoints, double *v_a,
             double *w_alpha, double *length, double *time, int num2, double *dis_v_time,
             int numTime, int numDis, double *timeSet, double *disSet, double *pointTimeSet,
             double *pointDisSet)
{
    return plan(numPoint, point, deta_t ? deta_t[0] : 0, 0, num1, coordinates, numInterpPoints,
                v_a, length, time, num2, dis_v_time, numTime, numDis, timeSet, disSet,
                pointTimeSet, pointDisSet, NULL);
}

int GetEvolvent(int numPoint, double *point, double *center, int numCir, double *deta_t,
                int num1, double *coordinates, int *numInterpPoints, double *length,
                double *time, int rotationDirection, double *v_a, double *w_alpha, int num2,
                double *dis_v_time, int numTime, int numDis, double *timeSet, double *disSet,
                double *pointTimeSet, double *pointDisSet)
{
    return plan(numPoint, point, deta_t ? deta_t[0] : 0, 0, num1, coordinates, numInterpPoints,
                v_a, length, time, num2, dis_v_time, numTime, numDis, timeSet, disSet,
                pointTimeSet, pointDisSet, NULL);
}

int GetSpline(int numPoint, double *point, int numDivisions, double deta_deg, int num1,
              double *coordinates, int *numInterpPoints, double *length, double *time,
              double *v_a, double *w_alpha, int num2, double *dis_v_time, int numTime,
              int numDis, double *timeSet, double *disSet, double *pointTimeSet,
              double *pointDisSet)
{
    return plan(numPoint, point, 0, numDivisions, num1, coordinates, numInterpPoints, v_a,
                length, time, num2, dis_v_time, numTime, numDis, timeSet, disSet,
                pointTimeSet, pointDisSet, NULL);
}

/* Also writes the samples into motionData, bounded by num1 and by its 30000-double capacity. */
int GetFittingCircle(int numPoint, double *point, int numCir, double *deta_t, int num1,
                     double *coordinates, int *numInterpPoints, double *length, double *time,
                     double *v_a, double *w_alpha, int num2, double *dis_v_time, int numTime,
                     int numDis, double *timeSet, double *disSet, double *pointTimeSet,
                     double *pointDisSet, int station_ID, double *motionData)
{
    return plan(numPoint, point, deta_t ? deta_t[0] : 0, 0, num1, coordinates, numInterpPoints,
                v_a, length, time, num2, dis_v_time, numTime, numDis, timeSet, disSet,
                pointTimeSet, pointDisSet, motionData);
}
