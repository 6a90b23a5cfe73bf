// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Geometry): only the types and members EditorCommandLib calls.
// Geometry computes for real, as the ArcObjects documentation describes each member; intersection,
// distance, simplicity, densifying and curves are handed to NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using NetTopologySuite.Densify;
using NetTopologySuite.Shape;
using NetTopologySuite.Simplify;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType { esriGeometryPoint = 1, esriGeometryMultipoint = 2, esriGeometryPolyline = 3, esriGeometryPolygon = 4, esriGeometryEnvelope = 5, esriGeometryCircularArc = 14 }
    public enum esriGeometryHitPartType { esriGeometryPartNone = 0, esriGeometryPartVertex = 1 }
    public enum esriSegmentExtension { esriNoExtension = 0 }
    public enum esriGeometryDimension { esriGeometry0Dimension = 1 }

    #region interfaces
    public interface IGeometry
    {
        esriGeometryType GeometryType { get; }
        IEnvelope Envelope { get; }
        bool IsEmpty { get; }
    }

    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        void PutCoords(double X, double Y);
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; set; }
        double XMax { get; set; }
        double YMin { get; set; }
        double YMax { get; set; }
        double Width { get; }
        double Height { get; }
        void PutCoords(double XMin, double YMin, double XMax, double YMax);
        void Expand(double dx, double dy, bool asRatio);
        void Union(IEnvelope inEnvelope);
    }

    public interface ICurve : IGeometry
    {
        double Length { get; }
        IPoint FromPoint { get; set; }
        IPoint ToPoint { get; set; }
        bool IsClosed { get; }
        void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint,
            ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide);
        void ReverseOrientation();
    }

    public interface ISegment : ICurve { }

    public interface ICircularArc : ISegment
    {
        IPoint CenterPoint { get; }
        double Radius { get; }
    }

    public interface IConstructCircularArc
    {
        void ConstructThreePoints(IPoint from, IPoint middle, IPoint to, bool useExistingCenter);
        void ConstructCircle(IPoint centerPoint, double radius, bool isCCW);
        void ConstructArcDistance(IPoint center, IPoint from, bool isCCW, double arcDistance);
    }

    public interface IPolycurve : ICurve
    {
        void Densify(double maxSegmentLength, double maxDeviation);
        void Smooth(double maxAllowableOffset);
        void SplitAtPoint(IPoint splitPoint, bool projectOnto, bool createPart, out bool SplitHappened,
            out int newPartIndex, out int newSegmentIndex);
    }

    public interface IPolyline : IPolycurve { }

    public interface IPolygon : IPolycurve
    {
        int ExteriorRingCount { get; }
        void Close();
    }

    public interface IPolygon4 : IPolygon
    {
        void SimplifyEx(bool preserveFromToPoints, bool closeRings, bool useXORRule);
    }

    public interface IArea
    {
        double Area { get; }
    }

    public interface IPointCollection
    {
        int PointCount { get; }
        IPoint get_Point(int i);
        void AddPoint(IPoint inPoint, ref object before, ref object after);
        void InsertPoints(int index, int Count, ref IPoint newPoints);
        void RemovePoints(int index, int Count);
        void UpdatePoint(int i, IPoint p);
    }

    public interface IPointCollection4 : IPointCollection { }

    public interface ISegmentCollection
    {
        void AddSegment(ISegment inSegment, ref object before, ref object after);
    }

    public interface IZAware
    {
        bool ZAware { get; set; }
    }

    public interface IZ
    {
        void SetConstantZ(double Z);
    }

    public interface IHitTest
    {
        bool HitTest(IPoint QueryPoint, double searchRadius, esriGeometryHitPartType geometryPart, IPoint hitPoint,
            ref double hitDistance, ref int hitPartIndex, ref int hitSegmentIndex, ref bool bRightSide);
    }

    public interface ITopologicalOperator
    {
        IGeometry Boundary { get; }
        bool IsSimple { get; }
        void Simplify();
        IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension);
    }

    public interface ITopologicalOperator3 : ITopologicalOperator
    {
        bool IsKnownSimple { get; }
        bool IsKnownSimple_2 { set; }
    }

    public interface IProximityOperator
    {
        double ReturnDistance(IGeometry other);
    }

    public interface ISpatialReference
    {
        void GetDomain(out double XMin, out double XMax, out double YMin, out double YMax);
        void SetDomain(double XMin, double XMax, double YMin, double YMax);
    }

    public interface IVector3D
    {
        double XComponent { get; set; }
        double YComponent { get; set; }
        double ZComponent { get; set; }
        double Azimuth { get; }
    }
    #endregion

    /// <summary>Conversions to NetTopologySuite, which does the computational geometry.</summary>
    internal static class NtsUtil
    {
        internal static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        internal static Nts.Coordinate[] Coords(IEnumerable<IPoint> points)
        {
            return points.Select(p => (Nts.Coordinate)new Nts.CoordinateZ(p.X, p.Y, p.Z)).ToArray();
        }

        internal static Nts.Geometry ToNts(IGeometry geometry)
        {
            if (geometry is IPoint)
            {
                IPoint p = (IPoint)geometry;
                return Factory.CreatePoint(new Nts.CoordinateZ(p.X, p.Y, p.Z));
            }
            if (geometry is IEnvelope)
            {
                IEnvelope e = (IEnvelope)geometry;
                return Factory.ToGeometry(new Nts.Envelope(e.XMin, e.XMax, e.YMin, e.YMax));
            }
            if (geometry is Polygon)
            {
                Polygon pg = (Polygon)geometry;
                var rings = pg.Parts.Where(r => r.Count >= 3)
                    .Select(r => Factory.CreatePolygon(Coords(r.Concat(new[] { r[0] })))).ToArray();
                return rings.Length == 1 ? (Nts.Geometry)rings[0] : Factory.CreateMultiPolygon(rings);
            }
            if (geometry is Polycurve)
            {
                var paths = ((Polycurve)geometry).Parts.Where(r => r.Count >= 2)
                    .Select(r => Factory.CreateLineString(Coords(r))).ToArray();
                return paths.Length == 1 ? (Nts.Geometry)paths[0] : Factory.CreateMultiLineString(paths);
            }
            if (geometry is Multipoint)
                return Factory.CreateMultiPointFromCoords(Coords(((Multipoint)geometry).Points));
            if (geometry is CircularArc)
                return Factory.CreateLineString(Coords(((CircularArc)geometry).Vertices()));
            throw new ArgumentException("unsupported geometry");
        }

        internal static List<IPoint> FromCoords(IEnumerable<Nts.Coordinate> coords)
        {
            return coords.Select(c => (IPoint)new Point(c.X, c.Y, c.Z)).ToList();
        }
    }

    public class Point : IPoint, IZAware, IClone, IProximityOperator
    {
        public Point() : this(double.NaN, double.NaN, double.NaN) { }

        internal Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public bool ZAware { get; set; }
        public esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPoint; } }
        public bool IsEmpty { get { return double.IsNaN(X) || double.IsNaN(Y); } }

        public IEnvelope Envelope
        {
            get
            {
                EnvelopeClass env = new EnvelopeClass();
                if (!IsEmpty) env.PutCoords(X, Y, X, Y);
                return env;
            }
        }

        public void PutCoords(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public IClone Clone()
        {
            return new Point(X, Y, Z) { ZAware = ZAware };
        }

        public double ReturnDistance(IGeometry other)
        {
            return NtsUtil.ToNts(this).Distance(NtsUtil.ToNts(other));
        }

        internal Point Copy()
        {
            return (Point)Clone();
        }
    }

    public class PointClass : Point { }

    public class EnvelopeClass : IEnvelope, IClone
    {
        public EnvelopeClass()
        {
            XMin = YMin = XMax = YMax = double.NaN;
        }

        public double XMin { get; set; }
        public double XMax { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
        public double Width { get { return IsEmpty ? 0 : XMax - XMin; } }
        public double Height { get { return IsEmpty ? 0 : YMax - YMin; } }
        public esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryEnvelope; } }
        public bool IsEmpty { get { return double.IsNaN(XMin); } }
        public IEnvelope Envelope { get { return (IEnvelope)Clone(); } }

        public void PutCoords(double XMin, double YMin, double XMax, double YMax)
        {
            this.XMin = Math.Min(XMin, XMax);
            this.XMax = Math.Max(XMin, XMax);
            this.YMin = Math.Min(YMin, YMax);
            this.YMax = Math.Max(YMin, YMax);
        }

        /// <summary>Additive: each side moves out by dx / dy; as a ratio: width and height are multiplied.</summary>
        public void Expand(double dx, double dy, bool asRatio)
        {
            if (IsEmpty) return;
            if (asRatio)
            {
                dx = Width * (dx - 1) / 2;
                dy = Height * (dy - 1) / 2;
            }
            PutCoords(XMin - dx, YMin - dy, XMax + dx, YMax + dy);
        }

        public void Union(IEnvelope inEnvelope)
        {
            if (inEnvelope == null || inEnvelope.IsEmpty) return;
            if (IsEmpty)
                PutCoords(inEnvelope.XMin, inEnvelope.YMin, inEnvelope.XMax, inEnvelope.YMax);
            else
                PutCoords(Math.Min(XMin, inEnvelope.XMin), Math.Min(YMin, inEnvelope.YMin),
                    Math.Max(XMax, inEnvelope.XMax), Math.Max(YMax, inEnvelope.YMax));
        }

        public IClone Clone()
        {
            return new EnvelopeClass { XMin = XMin, XMax = XMax, YMin = YMin, YMax = YMax };
        }

        internal static IEnvelope Of(IEnumerable<IPoint> points)
        {
            EnvelopeClass env = new EnvelopeClass();
            foreach (IPoint p in points) env.Union(p.Envelope);
            return env;
        }
    }

    public class Multipoint : IGeometry, IPointCollection
    {
        internal readonly List<IPoint> Points = new List<IPoint>();
        public esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryMultipoint; } }
        public IEnvelope Envelope { get { return EnvelopeClass.Of(Points); } }
        public bool IsEmpty { get { return Points.Count == 0; } }
        public int PointCount { get { return Points.Count; } }
        public IPoint get_Point(int i) { return ((Point)Points[i]).Copy(); }
        /// <summary>
        /// before and after are ignored in this stub and the point is always appended, whereas
        /// ArcObjects inserts it at the given index.
        /// </summary>
        public void AddPoint(IPoint inPoint, ref object before, ref object after) { Points.Add(Copy(inPoint)); }
        public void InsertPoints(int index, int Count, ref IPoint newPoints) { for (int i = 0; i < Count; i++) Points.Insert(index, Copy(newPoints)); }
        public void RemovePoints(int index, int Count) { Points.RemoveRange(index, Count); }
        public void UpdatePoint(int i, IPoint p) { Points[i] = Copy(p); }

        internal static IPoint Copy(IPoint p)
        {
            return new Point(p.X, p.Y, p.Z);
        }
    }

    /// <summary>
    /// Polyline and polygon: parts of vertices. A polygon's rings are kept closed: its point collection
    /// shows each ring's first vertex again as the closing vertex.
    /// </summary>
    public abstract class Polycurve : IPolycurve, IPointCollection4, ISegmentCollection, IZAware, IZ, IHitTest,
        ITopologicalOperator3, IProximityOperator, IClone
    {
        internal List<List<IPoint>> Parts = new List<List<IPoint>>();

        internal abstract bool PartsAreRings { get; }
        public abstract esriGeometryType GeometryType { get; }
        public bool ZAware { get; set; }
        public bool IsKnownSimple { get; set; }
        public bool IsKnownSimple_2 { set { IsKnownSimple = value; } }
        public bool IsEmpty { get { return PointCount == 0; } }
        public IEnvelope Envelope { get { return EnvelopeClass.Of(Parts.SelectMany(p => p)); } }

        /// <summary>Segments of each part, with the closing segment of a ring.</summary>
        internal IEnumerable<Tuple<int, int, IPoint, IPoint>> Segments()
        {
            for (int p = 0; p < Parts.Count; p++)
            {
                List<IPoint> part = Parts[p];
                int count = PartsAreRings && part.Count > 1 ? part.Count : part.Count - 1;
                for (int i = 0; i < count; i++)
                    yield return Tuple.Create(p, i, part[i], part[(i + 1) % part.Count]);
            }
        }

        public double Length
        {
            get { return Segments().Sum(s => Dist(s.Item3, s.Item4)); }
        }

        public IPoint FromPoint
        {
            get { return IsEmpty ? new Point() : get_Point(0); }
            set
            {
                if (IsEmpty) AddPoint(value);
                else UpdatePoint(0, value);
            }
        }

        public IPoint ToPoint
        {
            get { return IsEmpty ? new Point() : get_Point(PointCount - 1); }
            set
            {
                if (PointCount < 2) AddPoint(value);
                else UpdatePoint(PointCount - 1, value);
            }
        }

        public bool IsClosed
        {
            get
            {
                if (IsEmpty) return false;
                if (PartsAreRings) return true;
                return Parts.All(p => p.Count > 1 && Dist(p[0], p[p.Count - 1]) == 0);
            }
        }

        public void ReverseOrientation()
        {
            foreach (List<IPoint> part in Parts)
            {
                part.Reverse();
                if (PartsAreRings && part.Count > 0)
                {
                    //the ring keeps its start vertex
                    part.Insert(0, part[part.Count - 1]);
                    part.RemoveAt(part.Count - 1);
                }
            }
        }

        #region IPointCollection
        public int PointCount
        {
            get { return Parts.Sum(p => ViewCount(p)); }
        }

        private int ViewCount(List<IPoint> part)
        {
            return PartsAreRings && part.Count > 0 ? part.Count + 1 : part.Count;
        }

        private void Locate(int index, out List<IPoint> part, out int local)
        {
            foreach (List<IPoint> p in Parts)
            {
                if (index < ViewCount(p))
                {
                    part = p;
                    local = index;
                    return;
                }
                index -= ViewCount(p);
            }
            throw new ArgumentOutOfRangeException("index");
        }

        public IPoint get_Point(int i)
        {
            List<IPoint> part;
            int local;
            Locate(i, out part, out local);
            return ((Point)part[local % part.Count]).Copy();
        }

        internal void AddPoint(IPoint p)
        {
            object missing = Type.Missing;
            AddPoint(p, ref missing, ref missing);
        }

        public void AddPoint(IPoint inPoint, ref object before, ref object after)
        {
            if (before is int) Insert((int)before, inPoint);
            else if (after is int) Insert((int)after + 1, inPoint);
            else
            {
                if (Parts.Count == 0) Parts.Add(new List<IPoint>());
                Parts[Parts.Count - 1].Add(Multipoint.Copy(inPoint));
            }
        }

        private void Insert(int index, IPoint inPoint)
        {
            if (index >= PointCount)
            {
                object missing = Type.Missing;
                AddPoint(inPoint, ref missing, ref missing);
                return;
            }
            List<IPoint> part;
            int local;
            Locate(index, out part, out local);
            part.Insert(local, Multipoint.Copy(inPoint));
        }

        public void InsertPoints(int index, int Count, ref IPoint newPoints)
        {
            for (int i = 0; i < Count; i++) Insert(index + i, newPoints);
        }

        public void RemovePoints(int index, int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                List<IPoint> part;
                int local;
                Locate(index, out part, out local);
                part.RemoveAt(local % part.Count);
                if (part.Count == 0) Parts.Remove(part);
            }
        }

        public void UpdatePoint(int i, IPoint p)
        {
            List<IPoint> part;
            int local;
            Locate(i, out part, out local);
            part[local % part.Count] = Multipoint.Copy(p);
        }
        #endregion

        /// <summary>A curve segment is kept as the vertices of its densified form.</summary>
        public void AddSegment(ISegment inSegment, ref object before, ref object after)
        {
            // Only CircularArc segments pass this cast, where ArcObjects also takes lines and
            // other segment types. before and after are ignored, so the vertices always go on the
            // end of the last part, whereas ArcObjects inserts the segment at the given position.
            List<IPoint> vertices = ((CircularArc)inSegment).Vertices();
            if (Parts.Count == 0) Parts.Add(new List<IPoint>());
            List<IPoint> part = Parts[Parts.Count - 1];
            if (part.Count > 0 && Dist(part[part.Count - 1], vertices[0]) == 0) vertices.RemoveAt(0);
            part.AddRange(vertices);
        }

        public void SetConstantZ(double Z)
        {
            foreach (IPoint p in Parts.SelectMany(p => p)) p.Z = Z;
        }

        #region proximity
        /// <summary>Nearest point on the curve: part, segment, the point, its distance along the curve.</summary>
        internal void Nearest(IPoint inPoint, out int partIndex, out int segIndex, out IPoint nearest, out double along, out double distance)
        {
            partIndex = segIndex = -1;
            nearest = null;
            along = 0;
            distance = double.MaxValue;
            double before = 0;
            foreach (var s in Segments())
            {
                double len = Dist(s.Item3, s.Item4);
                double t = len == 0 ? 0 : ((inPoint.X - s.Item3.X) * (s.Item4.X - s.Item3.X) + (inPoint.Y - s.Item3.Y) * (s.Item4.Y - s.Item3.Y)) / (len * len);
                t = Math.Max(0, Math.Min(1, t));
                IPoint p = Lerp(s.Item3, s.Item4, t);
                double d = Dist(p, inPoint);
                if (d < distance)
                {
                    distance = d;
                    partIndex = s.Item1;
                    segIndex = s.Item2;
                    nearest = p;
                    along = before + t * len;
                }
                before += len;
            }
        }

        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint,
            ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            int part, seg;
            IPoint nearest;
            double along, distance;
            Nearest(inPoint, out part, out seg, out nearest, out along, out distance);
            if (nearest == null) return;
            outPoint.PutCoords(nearest.X, nearest.Y);
            outPoint.Z = nearest.Z;
            distanceAlongCurve = asRatio ? along / Length : along;
            distanceFromCurve = distance;
            List<IPoint> vertices = Parts[part];
            IPoint a = vertices[seg], b = vertices[(seg + 1) % vertices.Count];
            bRightSide = (b.X - a.X) * (inPoint.Y - a.Y) - (b.Y - a.Y) * (inPoint.X - a.X) < 0;
        }

        public double ReturnDistance(IGeometry other)
        {
            return NtsUtil.ToNts(this).Distance(NtsUtil.ToNts(other));
        }

        public bool HitTest(IPoint QueryPoint, double searchRadius, esriGeometryHitPartType geometryPart, IPoint hitPoint,
            ref double hitDistance, ref int hitPartIndex, ref int hitSegmentIndex, ref bool bRightSide)
        {
            bool found = false;
            double best = searchRadius;
            for (int p = 0; p < Parts.Count; p++)
            {
                for (int i = 0; i < Parts[p].Count; i++)
                {
                    double d = Dist(Parts[p][i], QueryPoint);
                    if (d > best || (found && d == best)) continue;
                    found = true;
                    best = d;
                    hitDistance = d;
                    hitPartIndex = p;
                    hitSegmentIndex = i;
                    hitPoint.PutCoords(Parts[p][i].X, Parts[p][i].Y);
                    hitPoint.Z = Parts[p][i].Z;
                }
            }
            bRightSide = false;
            return found;
        }

        /// <summary>Projects the point onto the curve and inserts it as a vertex; newSegmentIndex is that vertex's index in its part.</summary>
        public void SplitAtPoint(IPoint splitPoint, bool projectOnto, bool createPart, out bool SplitHappened,
            out int newPartIndex, out int newSegmentIndex)
        {
            int part, seg;
            IPoint nearest;
            double along, distance;
            // projectOnto and createPart are ignored in this stub: the point is always projected
            // and the part is never divided, whereas ArcObjects with createPart true ends the part
            // at the point and starts a new one there.
            Nearest(splitPoint, out part, out seg, out nearest, out along, out distance);
            SplitHappened = false;
            newPartIndex = part;
            newSegmentIndex = -1;
            if (nearest == null) return;
            List<IPoint> vertices = Parts[part];
            IPoint a = vertices[seg], b = vertices[(seg + 1) % vertices.Count];
            if (Dist(nearest, a) < 1e-9) newSegmentIndex = seg;
            else if (Dist(nearest, b) < 1e-9) newSegmentIndex = (seg + 1) % vertices.Count;
            else
            {
                vertices.Insert(seg + 1, nearest);
                newSegmentIndex = seg + 1;
                SplitHappened = true;
            }
        }
        #endregion

        #region topology
        public bool IsSimple
        {
            get
            {
                Nts.Geometry g = NtsUtil.ToNts(this);
                return PartsAreRings ? g.IsValid && ((IArea)this).Area > 0 : g.IsSimple;
            }
        }

        /// <summary>Drops repeated vertices and degenerate parts; rings turn clockwise.</summary>
        public void Simplify()
        {
            foreach (List<IPoint> part in Parts)
            {
                for (int i = part.Count - 1; i > 0; i--)
                    if (Dist(part[i], part[i - 1]) == 0) part.RemoveAt(i);
                if (PartsAreRings && part.Count > 1 && Dist(part[0], part[part.Count - 1]) == 0) part.RemoveAt(part.Count - 1);
                // Every ring is turned clockwise, so a hole becomes an exterior ring, and crossing
                // rings are not split. ArcObjects keeps interior rings counter-clockwise and
                // resolves self-intersections.
                if (PartsAreRings && SignedArea(part) < 0) part.Reverse();
            }
            Parts.RemoveAll(p => p.Count < (PartsAreRings ? 3 : 2));
            IsKnownSimple = true;
        }

        public IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension)
        {
            // resultDimension is ignored and only point pieces of the intersection are kept, so
            // overlapping stretches give no result. ArcObjects returns lines or polygons when that
            // dimension is asked for.
            Nts.Geometry result = NtsUtil.ToNts(this).Intersection(NtsUtil.ToNts(other));
            Multipoint points = new Multipoint();
            foreach (Nts.Geometry g in Enumerable.Range(0, result.NumGeometries).Select(result.GetGeometryN))
                if (g is Nts.Point) points.Points.Add(new Point(g.Coordinate.X, g.Coordinate.Y, g.Coordinate.Z));
            return points;
        }

        public IGeometry Boundary
        {
            get
            {
                if (PartsAreRings)
                {
                    Polyline line = new Polyline { ZAware = ZAware };
                    foreach (List<IPoint> ring in Parts)
                        line.Parts.Add(ring.Concat(new[] { ring[0] }).Select(Multipoint.Copy).ToList());
                    return line;
                }
                Multipoint ends = new Multipoint();
                foreach (List<IPoint> path in Parts.Where(p => p.Count > 0))
                {
                    ends.Points.Add(Multipoint.Copy(path[0]));
                    ends.Points.Add(Multipoint.Copy(path[path.Count - 1]));
                }
                return ends;
            }
        }
        #endregion

        #region densify and smooth
        /// <summary>Adds vertices so that no segment is longer than maxSegmentLength; new vertices get interpolated Z.</summary>
        public void Densify(double maxSegmentLength, double maxDeviation)
        {
            if (maxSegmentLength <= 0) return;
            for (int p = 0; p < Parts.Count; p++)
            {
                List<IPoint> part = Parts[p];
                List<IPoint> line = PartsAreRings ? part.Concat(new[] { part[0] }).ToList() : part;
                Nts.Geometry dense = Densifier.Densify(NtsUtil.Factory.CreateLineString(NtsUtil.Coords(line)), maxSegmentLength);
                List<IPoint> result = NtsUtil.FromCoords(dense.Coordinates);
                for (int i = 0, j = 0; i < result.Count; i++)
                {
                    if (j < line.Count && Dist(result[i], line[j]) == 0) { result[i].Z = line[j++].Z; continue; }
                    IPoint a = line[j - 1], b = line[j];
                    result[i].Z = a.Z + (b.Z - a.Z) * Dist(a, result[i]) / Dist(a, b);
                }
                if (PartsAreRings) result.RemoveAt(result.Count - 1);
                Parts[p] = result;
            }
        }

        /// <summary>Generalizes by maxAllowableOffset, then runs cubic Bezier curves through the remaining vertices.</summary>
        public void Smooth(double maxAllowableOffset)
        {
            for (int p = 0; p < Parts.Count; p++)
            {
                if (Parts[p].Count < 3) continue; //a straight segment stays as it is
                double z = Parts[p][0].Z;
                Nts.Geometry g = NtsUtil.ToNts(PartGeometry(p));
                if (maxAllowableOffset > 0) g = DouglasPeuckerSimplifier.Simplify(g, maxAllowableOffset);
                List<IPoint> result = NtsUtil.FromCoords(CubicBezierCurve.Create(g, 1.0).Coordinates);
                // Every new vertex takes the Z of the part's first vertex, and the curve stays as
                // straight segments through the Bezier vertices, whereas ArcObjects stores true
                // Bezier segments.
                foreach (IPoint v in result) v.Z = z;
                if (PartsAreRings) result.RemoveAt(result.Count - 1);
                Parts[p] = result;
            }
        }

        private Polycurve PartGeometry(int p)
        {
            Polycurve single = (Polycurve)Activator.CreateInstance(GetType());
            single.Parts.Add(Parts[p]);
            return single;
        }
        #endregion

        public IClone Clone()
        {
            Polycurve copy = (Polycurve)Activator.CreateInstance(GetType());
            copy.ZAware = ZAware;
            copy.IsKnownSimple = IsKnownSimple;
            copy.Parts = Parts.Select(p => p.Select(Multipoint.Copy).ToList()).ToList();
            return copy;
        }

        internal static double SignedArea(List<IPoint> ring)
        {
            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                IPoint a = ring[i], b = ring[(i + 1) % ring.Count];
                area += (b.X - a.X) * (b.Y + a.Y);
            }
            return area / 2;
        }

        internal static double Dist(IPoint a, IPoint b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        internal static IPoint Lerp(IPoint a, IPoint b, double t)
        {
            return new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
        }
    }

    public class Polyline : Polycurve, IPolyline
    {
        internal override bool PartsAreRings { get { return false; } }
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPolyline; } }
    }

    public class PolylineClass : Polyline { }

    /// <summary>Clockwise exterior rings have positive area.</summary>
    public class Polygon : Polycurve, IPolygon4, IArea
    {
        internal override bool PartsAreRings { get { return true; } }
        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPolygon; } }
        public double Area { get { return Parts.Sum(r => SignedArea(r)); } }
        public int ExteriorRingCount { get { return Parts.Count(r => SignedArea(r) > 0); } }
        public void Close() { }
        /// <summary>
        /// All three arguments are ignored in this stub, and it runs the plain Simplify above,
        /// whereas ArcObjects honors them, for example by applying the XOR rule to overlapping
        /// rings.
        /// </summary>
        public void SimplifyEx(bool preserveFromToPoints, bool closeRings, bool useXORRule) { Simplify(); }
    }

    /// <summary>Circular arc; a positive central angle turns counter-clockwise.</summary>
    public class CircularArc : ICircularArc, IConstructCircularArc, IClone
    {
        private double m_CenterX, m_CenterY, m_Z, m_Radius, m_FromAngle, m_CentralAngle;

        public esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryCircularArc; } }
        public IEnvelope Envelope { get { return EnvelopeClass.Of(Vertices()); } }
        public bool IsEmpty { get { return m_Radius == 0; } }
        public IPoint CenterPoint { get { return new Point(m_CenterX, m_CenterY, m_Z); } }
        public double Radius { get { return m_Radius; } }
        public double Length { get { return Math.Abs(m_CentralAngle) * m_Radius; } }
        public bool IsClosed { get { return Math.Abs(Math.Abs(m_CentralAngle) - 2 * Math.PI) < 1e-12; } }

        public IPoint FromPoint
        {
            get { return At(m_FromAngle); }
            // Setting this throws here, while ArcObjects moves the arc's start point.
            set { throw new NotSupportedException(); }
        }

        public IPoint ToPoint
        {
            get { return At(m_FromAngle + m_CentralAngle); }
            set { throw new NotSupportedException(); }
        }

        private IPoint At(double angle)
        {
            return new Point(m_CenterX + m_Radius * Math.Cos(angle), m_CenterY + m_Radius * Math.Sin(angle), m_Z);
        }

        /// <summary>The densified arc: a vertex at least every two degrees.</summary>
        internal List<IPoint> Vertices()
        {
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(m_CentralAngle) / (Math.PI / 90)));
            return Enumerable.Range(0, n + 1).Select(i => At(m_FromAngle + m_CentralAngle * i / n)).ToList();
        }

        private void Set(double cx, double cy, double z, double radius, double fromAngle, double centralAngle)
        {
            m_CenterX = cx;
            m_CenterY = cy;
            m_Z = double.IsNaN(z) ? 0 : z;
            m_Radius = radius;
            m_FromAngle = fromAngle;
            m_CentralAngle = centralAngle;
        }

        public void ConstructThreePoints(IPoint from, IPoint middle, IPoint to, bool useExistingCenter)
        {
            double ax = from.X, ay = from.Y, bx = middle.X, by = middle.Y, cx = to.X, cy = to.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (d == 0) throw new ArgumentException("The points are collinear.");
            double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
            double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
            double a0 = Math.Atan2(ay - uy, ax - ux);
            double ccwToMiddle = Ccw(Math.Atan2(by - uy, bx - ux) - a0);
            double ccwToEnd = Ccw(Math.Atan2(cy - uy, cx - ux) - a0);
            if (ccwToEnd == 0) ccwToEnd = 2 * Math.PI;
            double central = ccwToMiddle <= ccwToEnd ? ccwToEnd : ccwToEnd - 2 * Math.PI;
            Set(ux, uy, from.Z, Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy)), a0, central);
        }

        public void ConstructCircle(IPoint centerPoint, double radius, bool isCCW)
        {
            Set(centerPoint.X, centerPoint.Y, centerPoint.Z, radius, Math.PI / 2, isCCW ? 2 * Math.PI : -2 * Math.PI);
        }

        public void ConstructArcDistance(IPoint center, IPoint from, bool isCCW, double arcDistance)
        {
            double radius = Math.Sqrt((from.X - center.X) * (from.X - center.X) + (from.Y - center.Y) * (from.Y - center.Y));
            double central = arcDistance / radius;
            Set(center.X, center.Y, from.Z, radius, Math.Atan2(from.Y - center.Y, from.X - center.X), isCCW ? central : -central);
        }

        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint,
            ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            Polyline line = new Polyline();
            line.Parts.Add(Vertices());
            line.QueryPointAndDistance(extension, inPoint, asRatio, outPoint, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
        }

        public void ReverseOrientation()
        {
            m_FromAngle += m_CentralAngle;
            m_CentralAngle = -m_CentralAngle;
        }

        public IClone Clone()
        {
            CircularArc copy = new CircularArc();
            copy.Set(m_CenterX, m_CenterY, m_Z, m_Radius, m_FromAngle, m_CentralAngle);
            return copy;
        }

        private static double Ccw(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public class CircularArcClass : CircularArc { }

    public class Vector3DClass : IVector3D
    {
        public double XComponent { get; set; }
        public double YComponent { get; set; }
        public double ZComponent { get; set; }

        /// <summary>Radians clockwise from north (the +Y axis), in [0, 2π).</summary>
        public double Azimuth
        {
            get
            {
                double a = Math.Atan2(XComponent, YComponent);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }
    }

    public class UnknownCoordinateSystemClass : ISpatialReference
    {
        private double m_XMin, m_XMax, m_YMin, m_YMax;

        public void GetDomain(out double XMin, out double XMax, out double YMin, out double YMax)
        {
            XMin = m_XMin;
            XMax = m_XMax;
            YMin = m_YMin;
            YMax = m_YMax;
        }

        public void SetDomain(double XMin, double XMax, double YMin, double YMax)
        {
            m_XMin = XMin;
            m_XMax = XMax;
            m_YMin = YMin;
            m_YMax = YMax;
        }
    }
}
