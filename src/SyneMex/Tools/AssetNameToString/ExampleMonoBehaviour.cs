/*
 * Three serialized string fields marked with AssetNameToString, limited to GameObject,
 * ScriptableObject or any Unity object assets.
 */
using UnityEngine;

namespace SyneMex.Tools.AssetNameToString
{
	public class ExampleMonoBehaviour : MonoBehaviour
	{
		[SerializeField, AssetNameToString(typeof(GameObject))] protected string m_prefab;
		[SerializeField, AssetNameToString(typeof(ScriptableObject))] protected string m_scriptableObject;
		[SerializeField, AssetNameToString] protected string m_anyObject;
    }
}
