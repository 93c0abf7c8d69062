using System;
using System.Linq;
using Microsoft.AspNetCore.JsonPatch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace inPoint.Core.Shared
{

    /// <summary>
    ///     Json extensions
    /// </summary>
    public static class JsonPatchDocumentExtensions
    {
        /// <summary>
        ///     Create patch
        /// </summary>
        /// <param name="originalObject">Provided object</param>
        /// <param name="modifiedObject">Provided modified object</param>
        /// <returns>JSON Patch for provided object</returns>
        public static JsonPatchDocument CreatePatch(this object originalObject, object modifiedObject)
        {
            var source = JObject.FromObject(originalObject);
            var target = JObject.FromObject(modifiedObject);

            var patchDoc = new JsonPatchDocument();

            GenerateJsonPatchDocument(source, target, patchDoc, "/");

            return patchDoc;
        }

        /// <summary>
        ///     Generate JSON patch document
        /// </summary>
        /// <param name="source">Provided source JSON object</param>
        /// <param name="target">Provided target object</param>
        /// <param name="patchDoc">Provided patch document</param>
        /// <param name="path">Path</param>
        private static JsonPatchDocument GenerateJsonPatchDocument(JObject source,
            JObject target, JsonPatchDocument patchDoc, string path)
        {

            var sourceProperties = source.Properties().Select(c => c.Name).ToArray();
            var targetProperties = target.Properties().Select(c => c.Name).ToArray();

            // A property was removed. Stored in sourceProperties but not in targetProperties
            foreach (var removedPropertyName in sourceProperties.Except(targetProperties))
            {
                var removedProperty = source.Property(removedPropertyName);
                patchDoc.Remove(path + removedProperty.Name);
            }

            // A property was added. Stored in targetProperties but not in sourceProperties
            foreach (var addedPropertyName in targetProperties.Except(sourceProperties))
            {
                var addedProperty = target.Property(addedPropertyName);
                var newValue = addedProperty.Value is JValue ? ((JValue) addedProperty.Value).Value : addedProperty.Value;
                patchDoc.Add(path + addedProperty.Name, newValue);
            }

            // A property was changed. Stored in both and values are different.
            var sharedProperties = sourceProperties.Intersect(targetProperties);

            foreach (var name in sharedProperties)
            {
                var sourceProp = source.Property(name);
                var targetProp = target.Property(name);
                var sourceValue = sourceProp.Value is JValue ? ((JValue) sourceProp.Value).Value : sourceProp.Value;
                var targetValue = targetProp.Value is JValue ? ((JValue) targetProp.Value).Value : targetProp.Value;

                if (sourceValue == null && targetValue == null)
                    continue;

                if (sourceValue == null && targetValue != null)
                {
                    patchDoc.Add(path + targetProp.Name, targetValue);
                    continue;
                }

                // Look if is property a Json object or array
                if (sourceProp.Value.Type != targetProp.Value.Type)
                {
                    patchDoc.Replace(path + targetProp.Name, targetValue);
                }
                // Is a object?
                else if (sourceProp.Value.Type == JTokenType.Object)
                {
                    // Create patch for sub object
                    if(!string.Equals(sourceProp.Value.ToString(Formatting.None), targetProp.Value.ToString(Formatting.None)))
                    {
                        patchDoc = GenerateJsonPatchDocument(sourceProp.Value as JObject,
                            targetProp.Value as JObject, patchDoc, path + targetProp.Name + "/");
                    }
                }
                // Simple value types - update
                else if(!string.Equals(sourceProp.Value.ToString(Formatting.None), targetProp.Value.ToString(Formatting.None)))
                {
                    patchDoc.Replace(path + targetProp.Name, targetValue);
                }
            }

            return patchDoc;
        }
    }

}
