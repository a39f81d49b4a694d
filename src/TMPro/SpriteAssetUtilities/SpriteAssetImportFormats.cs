/*
 * Sprite asset import formats: None (0, the default) or TexturePacker (1).
 */
using UnityEngine;

namespace TMPro.SpriteAssetUtilities
{
    public enum SpriteAssetImportFormats
    {
        None = 0,
        TexturePacker = 1
    }
}
