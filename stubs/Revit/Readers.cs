// Stand-in for the Revit API (RevitAPI.dll): reading the files Document.Import takes. A DXF file gives its
// LINE, LWPOLYLINE, POLYLINE (polylines and polyface meshes), ARC, CIRCLE and INSERT entities by layer, each
// layer a subcategory with its graphics style, each block a type; an OBJ file gives its faces as a mesh.
// Revit can't be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class DxfReader
    {
        private class Entity
        {
            public string Kind, Layer = "0", Block;
            public readonly List<(int code, string value)> Codes = new List<(int, string)>();
            public readonly List<Entity> Vertices = new List<Entity>();
            public double D(int code, double fallback = 0) => Codes.Where(c => c.code == code).Select(c => double.Parse(c.value, CultureInfo.InvariantCulture)).DefaultIfEmpty(fallback).First();
            public int I(int code) => (int)D(code);
            public XYZ P(int x) => new XYZ(D(x), D(x + 10), D(x + 20));
        }

        public static GeometryElement Read(Document doc, string path, double scale)
        {
            var pairs = new List<(int, string)>();
            var lines = File.ReadAllLines(path);
            for (int i = 0; i + 1 < lines.Length; i += 2)
                pairs.Add((int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].Trim()));

            var blocks = new Dictionary<string, List<Entity>>();
            var model = new List<Entity>();
            string section = null;
            List<Entity> target = null;
            Entity current = null, polyline = null;
            foreach (var (code, value) in pairs)
            {
                if (code == 0)
                {
                    current = null;
                    if (value == "SECTION" || value == "ENDSEC" || value == "EOF") { section = null; target = null; continue; }
                    if (section == "BLOCKS" && value == "BLOCK") { current = new Entity { Kind = value }; target = null; continue; }
                    if (section == "BLOCKS" && value == "ENDBLK") { target = null; continue; }
                    if (value == "SEQEND") { polyline = null; continue; }
                    current = new Entity { Kind = value };
                    if (value == "VERTEX" && polyline != null) polyline.Vertices.Add(current);
                    else if (section == "ENTITIES") model.Add(current);
                    else target?.Add(current);
                    if (value == "POLYLINE") polyline = current;
                    continue;
                }
                if (code == 2 && section == null && current == null) { section = value; continue; }
                if (current == null) continue;
                if (current.Kind == "BLOCK" && code == 2) { target = blocks[value] = new List<Entity>(); continue; }
                if (code == 8) current.Layer = value;
                else if (code == 2) current.Block = value;
                current.Codes.Add((code, value));
            }

            var category = doc.Settings.Categories.NewImportCategory(Path.GetFileName(path));
            var styles = new Dictionary<string, GraphicsStyle>();
            ElementId StyleOf(string layer)
            {
                if (!styles.TryGetValue(layer, out var style))
                {
                    var sub = category.SubCategories.get_Item(layer) ?? doc.Settings.Categories.NewSubcategory(category, layer);
                    styles[layer] = style = sub.GetGraphicsStyle(GraphicsStyleType.Projection);
                }
                return style.Id;
            }

            var symbols = new Dictionary<string, ElementType>();
            var scaleAll = Transform.Identity;
            scaleAll.BasisX = XYZ.BasisX * scale; scaleAll.BasisY = XYZ.BasisY * scale; scaleAll.BasisZ = XYZ.BasisZ * scale;

            List<GeometryObject> Convert(IEnumerable<Entity> entities, int depth)
            {
                var result = new List<GeometryObject>();
                foreach (var e in entities)
                {
                    GeometryObject g = null;
                    switch (e.Kind)
                    {
                        case "LINE":
                            if (e.P(10).DistanceTo(e.P(11)) > 1e-9) g = Line.CreateBound(e.P(10), e.P(11));
                            break;
                        case "LWPOLYLINE":
                        {
                            var xs = e.Codes.Where(c => c.code == 10).Select(c => double.Parse(c.value, CultureInfo.InvariantCulture)).ToList();
                            var ys = e.Codes.Where(c => c.code == 20).Select(c => double.Parse(c.value, CultureInfo.InvariantCulture)).ToList();
                            // Bulges (code 42) are not read, so the arc segments of a polyline
                            // come out as straight chords, where Revit's import keeps them as
                            // arcs.
                            var pts = xs.Zip(ys, (x, y) => new XYZ(x, y, e.D(38))).ToList();
                            if ((e.I(70) & 1) == 1 && pts.Count > 0) pts.Add(pts[0]);
                            if (pts.Count > 1) g = PolyLine.Create(pts);
                            break;
                        }
                        case "POLYLINE":
                            if ((e.I(70) & 64) == 64)
                            {
                                var points = e.Vertices.Where(v => (v.I(70) & 64) == 64 || (v.I(70) & 128) == 0).Select(v => v.P(10)).ToList();
                                var faces = e.Vertices.Where(v => (v.I(70) & 128) == 128 && (v.I(70) & 64) == 0)
                                    .Select(v => new[] { v.I(71), v.I(72), v.I(73), v.I(74) }.Where(i => i != 0).Select(i => Math.Abs(i) - 1).ToArray()).ToList();
                                var triangles = faces.SelectMany(f => Enumerable.Range(1, Math.Max(0, f.Length - 2)).Select(k => new[] { f[0], f[k], f[k + 1] }));
                                g = new Mesh(points, triangles);
                            }
                            else
                            {
                                var pts = e.Vertices.Select(v => v.P(10)).ToList();
                                if ((e.I(70) & 1) == 1 && pts.Count > 0) pts.Add(pts[0]);
                                if (pts.Count > 1) g = PolyLine.Create(pts);
                            }
                            break;
                        case "ARC":
                        case "CIRCLE":
                        {
                            double start = e.Kind == "ARC" ? e.D(50) * Math.PI / 180 : 0;
                            double end = e.Kind == "ARC" ? e.D(51) * Math.PI / 180 : 2 * Math.PI;
                            if (end <= start) end += 2 * Math.PI;
                            // The extrusion direction (code 210) is not read. Every arc and circle
                            // therefore lies parallel to the XY plane and runs counterclockwise
                            // seen from +Z, even where the file mirrors it.
                            g = Arc.Create(e.P(10), e.D(40), start, end, XYZ.BasisX, XYZ.BasisY);
                            break;
                        }
                        case "INSERT":
                            // The block's own base point is not read, so the contents of a block
                            // whose base point is off the origin land shifted by that offset.
                            // Inserts nested deeper than 16 levels are dropped.
                            if (e.Block != null && blocks.TryGetValue(e.Block, out var content) && depth < 16)
                            {
                                if (!symbols.TryGetValue(e.Block, out var symbol))
                                    symbols[e.Block] = symbol = doc.AddElement(new ElementType { Name = e.Block });
                                var t = Transform.CreateRotationAtPoint(XYZ.BasisZ, e.D(50) * Math.PI / 180, XYZ.Zero);
                                t.BasisX = t.BasisX * e.D(41, 1); t.BasisY = t.BasisY * e.D(42, 1); t.BasisZ = t.BasisZ * e.D(43, 1);
                                t.Origin = e.P(10);
                                g = new GeometryInstance(new GeometryElement(Convert(content, depth + 1)), t, symbol);
                            }
                            break;
                    }
                    if (g == null) continue;
                    g.GraphicsStyleId = StyleOf(e.Layer);
                    result.Add(g);
                }
                return result;
            }

            return new GeometryElement(Convert(model, 0)).GetTransformed(scaleAll);
        }
    }

    internal static class ObjReader
    {
        public static GeometryElement Read(string path, double scale)
        {
            var points = new List<XYZ>();
            var triangles = new List<int[]>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var parts = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "v" && parts.Length >= 4)
                    points.Add(new XYZ(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture), double.Parse(parts[3], CultureInfo.InvariantCulture)) * scale);
                else if (parts[0] == "f" && parts.Length >= 4)
                {
                    var idx = parts.Skip(1).Select(p => int.Parse(p.Split('/')[0], CultureInfo.InvariantCulture)).Select(i => i < 0 ? points.Count + i : i - 1).ToArray();
                    for (int k = 1; k + 1 < idx.Length; k++) triangles.Add(new[] { idx[0], idx[k], idx[k + 1] });
                }
            }
            return new GeometryElement(new GeometryObject[] { new Mesh(points, triangles) });
        }
    }
}
