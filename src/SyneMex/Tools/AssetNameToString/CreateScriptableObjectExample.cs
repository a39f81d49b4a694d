/*
 * Empty ScriptableObject that can be created from the editor's asset-creation menu.
 */
using UnityEngine;

namespace SyneMex.Tools.AssetNameToString
{
	[CreateAssetMenu(menuName = "Examples/AssetNameToString/Example Scriptable Object")]
	public class CreateScriptableObjectExample : ScriptableObject { }
}
