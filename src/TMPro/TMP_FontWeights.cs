/*
 * Serializable pair holding a regular and an italic TMP_FontAsset.
 */
using System;
using UnityEngine;

namespace TMPro
{
    [Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }
}
