/*
 * Per-page record of first and last character indexes plus ascender, baseline and descender.
 */
using UnityEngine;


namespace TMPro
{
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }
}
