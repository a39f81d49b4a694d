/*
 * Server model holding one page of uncollected gift entries together with its paging data.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using UnityEngine;

namespace CYNOVIA.Models
{
    public class FacebookUncollectedGiftsModel : BaseModel<FacebookUncollectedGiftsModel>
    {
        public FacebookUncollectedGiftDataModel[] data;
        public FacebookPagingDataModel paging;
    }
}
