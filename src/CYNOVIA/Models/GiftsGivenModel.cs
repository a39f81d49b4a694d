/*
 * Server model holding an array of given-gift entries.
 */
using CYNOVIA.DataModels;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
    public class GiftsGivenModel : BaseModel<GiftsGivenModel>
    {
        public GiftGivenDataModel[] giftIds;
    }
}
