/*
 * Assembles the Redshift stat payload for one stat definition by copying values out of the
 * caller's attributes and fields dictionaries into a fresh name-to-StatsField dictionary. Each
 * public builder walks the shared name lists in StatsManager.CommonStatsData first and then this
 * model's own lists. For every name it checks attributes before fields, so an attribute wins when
 * both hold the same key. A missing required name is skipped with a warning, a missing optional
 * name is skipped silently, and a repeated name keeps its first value and logs "already exists".
 * GetEventFields also adds an "event_name" entry built by GetEventName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CYNOVIA.Stats;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class RedshiftApiDataModel
    {
        public string callType;
        public string eventName;
        /// <summary>
        /// Keys whose values fill the {0}, {1}, ... placeholders of eventName, in array order.
        /// </summary>
        public string[] eventNameParams;
        /// <summary>
        /// Names of required direct fields; a name that cannot be found is logged and left out of
        /// the result.
        /// </summary>
        public string[] directFields;
        public string[] eventFields;
        /// <summary>
        /// Names looked up like eventFields, but left out without a warning when no value exists.
        /// </summary>
        public string[] eventOptionalFields;
        public string[] featureFields;
        public string[] featureOptionalFields;

        /// <summary>
        /// The common direct list is walked before directFields, so a name in both keeps the common
        /// value and the second occurrence only logs a warning. Both lists must be non-null,
        /// because foreach over a null array throws NullReferenceException.
        /// </summary>
        public Dictionary<string, StatsField> GetDirectFields(StatsId statsId, Dictionary<string, StatsField> fields, 
                                                              Dictionary<string, StatsField> attributes)
        {
            Dictionary<string, StatsField> result = new Dictionary<string, StatsField>();

            // Common direct fields
            foreach (string directField in StatsManager.CommonStatsData.directFields)
            {
                // The check is needed because Dictionary.Add throws ArgumentException on a key
                // that is already present.
                if (!result.ContainsKey(directField))
                {
                    StatsField fieldValue;
                    // Attributes take precedence: if attributes holds "level" = 5 and fields holds
                    // "level" = 3, the result gets 5.
                    if (attributes.TryGetValue(directField, out fieldValue))
                    {
                        result.Add(directField, fieldValue);
                    }
                    else if (fields.TryGetValue(directField, out fieldValue))
                    {
                        result.Add(directField, fieldValue);
                    }
                    else
                    {
                        // The payload is still returned without this entry; nothing is thrown.
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find common direct field {1}", statsId, directField);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Direct field {1} already exists", statsId, directField);
                }
            }

            // Direct fields
            foreach (string directField in directFields)
            {
                if (!result.ContainsKey(directField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(directField, out fieldValue))
                    {
                        result.Add(directField, fieldValue);
                    }
                    else if (fields.TryGetValue(directField, out fieldValue))
                    {
                        result.Add(directField, fieldValue);
                    }
                    else
                    {
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find direct field {1}", statsId, directField);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Direct field {1} already exists", statsId, directField);
                }
            }

            return result;
        }

        /// <summary>
        /// Entries are added in this order: "event_name", common event fields, eventFields, then
        /// eventOptionalFields. Because "event_name" goes in first, any list that also names
        /// "event_name" only triggers a duplicate warning. All three lists must be non-null.
        /// </summary>
        public Dictionary<string, StatsField> GetEventFields(StatsId statsId, Dictionary<string, StatsField> fields, 
                                                             Dictionary<string, StatsField> attributes)
        {
            Dictionary<string, StatsField> result = new Dictionary<string, StatsField>();

            // Event name
            if (!string.IsNullOrEmpty(eventName))
            {
                // Stores the formatted name from GetEventName, not the raw eventName template,
                // typed as a string.
                result.Add("event_name", new StatsField(GetEventName(statsId, fields), FieldType.String));
            }
            else
            {
                // With no eventName, the result has no "event_name" key at all.
                Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find event name", statsId);
            }

            // Common event fields
            foreach (string commonField in StatsManager.CommonStatsData.eventFields)
            {
                if (!result.ContainsKey(commonField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(commonField, out fieldValue))
                    {
                        result.Add(commonField, fieldValue);
                    }
                    else if (fields.TryGetValue(commonField, out fieldValue))
                    {
                        result.Add(commonField, fieldValue);
                    }
                    else
                    {
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find common event field {1}", statsId, commonField);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Event field {1} already exists", statsId, commonField);
                }
            }

            // Event fields
            foreach (string eventField in eventFields)
            {
                if (!result.ContainsKey(eventField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(eventField, out fieldValue))
                    {
                        result.Add(eventField, fieldValue);
                    }
                    else if (fields.TryGetValue(eventField, out fieldValue))
                    {
                        result.Add(eventField, fieldValue);
                    }
                    else
                    {
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find event field {1}", statsId, eventField);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Event field {1} already exists", statsId, eventField);
                }
            }

            // Event optional fields
            foreach (string eventOptionalField in eventOptionalFields)
            {
                // Unlike the required lists, there is no else branch here, so an optional name
                // found in neither dictionary is dropped without logging.
                if (!result.ContainsKey(eventOptionalField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(eventOptionalField, out fieldValue))
                    {
                        result.Add(eventOptionalField, fieldValue);
                    }
                    else if (fields.TryGetValue(eventOptionalField, out fieldValue))
                    {
                        result.Add(eventOptionalField, fieldValue);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Event field {1} already exists", statsId, eventOptionalField);
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup and duplicate rules as GetDirectFields, with a third optional pass. No event
        /// name is added here.
        /// </summary>
        public Dictionary<string, StatsField> GetFeatureFields(StatsId statsId, Dictionary<string, StatsField> fields, 
                                                               Dictionary<string, StatsField> attributes)
        {
            Dictionary<string, StatsField> result = new Dictionary<string, StatsField>();

            // Common feature fields
            foreach (string commonField in StatsManager.CommonStatsData.featureFields)
            {
                if (!result.ContainsKey(commonField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(commonField, out fieldValue))
                    {
                        result.Add(commonField, fieldValue);
                    }
                    else if (fields.TryGetValue(commonField, out fieldValue))
                    {
                        result.Add(commonField, fieldValue);
                    }
                    else
                    {
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find common feature field {1}", statsId, commonField);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Feature field {1} already exists", statsId, commonField);
                }
            }

            // Feature fields
            foreach (string featureField in featureFields)
            {
                if (!result.ContainsKey(featureField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(featureField, out fieldValue))
                    {
                        result.Add(featureField, fieldValue);
                    }
                    else if (fields.TryGetValue(featureField, out fieldValue))
                    {
                        result.Add(featureField, fieldValue);
                    }
                    else
                    {
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find feature field {1}", statsId, featureField);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Feature field {1} already exists", statsId, featureField);
                }
            }

            // Feature optional fields
            foreach (string featureOptionalField in featureOptionalFields)
            {
                if (!result.ContainsKey(featureOptionalField))
                {
                    StatsField fieldValue;
                    if (attributes.TryGetValue(featureOptionalField, out fieldValue))
                    {
                        result.Add(featureOptionalField, fieldValue);
                    }
                    else if (fields.TryGetValue(featureOptionalField, out fieldValue))
                    {
                        result.Add(featureOptionalField, fieldValue);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("[StatsDataModel] {0} - Feature field {1} already exists", statsId, featureOptionalField);
                }
            }

            return result;
        }

        // Event name can be made of predefined params
        private string GetEventName(StatsId statsId, Dictionary<string, StatsField> fields)
        {
            // With no params, eventName is returned unchanged, including any placeholder text it
            // contains.
            string result = eventName;

            if (eventNameParams != null && eventNameParams.Length > 0) 
            {
                string[] nameParams = new string[eventNameParams.Length];

                for (int i = 0; i < eventNameParams.Length; i++)
                {
                    string key = eventNameParams[i];

                    StatsField field;
                    // Looks in the static RedshiftService.Attributes rather than the attributes
                    // argument given to the public builders, then falls back to fields.
                    if (RedshiftService.Attributes.TryGetValue(key, out field))
                    {
                        nameParams[i] = field.value;
                    }
                    else if (fields.TryGetValue(key, out field))
                    {
                        nameParams[i] = field.value;
                    }
                    else
                    {
                        // The slot stays null, and string.Format writes a null argument as an
                        // empty string. For example, "spin_{0}_{1}" with the second param missing
                        // gives "spin_7_".
                        Debug.LogWarningFormat("[StatsDataModel] {0} - Can't find event name param {1}", statsId, key);
                    }
                }

                // For example, eventName "win_{0}" with eventNameParams ["slot_id"] and a slot_id
                // value of "12" gives "win_12". A placeholder index at or beyond the params count
                // throws FormatException.
                result = string.Format(eventName, nameParams);
            }

            return result;
        }
    }
}
