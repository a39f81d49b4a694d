/*
 * Upsight definition for one stat. GetTypeField fills type.value's placeholders from raw field
 * values. GetFields keeps only the names listed in fields and renames them through fieldsMap.
 * Unity copies the fieldsMap array into a private dictionary in OnAfterDeserialize, so renaming
 * reflects only what was deserialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CYNOVIA.Stats;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class UpsightApiDataModel : ISerializationCallbackReceiver
    {
        public StatsTypeDataModel type;
        public string[] fields;
        public StatsFieldMapDataModel[] fieldsMap;

        private Dictionary<string, string> _fieldsMap = new Dictionary<string, string>();

        public string GetTypeField(StatsId statsId, Dictionary<string, StatsField> fields)
        {
            string result;
            // Without formatFields, type.value is used as is, placeholders included.
            if (type.formatFields != null && type.formatFields.Length > 0)
            {
                string[] formatParams = new string[type.formatFields.Length];

                for (int i = 0; i < type.formatFields.Length; i++)
                {
                    string key = type.formatFields[i];

                    StatsField field;
                    if (!fields.TryGetValue(key, out field))
                    {
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Could not find param for field name {1}", statsId, key);
                    }

                    formatParams[i] = field.value;
                }

                // For example, a type.value of "{0}_{1}" with values "spin" and "7" gives
                // "spin_7".
                result = string.Format(type.value, formatParams);
            }
            else
            {
                result = type.value;
            }
            
            return result;
        }

        public string GetFieldName(string fieldName)
        {
            string result;
            // A name with no mapping passes through unchanged.
            if (!_fieldsMap.TryGetValue(fieldName, out result))
            {
                result = fieldName;
            }
            return result;
        }

        public Dictionary<string, object> GetFields(Dictionary<string, StatsField> rawFields)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // Output follows the order of fields, and names missing from rawFields are skipped
            // silently. Two names that map to the same output name make Add throw
            // ArgumentException.
            foreach (string fieldName in fields)
            {
                StatsField field;
                if (rawFields.TryGetValue(fieldName, out field))
                {
                    result.Add(GetFieldName(fieldName), field.value);
                }
            }
            return result;
        }

        public void OnAfterDeserialize()
        {
            // Move to a dictionary data structure so we can access by key
            _fieldsMap.Clear();
            // fieldsMap must be non-null, and a duplicate key throws ArgumentException during
            // deserialization.
            foreach (StatsFieldMapDataModel field in fieldsMap)
            {
                _fieldsMap.Add(field.key, field.value);
            }
        }

        /// <summary>
        /// Empty because the private dictionary is never written back; fieldsMap stays the
        /// serialized source.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }
    }
}
