namespace CYNOVIA.Stores
{
    //Store types, is on server side refered as storeId but for client is storeType
    public static class StoreTypes
    {
        public const string BUY_COINS = "buy_coins";
        public const string SALE_COINS = "sale_coins";
        public const string FLASH_SALE = "flash_sale";
        public const string OUT_OF_COINS = "out_of_coins";
        public const string ONE_ITEM = "hot_offer";

        public const string GAMIFIED_ONE_ITEM = "gamified_one_item";
        public const string STARTER_PACK = "starter_pack";
    }
}
