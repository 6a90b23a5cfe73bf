/*
 * Static coordinate helpers. They extend a line past its end point, offset from an end point by an
 * angle and distance, or place a point from a start point, a vertical angle and a bearing. Angles
 * arrive in degrees and are converted to radians. Bearings put sine on X and cosine on Y, so 0
 * points along +Y and 90 along +X. The line-based overloads measure the base line with
 * TwoPointDistance and return null when it reports zero. GetAzimuth supplies the base line's
 * direction for the relative-angle case.
 */
using System;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// SpatialGeoOpUtil
    /// </summary>
    public static class SpatialGeoOpUtil
    {

        /// <summary>
        /// 线上求点1(前延扩展固定长度后的点)
        /// </summary>
        public static IPoint GetPoint(IPoint pPoint1, IPoint pPoint2, double dblLength)
        {
            double dbX = 0.0;
            double dbY = 0.0;
            double dbZ = 0.0;
            double dblDistance = TwoPointDistance(pPoint1, pPoint2);
            // Points closer than 0.001 in plan, or null or empty inputs (which measure 0), give
            // null.
            if (dblDistance < 0.001) return null;

            // X and Y move from pPoint1 toward pPoint2 by dblLength plus the distance, ending
            // dblLength beyond pPoint2. A negative dblLength lands short of it.
            dbX = pPoint1.X + (dblLength + dblDistance) * (pPoint2.X - pPoint1.X) / dblDistance;

            dbY = pPoint1.Y + (dblLength + dblDistance) * (pPoint2.Y - pPoint1.Y) / dblDistance;

            // Z is extrapolated linearly along the same line. Example: pPoint1 (0,0,0), pPoint2
            // (3,4,10) and dblLength 5 give distance 5 and the result (6,8,20).
            dbZ = ((dblLength + dblDistance) * pPoint2.Z - dblLength * pPoint1.Z) / dblDistance;

            IPoint userPoint = new PointClass();
            userPoint.X = dbX;
            userPoint.Y = dbY;
            userPoint.Z = dbZ;
            return userPoint;
        }

        /// <summary>
        /// 线上求点2(正北 竖直方向)  
        /// </summary>
        public static IPoint GetPoint(IPoint pPoint1, IPoint pPoint2, double alf, double ExtendLen)
        {
            double dbX = 0.0;
            double dbY = 0.0;
            double dbZ = 0.0;
            double dblDistance = TwoPointDistance(pPoint1, pPoint2);
            // Only an exact zero distance is rejected here, unlike the 0.001 threshold of the
            // first overload.
            if (dblDistance == 0) return null;
            dbX = pPoint1.X + (ExtendLen + dblDistance) * (pPoint2.X - pPoint1.X) / dblDistance;

            dbY = pPoint1.Y + (ExtendLen + dblDistance) * (pPoint2.Y - pPoint1.Y) / dblDistance;

            double alfRa = Math.PI * (alf) / (180.0);
            // X and Y are extended as in the first overload, but Z rises from pPoint2 by ExtendLen
            // times the sine of alf degrees. Example: alf 30 with ExtendLen 10 adds 5.
            dbZ = pPoint2.Z + ExtendLen * Math.Sin(alfRa);

            IPoint userPoint = new PointClass();
            userPoint.X = dbX;
            userPoint.Y = dbY;
            userPoint.Z = dbZ;
            return userPoint;
        }

        /// <summary>
        /// 线上求点3
        /// </summary>
        /// <param name="pPoint1"></param>
        /// <param name="pPoint2"></param>
        /// <param name="bta"></param>
        /// <param name="ExtendLen"></param>
        /// <param name="Azimuth"></param>
        /// <returns></returns>
        public static IPoint GetPoint(IPoint pPoint1, IPoint pPoint2, double bta, double ExtendLen, bool Azimuth)
        {
            double dbX = 0.0;
            double dbY = 0.0;
            double dbZ = 0.0;

            double dblDistance = TwoPointDistance(pPoint1, pPoint2);
            if (dblDistance == 0) return null;

            // dbl_L is the plan distance divided by the distance TwoPointDistance reports, and it
            // scales the offset length. Z continues the base line's slope past pPoint2 for
            // ExtendLen.
            double dbl_L = Math.Sqrt(Math.Pow(pPoint2.X - pPoint1.X, 2) + Math.Pow(pPoint2.Y - pPoint1.Y, 2)) / dblDistance;
            //Z坐标求值
            dbZ = ((pPoint2.Z - pPoint1.Z) * ExtendLen) / dblDistance + pPoint2.Z;

            // With Azimuth true, bta is an absolute bearing; otherwise it is added to the bearing
            // of pPoint1 to pPoint2 from GetAzimuth. Example with dbl_L 1: bta 90, ExtendLen 10
            // and Azimuth true move pPoint2 by 10 along +X.
            if (Azimuth)
            {
                double latRad = Math.PI * (bta) / 180.0;
                dbX = pPoint2.X + ExtendLen * dbl_L * Math.Sin(latRad);
                dbY = pPoint2.Y + ExtendLen * dbl_L * Math.Cos(latRad);
            }
            else
            {

                double alf_Azimuth = GetAzimuth(pPoint1, pPoint2);
                double latRad = Math.PI * (bta + alf_Azimuth) / 180.0;
                dbX = pPoint2.X + ExtendLen * dbl_L * Math.Sin(latRad);
                dbY = pPoint2.Y + ExtendLen * dbl_L * Math.Cos(latRad);
            }

            IPoint userPoint = new PointClass();
            userPoint.X = dbX;
            userPoint.Y = dbY;
            userPoint.Z = dbZ;
            return userPoint;
        }

        /// <summary>
        /// 前方交汇求点1
        /// </summary>
        /// <param name="pStartPoint"></param>
        /// <param name="alf"></param>
        /// <param name="bta"></param>
        /// <param name="ExtendLen"></param>
        /// <returns></returns>
        public static ESRI.ArcGIS.Geometry.IPoint GetPoint(IPoint pStartPoint, double alf, double bta,
                                                         double ExtendLen)
        {
            double dbX = 0.0;
            double dbY = 0.0;
            double dbZ = 0.0;

            // alf is a vertical angle and bta a bearing. The horizontal reach is ExtendLen times
            // cos(alf) and the rise is ExtendLen times sin(alf). Example: alf 30, bta 0 and
            // ExtendLen 10 give Y +8.66 and Z +5.
            double latRad_alf = Math.PI * (alf) / (180.0);
            double latRad_bta = Math.PI * (bta) / (180.0);

            dbX = pStartPoint.X + ExtendLen * Math.Cos(latRad_alf) * Math.Sin(latRad_bta);
            dbY = pStartPoint.Y + ExtendLen * Math.Cos(latRad_alf) * Math.Cos(latRad_bta);

            dbZ = pStartPoint.Z + ExtendLen * Math.Sin(latRad_alf);

            IPoint userPoint = new PointClass();
            userPoint.X = dbX;
            userPoint.Y = dbY;
            userPoint.Z = dbZ;
            return userPoint;
        }

        /// <summary>
        /// 前方交汇求点2
        /// </summary>
        /// <param name="pStartPoint"></param>
        /// <param name="alf"></param>
        /// <param name="bta"></param>
        /// <param name="h1"></param>
        /// <param name="isZvalue"></param>
        /// <returns></returns>
        public static ESRI.ArcGIS.Geometry.IPoint GetPoint(IPoint pStartPoint, double alf, double bta, double h1, bool isZvalue)
        {
            double dbX = 0.0;
            double dbY = 0.0;
            double dbZ = 0.0;
            double latRad_alf = Math.PI * (alf) / (180.0);
            double latRad_bta = Math.PI * (bta) / (180.0);
            // Finds where a ray along bearing bta at vertical angle alf reaches height h1. The
            // horizontal run is (start Z minus h1) divided by tan(alf). Example: Z 100, h1 90, alf
            // 45 and bta 90 give X +10 at Z 90. An alf of 0 makes the tangent zero, so the run is
            // infinite.
            dbX = pStartPoint.X + ((pStartPoint.Z - h1) / Math.Tan(latRad_alf)) * Math.Sin(latRad_bta);
            dbY = pStartPoint.Y + ((pStartPoint.Z - h1) / Math.Tan(latRad_alf)) * Math.Cos(latRad_bta);
            dbZ = h1;
            IPoint userPoint = new PointClass();
            userPoint.X = dbX;
            userPoint.Y = dbY;
            userPoint.Z = dbZ;
            return userPoint;

        }

        /// <summary>
        /// 计算两点间的平面距离
        /// </summary>
        /// <param name="InPoint1"></param>
        /// <param name="InPoint2"></param>
        /// <returns></returns>
        private static double TwoPointDistance(IPoint InPoint1, IPoint InPoint2)
        {
            // Null inputs, empty inputs and points with the same X and Y all report 0, which the
            // GetPoint overloads treat as an unusable base line. Z is not compared.
            if (InPoint1 == null)
            {
                return 0;
            }
            if (InPoint2 == null)
            {
                return 0;
            }
            if (InPoint1.IsEmpty)
            {
                return 0;
            }
            if (InPoint2.IsEmpty)
            {
                return 0;
            }
            if ((InPoint1.X == InPoint2.X) && (InPoint1.Y == InPoint2.Y))
            {
                return 0;
            }
            // The distance is read as the length of a temporary two-vertex polyline.
            IPointCollection TempPointCollection = new PolylineClass();
            object temp = Type.Missing;
            TempPointCollection.AddPoint(InPoint1, ref temp, ref temp);
            TempPointCollection.AddPoint(InPoint2, ref temp, ref temp);
            IPolyline TempPolyline = (IPolyline)TempPointCollection;
            return TempPolyline.Length;
        }

        /// <summary>
        /// 计算方位角
        /// </summary>
        /// <returns></returns>
        public static double GetAzimuth(IPoint pFromPoint, IPoint pToPoint)
        {
            // Z enters the vector only when both points have a height. The vector's azimuth is
            // returned converted to degrees.
            IVector3D pVector = new Vector3DClass();
            pVector.XComponent = pToPoint.X - pFromPoint.X;
            pVector.YComponent = pToPoint.Y - pFromPoint.Y;
            if (!double.IsNaN(pFromPoint.Z) && !double.IsNaN(pToPoint.Z))
                pVector.ZComponent = pToPoint.Z - pFromPoint.Z;

            return pVector.Azimuth * 180d / Math.PI;//返回角度
        }
    }
}
