/*
 * TagType uses powers of two (1, 2, 4), unlike TagUnits (0 to 2); TagAttribute holds start index,
 * length and hash.
 */
using UnityEngine;

namespace TMPro
{
    public enum TagType
    {
        None = 0,
        NumericalValue = 1,
        StringValue = 2,
        ColorValue = 4
    }

    public enum TagUnits
    {
        Pixels = 0,
        FontUnits = 1,
        Percentage = 2
    }

    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }
}
