// Stand-in for netDxf: the writer members the add-in calls (layers, polyface meshes, polylines, blocks,
// inserts) and Save, which writes a real ASCII DXF (R12 entities: POLYLINE with VERTEX and SEQEND).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    /// <summary>
    /// Collects entities and named blocks in memory, and Save lays them out as pairs of lines, a
    /// group code and then a value. First comes a LAYER table of every layer name used, with layer
    /// 0 always first. Then a BLOCKS section holds each block's entities, and an ENTITIES section
    /// holds the document's own entities, each written by its own Write method. Numbers are
    /// formatted with the invariant culture. An IO or access failure while writing gives false.
    /// </summary>
    public struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class BlockCollection : IEnumerable<Block>
    {
        private readonly List<Block> _blocks = new List<Block>();
        public Block Add(Block block) { _blocks.Add(block); return block; }
        public IEnumerator<Block> GetEnumerator() => _blocks.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DxfDocument
    {
        private readonly List<EntityObject> _entities = new List<EntityObject>();

        public BlockCollection Blocks { get; } = new BlockCollection();

        public void AddEntity(EntityObject entity) => _entities.Add(entity);

        /// <summary>Writes the layers, blocks and entities as an ASCII DXF; false where the file can't be written.</summary>
        public bool Save(string file)
        {
            var w = new List<string>();
            void Pair(int code, object value) { w.Add(code.ToString(CultureInfo.InvariantCulture)); w.Add(System.Convert.ToString(value, CultureInfo.InvariantCulture)); }
            var all = Blocks.SelectMany(b => b.Entities).Concat(_entities).ToList();
            Pair(0, "SECTION"); Pair(2, "TABLES"); Pair(0, "TABLE"); Pair(2, "LAYER");
            foreach (var layer in all.Select(e => e.Layer.Name).Prepend("0").Distinct())
            { Pair(0, "LAYER"); Pair(2, layer); Pair(70, 0); Pair(62, 7); Pair(6, "CONTINUOUS"); }
            Pair(0, "ENDTAB"); Pair(0, "ENDSEC");
            Pair(0, "SECTION"); Pair(2, "BLOCKS");
            foreach (var block in Blocks)
            {
                Pair(0, "BLOCK"); Pair(8, "0"); Pair(2, block.Name); Pair(70, 0); Pair(10, 0.0); Pair(20, 0.0); Pair(30, 0.0);
                foreach (var e in block.Entities) e.Write(Pair);
                Pair(0, "ENDBLK"); Pair(8, "0");
            }
            Pair(0, "ENDSEC");
            Pair(0, "SECTION"); Pair(2, "ENTITIES");
            foreach (var e in _entities) e.Write(Pair);
            Pair(0, "ENDSEC"); Pair(0, "EOF");
            try
            {
                File.WriteAllLines(file, w);
                return true;
            }
            catch (IOException) { return false; }
            catch (System.UnauthorizedAccessException) { return false; }
        }
    }
}

namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny("<>/\\\":;?*|=`".ToCharArray()) >= 0)
                throw new System.ArgumentException("The layer name is not valid: " + name, nameof(name));
            Name = name;
        }

        public string Name { get; }
    }
}

namespace netDxf.Entities
{

    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0");
        internal abstract void Write(System.Action<int, object> pair);
    }

    public class PolyfaceMeshVertex
    {
        public PolyfaceMeshVertex(double x, double y, double z) { Position = new Vector3(x, y, z); }
        public Vector3 Position { get; }
    }

    public class PolyfaceMeshFace
    {
        public PolyfaceMeshFace(IEnumerable<short> vertexIndexes) { VertexIndexes = vertexIndexes.ToArray(); }
        public short[] VertexIndexes { get; }
    }

    public class PolyfaceMesh : EntityObject
    {
        public PolyfaceMesh(IEnumerable<PolyfaceMeshVertex> vertexes, IEnumerable<PolyfaceMeshFace> faces)
        {
            Vertexes = vertexes.ToArray();
            Faces = faces.ToArray();
        }

        public PolyfaceMeshVertex[] Vertexes { get; }
        public PolyfaceMeshFace[] Faces { get; }

        internal override void Write(System.Action<int, object> pair)
        {
            pair(0, "POLYLINE"); pair(8, Layer.Name); pair(66, 1); pair(10, 0.0); pair(20, 0.0); pair(30, 0.0);
            pair(70, 64); pair(71, Vertexes.Length); pair(72, Faces.Length);
            foreach (var v in Vertexes)
            { pair(0, "VERTEX"); pair(8, Layer.Name); pair(10, v.Position.X); pair(20, v.Position.Y); pair(30, v.Position.Z); pair(70, 192); }
            foreach (var f in Faces)
            {
                pair(0, "VERTEX"); pair(8, Layer.Name); pair(10, 0.0); pair(20, 0.0); pair(30, 0.0); pair(70, 128);
                for (int i = 0; i < f.VertexIndexes.Length && i < 4; i++) pair(71 + i, f.VertexIndexes[i]);
            }
            pair(0, "SEQEND"); pair(8, Layer.Name);
        }
    }

    public class Polyline : EntityObject
    {
        public Polyline(IEnumerable<Vector3> vertexes) { Vertexes = vertexes.ToArray(); }

        public Vector3[] Vertexes { get; }

        internal override void Write(System.Action<int, object> pair)
        {
            pair(0, "POLYLINE"); pair(8, Layer.Name); pair(66, 1); pair(10, 0.0); pair(20, 0.0); pair(30, 0.0); pair(70, 8);
            foreach (var v in Vertexes)
            { pair(0, "VERTEX"); pair(8, Layer.Name); pair(10, v.X); pair(20, v.Y); pair(30, v.Z); pair(70, 32); }
            pair(0, "SEQEND"); pair(8, Layer.Name);
        }
    }

    public class Insert : EntityObject
    {
        public Insert(Block block) { Block = block; }
        public Block Block { get; }

        internal override void Write(System.Action<int, object> pair)
        {
            pair(0, "INSERT"); pair(8, Layer.Name); pair(2, Block.Name); pair(10, 0.0); pair(20, 0.0); pair(30, 0.0);
        }
    }
}

namespace netDxf.Blocks
{
    public class Block
    {
        public Block(string name, IEnumerable<EntityObject> entities) { Name = name; Entities = entities.ToList(); }
        public string Name { get; }
        public IList<EntityObject> Entities { get; }
    }
}
