/*
 * Provides a value type that wraps an integer id. Equality, ordering and hashing all come from
 * that integer, so it can be sorted and used as a set or dictionary key.
 */
namespace RalveZo.Helix.Revit.UI
{
    public static class StructHelpers
    {
        public readonly struct EvolveElementId : System.IComparable<EvolveElementId>, System.IEquatable<EvolveElementId>
        {
            public int id { get; }
            public EvolveElementId(int newId) => id = newId;

            public int CompareTo(EvolveElementId other) => this.id.CompareTo(other.id);

            public bool Equals(EvolveElementId other) => this.id == other.id;

            public override bool Equals(object obj) => obj is EvolveElementId other && this.Equals(other);

            public override int GetHashCode() => this.id;
        }
    }
}
