// Stands in for Revit's Autodesk.Revit.DB.ExtensibleStorage: schemas registered for the session, entities holding
// simple and array field values, and the filter for elements that carry an entity of a schema.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    internal enum ContainerType { Simple, Array }

    public class Field
    {
        internal Field(string name, Type valueType, ContainerType containerType)
        {
            FieldName = name; ValueType = valueType; ContainerType = containerType;
        }

        internal string FieldName { get; }
        internal Type ValueType { get; }
        internal ContainerType ContainerType { get; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registered = new();
        private readonly List<Field> _fields;

        internal Schema(Guid guid, string name, List<Field> fields) { GUID = guid; SchemaName = name; _fields = fields; }

        internal Guid GUID { get; }
        internal string SchemaName { get; }
        public Field? GetField(string name) => _fields.FirstOrDefault(f => f.FieldName == name);

        public static Schema? Lookup(Guid guid)
        {
            lock (Registered)
                return Registered.TryGetValue(guid, out var s) ? s : null;
        }

        internal static Schema Register(Schema schema)
        {
            lock (Registered)
            {
                if (Registered.ContainsKey(schema.GUID))
                    throw new InvalidOperationException($"A schema with GUID {schema.GUID} already exists.");
                return Registered[schema.GUID] = schema;
            }
        }
    }

    /// <summary>
    /// Has no members in this stub; Revit's field builder also sets per-field settings such as the
    /// unit spec that floating-point fields need.
    /// </summary>
    public class FieldBuilder
    {
        internal FieldBuilder() { }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<Field> _fields = new();
        private string _name = "";

        public SchemaBuilder(Guid guid) => _guid = guid;

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            _name = schemaName;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => AddField(fieldName, fieldType, ContainerType.Simple);
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => AddField(fieldName, fieldType, ContainerType.Array);

        /// <summary>
        /// Any value type is accepted here; Revit allows only its supported field value types and
        /// throws for others.
        /// </summary>
        private FieldBuilder AddField(string name, Type type, ContainerType container)
        {
            if (_fields.Any(f => f.FieldName == name))
                throw new ArgumentException($"The field {name} already exists.", nameof(name));
            var field = new Field(name, type, container);
            _fields.Add(field);
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(new Schema(_guid, _name, _fields.ToList()));
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new();

        internal Entity() { }
        public Entity(Schema schema) => Schema = schema;

        internal Schema? Schema { get; }
        public bool IsValid() => Schema != null;

        public void Set<FieldType>(Field field, FieldType value)
        {
            if (Schema?.GetField(field.FieldName) != field)
                throw new ArgumentException("The field does not belong to the entity's schema.", nameof(field));
            _values[field.FieldName] = field.ContainerType switch
            {
                ContainerType.Simple when value is not null && field.ValueType == value.GetType() => value,
                ContainerType.Array when value is System.Collections.IEnumerable items => items.Cast<object>().ToList(),
                _ => throw new ArgumentException($"The value does not fit field {field.FieldName}.", nameof(value)),
            };
        }

        public FieldType Get<FieldType>(Field field)
        {
            if (Schema?.GetField(field.FieldName) != field)
                throw new ArgumentException("The field does not belong to the entity's schema.", nameof(field));
            if (field.ContainerType == ContainerType.Simple)
                return _values.TryGetValue(field.FieldName, out var v) ? (FieldType)v : default!;
            // arrays come back as a new list of the field's value type
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
            if (_values.TryGetValue(field.FieldName, out var items))
                foreach (var item in (List<object>)items)
                    list.Add(item);
            return (FieldType)list;
        }

        internal Entity Copy()
        {
            var copy = new Entity(Schema!);
            foreach (var (key, value) in _values.Select(x => (x.Key, x.Value)))
                copy._values[key] = value is List<object> list ? list.ToList() : value;
            return copy;
        }
    }

    public class ExtensibleStorageFilter : ElementFilter
    {
        private readonly Guid _schemaGuid;
        public ExtensibleStorageFilter(Guid schemaGuid) => _schemaGuid = schemaGuid;
        internal override bool Passes(Element element) => element.HasEntity(_schemaGuid);
    }
}
