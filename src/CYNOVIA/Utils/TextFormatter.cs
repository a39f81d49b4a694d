using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Text formatter for text objects.
	/// </summary>
	[System.Serializable]
	public class TextFormatter : StringFormatter
	{
		[SerializeField]
		public Text m_text;

		/// <summary>
		/// Set the format arguments, and update text label.
		/// </summary>
		/// <param name="a_args">Format arguments.</param>
		public virtual void SetText(params object[] a_args)
		{
			m_text.text = Format(a_args);
		}
	}
}
