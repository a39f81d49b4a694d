/*
 * unknown is -1, so facebook is 0 and thus the default value.
 */
namespace CYNOVIA.Utils
{
    public enum Platform
    {
        unknown = -1,
        facebook,
        android,
        iOS
    }
}
