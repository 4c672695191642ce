// Stand-in for the Revit API (RevitAPI.dll): extensible storage. Schemas are registered for the session;
// an entity keeps the field values set and is stored on an element as a copy. Revit can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1 }

    public class Field
    {
        internal Field(Schema schema, string name) { Schema = schema; FieldName = name; }
        public Schema Schema { get; }
        public string FieldName { get; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> registered = new Dictionary<Guid, Schema>();
        private readonly List<Field> _fields = new List<Field>();

        internal Schema(Guid guid, IEnumerable<string> fields)
        {
            GUID = guid;
            foreach (var name in fields) _fields.Add(new Field(this, name));
        }

        public Guid GUID { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (registered) return registered.TryGetValue(guid, out var s) ? s : null;
        }

        internal static Schema Register(Schema schema)
        {
            lock (registered)
            {
                if (registered.ContainsKey(schema.GUID))
                    throw new Exceptions.InvalidOperationException("A schema with this GUID already exists.");
                registered[schema.GUID] = schema;
            }
            return schema;
        }

        public Field GetField(string name) => _fields.FirstOrDefault(f => f.FieldName == name);
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<string> _fields = new List<string>();

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetSchemaName(string name) => this;
        public SchemaBuilder SetDocumentation(string documentation) => this;

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            _fields.Add(fieldName);
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(new Schema(_guid, _fields));
    }

    public class FieldBuilder { }

    /// <summary>Values of a schema's fields; an entity with no schema means no data.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }

        public Schema Schema { get; }

        public void Set<T>(Field field, T value)
        {
            if (Schema == null || field == null || field.Schema != Schema)
                throw new Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            _values[field.FieldName] = value;
        }

        public T Get<T>(Field field)
        {
            if (Schema == null)
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema)
                throw new Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            if (_values.TryGetValue(field.FieldName, out var v)) return (T)v;
            return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
        }

        internal Entity Copy()
        {
            var copy = new Entity(Schema);
            foreach (var kv in _values) copy._values[kv.Key] = kv.Value;
            return copy;
        }
    }
}
