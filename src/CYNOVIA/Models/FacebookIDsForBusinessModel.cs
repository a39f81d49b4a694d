/*
 * Server model holding one page of ID entries together with its paging data.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using UnityEngine;

namespace CYNOVIA.Models
{
    public class FacebookIDsForBusinessModel : BaseModel<FacebookIDsForBusinessModel>
    {
        public FacebookIDsForBusinessDataModel[] data;
        public FacebookPagingDataModel paging;
    }
}
