/*
 * Three indexes tying a sprite to a character and a vertex.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TMPro
{
    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }
}
