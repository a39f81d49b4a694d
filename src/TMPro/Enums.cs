using System;


namespace TMPro
{
    public enum _HorizontalAlignmentOptions
    {
        Left        = 0x1,
        Center      = 0x2,
        Right       = 0x4,
        Justified   = 0x8,
        Flush       = 0x10,
        /// <summary>
        /// Centered geometry independent of line content.
        /// </summary>
        Geometry    = 0x20
    }


    public enum _VerticalAlignmentOptions
    {
        Top         = 0x100,
        Middle      = 0x200,
        Bottom      = 0x400,
        Baseline    = 0x800,
        /// <summary>
        /// Middle of geometry, computed as (Ascender + Descender) / 2.
        /// </summary>
        Geometry    = 0x1000,
        /// <summary>
        /// Middle of CapHeight.
        /// </summary>
        Capline   = 0x2000
    }


    public enum CaretPosition
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    public enum MaskingTypes
    {
        MaskOff = 0,
        MaskHard = 1,
        MaskSoft = 2
    }


    public enum MaskingOffsetMode
    {
        Percentage = 0,
        Pixel = 1
    }

    public enum TMP_TextElementType
    {
        Character,
        Sprite
    }



    public enum TextRenderFlags
    {
        DontRender = 0x0,
        Render = 0xFF
    }

    public enum VertexSortingOrder
    {
        /// <summary>
        /// The default geometry sort order of rendering geometry from the first to the last character in the text string.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// The alternate geometry sort order of rendering geometry from the last to first character in the text string.
        /// </summary>
        Reverse = 1
    }



    public enum TextureMappingOptions
    {
        /// <summary>
        /// Option to have the SRC texture mapped across each Character.
        /// </summary>
        Character = 0,
        /// <summary>
        /// Option to have the SRC texture mapped across each Line.
        /// </summary>
        Line = 1,
        /// <summary>
        /// Option to have the SRC texture mapped across the full extent of the text object.
        /// </summary>
        Paragraph = 2,
        /// <summary>
        /// Option to have the src texture mapped across the full extent of the Match Aspect of the mesh.
        /// </summary>
        MatchAspect = 3
    }


    public struct XML_TagAttribute
    {
        /// <summary>
        /// Tags are recognized by there hashcode values.
        /// </summary>
        public int nameHashCode;
        /// <summary>
        /// The type of the TA values. Numerical, String or Color.
        /// </summary>
        public TagType valueType;
        public int valueStartIndex;
        public int valueLength;
        public int valueHashCode;
    }
}
