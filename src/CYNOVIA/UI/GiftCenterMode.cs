/*
 * Three gift center modes; GIFTS is 0 and thus the default.
 */
namespace CYNOVIA.UI
{
    public enum GiftCenterMode
    {
        GIFTS,
        INCOME,
        INVITES
    }
}
