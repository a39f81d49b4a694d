/*
 * Plain serializable record of a token's id, type, name, asset, cost and package id, with no
 * behaviour.
 */
using System;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class TokenDataModel
    {
        public int id;
        public int type;
        public string name;
        public string asset;
        public int cost;
        public int packageId;
    }
}
