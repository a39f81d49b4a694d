/*
 * Builds one newline-terminated JSON record per PutRecord call and sends it asynchronously to a
 * Kinesis Firehose delivery stream through a client created from Cognito identity-pool
 * credentials. Init must run first, because PutRecord uses the client and stream name it stores.
 * Each record carries a call type, a server timestamp and a sequence id, followed by
 * caller-supplied fields. The session number and sequence counter are cached in static fields and
 * persisted through Settings, so numbering carries across launches. SetSession restarts the
 * sequence at zero whenever the session changes. Attribute setters keep typed, pre-formatted
 * values in a shared dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Globalization;
using SyneMex.ServerComs.Utils;
using SyneMex.Utils;
using AmazonUnity;
using AmazonUnity.CognitoIdentity;
using AmazonUnity.KinesisFirehose;
using AmazonUnity.KinesisFirehose.Model;
using AmazonUnity.Runtime;

namespace CYNOVIA.Stats
{
    public static class RedshiftService
    {
        #region Variables

        // Client
        private static AmazonKinesisFirehoseClient _client;

        // Data
        private static string _deliveryStreamName;
        /// <summary>
        /// -1 marks "not loaded yet"; the first property read replaces it with the persisted value.
        /// </summary>
        private static int _session = -1;
        private static int _sequence = -1;

        // Attributes
        private static Dictionary<string, StatsField> _attributes = new Dictionary<string, StatsField>();

        #endregion

        #region Properties

        /// <summary>
        /// Each write is saved at once, so a restart continues from the last stored value.
        /// </summary>
        private static int Session
        {
            get
            {
                if (_session < 0)
                {
                    _session = Settings.GetInt("session");
                }
                return _session;
            }
            set
            {
                _session = value;

                Settings.SetInt("session", value);
                Settings.Save();
            }
        }

        private static int Sequence
        {
            get
            {
                if (_sequence < 0)
                {
                    _sequence = Settings.GetInt("sequence");
                }
                return _sequence;
            }
            set
            {
                _sequence = value;

                Settings.SetInt("sequence", value);
                Settings.Save();
            }
        }

        /// <summary>
        /// Exposes the live dictionary rather than a copy, so callers see and can change every
        /// stored attribute.
        /// </summary>
        public static Dictionary<string, StatsField> Attributes
        {
            get
            {
                return _attributes;
            }
        }

        #endregion

        #region Public methods

        public static void Init(string identityPoolId, string cognitoRegion, string kinesisRegion, string deliveryStreamName)
        {
            // The HTTP transport is chosen before the client below is built.
            AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;

            // Authorize login in identity pool
            var credentials = new CognitoAWSCredentials(identityPoolId, RegionEndpoint.GetBySystemName(cognitoRegion));

            _client = new AmazonKinesisFirehoseClient(credentials, RegionEndpoint.GetBySystemName(kinesisRegion));

            // Set delivery stream name, also appended as an attribute
            _deliveryStreamName = deliveryStreamName;
            SetAttribute("stream_name", deliveryStreamName);
        }

        /// <summary>
        /// A repeated call with the current session keeps the counter. For example, with stored
        /// session 3, SetSession(4) resets the sequence to 0, and a second SetSession(4) leaves it
        /// running.
        /// </summary>
        public static void SetSession(int session)
        {
            if (Session != session)
            {
                Session = session;
                Sequence = 0;
            }

            SetAttribute("session_num", session);
        }

        #region Public methods - Attributes

        /// <summary>
        /// Every overload stores the value already formatted as text along with its type tag. The
        /// entry is written back to the dictionary, so the update holds whether StatsField is a
        /// value or a reference type.
        /// </summary>
        public static void SetAttribute(string attrName, int attrValue)
        {
            StatsField data;
            if (Attributes.TryGetValue(attrName, out data))
            {
                data.value = attrValue.ToString();
                data.type = FieldType.Int;
            }
            else
            {
                data = new StatsField(attrValue.ToString(), FieldType.Int);
            }

            Attributes[attrName] = data;
        }

        public static void SetAttribute(string attrName, long attrValue)
        {
            StatsField data;
            if (Attributes.TryGetValue(attrName, out data))
            {
                data.value = attrValue.ToString();
                data.type = FieldType.Long;
            }
            else
            {
                data = new StatsField(attrValue.ToString(), FieldType.Long);
            }

            Attributes[attrName] = data;
        }

        public static void SetAttribute(string attrName, float attrValue)
        {
            StatsField data;
            if (Attributes.TryGetValue(attrName, out data))
            {
                // Invariant culture keeps the decimal point as ".", so 1.5 is stored as 1.5 and
                // not 1,5, which would break the JSON.
                data.value = attrValue.ToString(CultureInfo.InvariantCulture);
                data.type = FieldType.Float;
            }
            else
            {
                data = new StatsField(attrValue.ToString(CultureInfo.InvariantCulture), FieldType.Float);
            }

            Attributes[attrName] = data;
        }

        public static void SetAttribute(string attrName, double attrValue)
        {
            StatsField data;
            if (Attributes.TryGetValue(attrName, out data))
            {
                data.value = attrValue.ToString(CultureInfo.InvariantCulture);
                data.type = FieldType.Double;
            }
            else
            {
                data = new StatsField(attrValue.ToString(CultureInfo.InvariantCulture), FieldType.Double);
            }

            Attributes[attrName] = data;
        }

        public static void SetAttribute(string attrName, bool attrValue)
        {
            StatsField data;
            if (Attributes.TryGetValue(attrName, out data))
            {
                // Lowercase literals are valid JSON booleans, so FormatValue can emit them
                // unquoted.
                data.value = attrValue ? "true" : "false";
                data.type = FieldType.Bool;
            }
            else
            {
                data = new StatsField(attrValue ? "true" : "false", FieldType.Bool);
            }

            Attributes[attrName] = data;
        }

        public static void SetAttribute(string attrName, string attrValue)
        {
            StatsField data;
            if (Attributes.TryGetValue(attrName, out data))
            {
                data.value = attrValue;
                data.type = FieldType.String;
            }
            else
            {
                data = new StatsField(attrValue, FieldType.String);
            }

            Attributes[attrName] = data;
        }

        #endregion

        /// <summary>
        /// For example, with call type "x", sequence 7, one direct field a=1 and empty event and
        /// feature sets, the output is {"call_type":"x","ts":"…","seq_id":7,"a":1}. The newline at
        /// the end separates records in the stream. All three dictionaries must be non-null,
        /// because their Count is read.
        /// </summary>
        public static void PutRecord(string callType, Dictionary<string, StatsField> directFields,
            Dictionary<string, StatsField> eventFields, Dictionary<string, StatsField> featureFields)
        {
            var stream = new MemoryStream();
            var streamWriter = new StreamWriter(stream);

            // Open brace
            streamWriter.Write(string.Format("{{\"call_type\":\"{0}\"", callType));

            // Add in the timestamp and sequence id
            streamWriter.Write(string.Format(",\"ts\":\"{0}\"",
                ServerTimeUtil.GetServerDateTime().ToString("yyyy-MM-ddTHH:mm:ssZ")));
            // The sequence id is written before the increment, so the first record after a session
            // change gets 0.
            streamWriter.Write(string.Format(",\"seq_id\":{0}", Sequence));
            Sequence++;

            // Field order in the output follows these calls: direct fields first, then the
            // event_data object, then the feature_data object.
            AddDirectFields(ref streamWriter, directFields);

            AddEventFields(ref streamWriter, eventFields);

            AddFeatureFields(ref streamWriter, featureFields);

            // Close brace
            streamWriter.Write("}\n");
            // Flushing pushes the buffered text into the MemoryStream before the stream is
            // attached to the request.
            streamWriter.Flush();

            var request = new PutRecordRequest()
            {
                DeliveryStreamName = _deliveryStreamName,
                Record = new Record()
                {
                    Data = stream
                }
            };

            _client.PutRecordAsync(request, OnCallback);

            streamWriter.Close();
            streamWriter.Dispose();

            stream.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Only failures are logged. A failed record is not resent, and its sequence number has
        /// already been used.
        /// </summary>
        private static void OnCallback(AmazonServiceResult<PutRecordRequest, PutRecordResponse> responseObject)
        {
            if (responseObject.Exception != null)
            {
                Debug.LogWarningFormat("[RedshiftService] Put record failed: {0}", responseObject.Exception.Message);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Each field gets a leading comma, which is valid because call_type, ts and seq_id always
        /// come before it.
        /// </summary>
        private static void AddDirectFields(ref StreamWriter streamWriter, Dictionary<string, StatsField> directFields)
        {
            if (directFields.Count > 0)
            {
                foreach (var set in directFields)
                {
                    {
                        streamWriter.Write(string.Format(",\"{0}\":{1}", set.Key, FormatValue(set.Value)));
                    }
                }
            }
        }

        private static void AddEventFields(ref StreamWriter streamWriter, Dictionary<string, StatsField> eventFields)
        {
            AddSubFields(ref streamWriter, "event_data", eventFields);
        }

        private static void AddFeatureFields(ref StreamWriter streamWriter, Dictionary<string, StatsField> featureFields)
        {
            AddSubFields(ref streamWriter, "feature_data", featureFields);
        }

        /// <summary>
        /// An empty set leaves out the whole key. Otherwise the fields are nested in an object
        /// under subName, and the first flag keeps a comma from appearing right after the opening
        /// brace.
        /// </summary>
        private static void AddSubFields(ref StreamWriter streamWriter, string subName, Dictionary<string, StatsField> fields)
        {
            // Open event list
            if (fields.Count > 0)
            {
                streamWriter.Write(string.Format(",\"{0}\":{{", subName));
                bool first = true;

                foreach (var set in fields)
                {
                    if (first)
                    {
                        streamWriter.Write(string.Format("\"{0}\":{1}", set.Key, FormatValue(set.Value)));
                        first = false;
                    }
                    else
                    {
                        streamWriter.Write(string.Format(",\"{0}\":{1}", set.Key, FormatValue(set.Value)));
                    }
                }

                // Close event list
                streamWriter.Write("}");
            }
        }

        /// <summary>
        /// Only String fields are quoted. Every other type is emitted as its stored text, so that
        /// text must already be a valid JSON literal, as the SetAttribute overloads produce.
        /// </summary>
        private static string FormatValue(StatsField data)
        {
            string value;

            if (data.type == FieldType.String)
            {
                if (string.IsNullOrEmpty(data.value))
                {
                    value = "\"\""; // empty quotes
                }
                else
                {
                    // Embedded double quotes become single quotes so they cannot close the JSON
                    // string. For example, He said "hi" is written as "He said 'hi'".
                    value = string.Format("\"{0}\"", data.value.Replace('"', '\'')).TrimEnd(' ');
                }
            }
            else
            {
                value = data.value;
            }
            return value;
        }

        #endregion Private methods
    }
}
