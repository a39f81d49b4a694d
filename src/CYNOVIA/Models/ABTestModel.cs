/*
 * Holds server-deserialized A/B test settings, with one data model per tested feature, marked
 * Serializable.
 */
using System;
using CYNOVIA.DataModels;
using Newtonsoft.Json;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.Models
{
    [Serializable]
    public class ABTestModel : BaseModel<ABTestModel>
    {
        public AutoPopOOCLogicDataModel autoPopOOCLogic;
        public CustomerServerFlow customerServiceFlow;
        public DisableFacebookConnectDataModel disableFacebookConnect;
        public FriendImageLoaderDataModel friendImageLoader;
    }
}
