using System;
using System.Collections.Generic;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class RequestDataModel
    {
        public string requestName;
        public string requestEndpoint;
        public string[] requiredFields;
        public string[] optionalFields;

        ///<summary>
        ///Determines whether the specified fields is valid for this request model. This makes sure we have all the required
        ///fields and only the required fields and optional fields.
        ///</summary>
        public bool CheckFields(Dictionary<string, string> fields)
        {
            bool retVal = true;
            int reqCount = 0;

            //for every entry in the field dictionary
            foreach (KeyValuePair<string, string> field in fields)
            {
                //if the key is part of the required fields, update req count
                if (Array.Exists(requiredFields, element => element == field.Key))
                {
                    reqCount += 1;
                }
                //but if the key isn't part of the optional fields, it's a bad request
                else if (!Array.Exists(optionalFields, element => element == field.Key))
                {
                    retVal = false;
                    break;
                }
            }

            //if we don't have all required fields then it's a bad request
            if (reqCount != requiredFields.Length)
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
