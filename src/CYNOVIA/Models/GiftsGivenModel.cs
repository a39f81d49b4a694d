using CYNOVIA.DataModels;
using SyneMex.ServerComs.Models;
using MC.Enums;

namespace CYNOVIA.Models
{
    public class GiftsGivenModel : BaseModel<GiftsGivenModel>
    {
        public GiftGivenDataModel[] giftIds;
    }
}
