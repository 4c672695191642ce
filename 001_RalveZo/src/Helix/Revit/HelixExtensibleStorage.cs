/*
 * Reads and writes Helix tracking data on Revit elements through extensible storage. One schema
 * backs every extension method here: it is found by a fixed GUID, or built with three public
 * string fields (project, entity and Revit id) when absent. A read returns "" when the element
 * carries no Helix entity, and the presence of that entity is what counts as tracked. Writing
 * replaces the whole entity, and in Revit both writing and removing need an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RalveZo.Helix.Revit
{
    public static class HelixExtensibleStorage
    {
        /// <summary>
        /// Elements are matched to the schema by this GUID, so changing it hides data already saved
        /// under it.
        /// </summary>
        private static readonly Guid Guid = new Guid("1fe2a329-5721-4429-ae0e-01a2ea358965");
        private const string SchemaName = "HelixExtensibleStorageSchema100";
        private const string Documentation = "A cache of the Helix data which was used to create this object; saved to support change detection.";
        internal const string SketchupProjectFieldName = "SketchupProjectField";
        internal const string SketchupEntityFieldName = "SketchupEntityField";
        internal const string RevitIdFieldName = "RevitIdField";
        
        private static Schema? _helixExtensibleStorageSchema;

        /// <summary>
        /// Schema.Lookup runs on every access, and the schema is built only when Lookup finds none
        /// registered.
        /// </summary>
        private static Schema HelixExtensibleStorageSchema
        {
            get
            {
                _helixExtensibleStorageSchema = Schema.Lookup(Guid);
                if (_helixExtensibleStorageSchema is null)
                {
                    var builder = new SchemaBuilder(Guid);
                    // Public access lets any add-in read and write these fields.
                    builder.SetReadAccessLevel(AccessLevel.Public);
                    builder.SetWriteAccessLevel(AccessLevel.Public);
                    
                    builder.SetSchemaName(SchemaName);
                    builder.SetDocumentation(Documentation);
                    builder.AddSimpleField(SketchupProjectFieldName, typeof(String));
                    builder.AddSimpleField(SketchupEntityFieldName, typeof(String));
                    builder.AddSimpleField(RevitIdFieldName, typeof(String));

                    _helixExtensibleStorageSchema = builder.Finish();
                }
                return _helixExtensibleStorageSchema;
            }
        }

        public static string GetRevitUniqueIdSchemaField(this Element element)
        {
            return element.GetHelixSchemaFieldValue(RevitIdFieldName);
        }

        public static string GetSketchupEntitySchemaField(this Element element)
        {
            return element.GetHelixSchemaFieldValue(SketchupEntityFieldName);
        }

        public static string GetSketchupProjectIdSchemaField(this Element element)
        {
            return element.GetHelixSchemaFieldValue(SketchupProjectFieldName);
        }

        private static string GetHelixSchemaFieldValue(this Element element, string fieldName)
        {
            var field = HelixExtensibleStorageSchema.GetField(fieldName);
            // An unknown field name gives "" rather than an exception.
            if (field is null) return "";

            var entity = element.GetEntity(HelixExtensibleStorageSchema);
            // An element without Helix data returns an entity whose Schema is null, and gives "".
            if (entity.Schema == null) return "";
            return entity.Get<string>(field);
        }

        /// <summary>
        /// A fresh entity replaces any existing one, so fields missing from the list lose their
        /// earlier values.
        /// </summary>
        public static Element SetSchemaEntity(this Element element, List<(string fieldName, string fieldValue)> fieldValuePairs)
        {
            var entity = new Entity(HelixExtensibleStorageSchema);

            foreach (var schemaFieldValue in fieldValuePairs)
            {
                entity.Set(HelixExtensibleStorageSchema.GetField(schemaFieldValue.fieldName), schemaFieldValue.fieldValue);
            }

            element.SetEntity(entity);
            return element;
        }

        public static Element RemoveHelixTracking(this Element element)
        {
            // After removal, IsTrackedByHelix returns false and every getter returns "".
            element.DeleteEntity(HelixExtensibleStorageSchema);
            return element;
        }

        public static bool IsTrackedByHelix(this Element element)
        {
            // The same null-schema test used by the getters decides whether the element is
            // tracked.
            var entity = element.GetEntity(HelixExtensibleStorageSchema);
            return entity.Schema != null;
        }
    }
}
