/*
 * An editor-made asset that holds dialog characters and scenes, with lookups by scene position and
 * by character id. Each scene is a list of lines. Each line names a left and a right character,
 * each with a state, plus its text.
 */
using UnityEngine;

namespace CYNOVIA.UI
{
    [CreateAssetMenu(menuName = "Dialog/ScriptData", fileName = "DialogScriptData")]
    [System.Serializable]
    public class DialogScriptData : ScriptableObject
    {
        [System.Serializable]
        public class DialogCharacter
        {
            public DialogCharacterId CharacterId;
            public string CharacterName;
            public string SpriteName;
        }

        [System.Serializable]
        public class DialogLine
        {
            public DialogCharacterId LeftCharacterId;
            public DialogCharacterState LeftCharacterState;

            public DialogCharacterId RightCharacterId;
            public DialogCharacterState RightCharacterState;

            public string LineText;
        }

        [System.Serializable]
        public class DialogScene
        {
            public int SceneId;
            public DialogLine[] Lines;
            public bool ReturnToLobby;
        }

        /// <summary>
        /// Unchanged is the first value, 0, which is the default for an unset field.
        /// </summary>
        public enum DialogCharacterId
        {
            Unchanged,
            MrMonopoly,
            CityCouncilwoman,
            OttoTheLandscaper,
            HandymanDan
        }

        public enum DialogCharacterState
        {
            Unchanged,
            Exit,
            Enter,
            Foreground,
            Background
        }

        [SerializeField]
        protected DialogCharacter[] dialogCharacters;

        [SerializeField]
        protected DialogScene[] dialogScenes;

        /// <summary>
        /// The index is a position in the array, not a SceneId. Any index outside 0 to Length-1
        /// returns null instead of throwing.
        /// </summary>
        public DialogScene GetDialogScene(int sceneIndex)
        {
            if (sceneIndex >= 0 && sceneIndex < dialogScenes.Length)
            {
                return dialogScenes[sceneIndex];
            }

            return null;
        }

        /// <summary>
        /// Returns the sprite of the first entry with a matching id, so later duplicates are never
        /// reached. Returns null if no entry matches.
        /// </summary>
        public string GetCharacterSprite(DialogCharacterId character)
        {
            for (int i = 0; i < dialogCharacters.Length; ++i)
            {
                if (dialogCharacters[i].CharacterId == character)
                {
                    return dialogCharacters[i].SpriteName;
                }
            }

            return null;
        }
    }
}
