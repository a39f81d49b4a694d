// Stand-in for TextMesh Pro's text components (TMPro: TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown, TMP_FontAsset) (engine stand-in; Unity cannot run here).
// The project's own TMPro files in src/TMPro stay the project's; these are only the components it uses, holding their values.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField]
		private string _text = string.Empty;
		[SerializeField]
		private int _maxVisibleCharacters = 99999;

		public virtual string text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; }
		}

		public int maxVisibleCharacters
		{
			get { return _maxVisibleCharacters; }
			set { _maxVisibleCharacters = value; }
		}

		public void SetText(string text)
		{
			this.text = text;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : InputField
	{
	}

	public class TMP_Dropdown : Dropdown
	{
	}
}
