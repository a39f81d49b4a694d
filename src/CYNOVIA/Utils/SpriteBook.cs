/*
 * An asset that holds a list of sprites with a linear lookup by sprite name. The first match wins,
 * null entries are warned about and skipped, and a name with no match returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.Utils
{
    [System.Serializable]
    public class SpriteBook : ScriptableObject
    {
        public List<Sprite> spriteList = new List<Sprite>();

        public Sprite GetSpriteByName(string spriteName)
        {
            Sprite outSprite = null;

            for (int x = 0; x < spriteList.Count; x++)
            {
                outSprite = spriteList[x];

                if (outSprite == null)
                {
                    Debug.LogWarning("Found null in SpriteBook trying to find sprite " + name);
                }
                else if (outSprite.name == spriteName)
                {
                    return outSprite;
                }
            }

            return null;
        }

        public void AddSprite(Sprite sprite)
        {
            // Nothing checks for duplicates here, so a later sprite with an existing name is never
            // returned by GetSpriteByName.
            spriteList.Add(sprite);
        }
    }
}
