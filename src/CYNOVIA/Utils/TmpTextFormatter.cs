using UnityEngine;
using TMPro; // using TextMesh Pro

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Text formatter for TextMesh Pro text objects.
	/// </summary>
	[System.Serializable]
	public class TmpTextFormatter : StringFormatter
	{
		#region Properties
		[SerializeField]
		protected TextMeshProUGUI m_text;

		public TextMeshProUGUI Text
		{
			get { return m_text; }
			set { m_text = value; }
		}
		#endregion

		/// <summary>
		/// Set the format arguments, and update text label.
		/// </summary>
		/// <param name="a_args">Format arguments.</param>
		public virtual void SetText(params object[] a_args)
		{
			if (m_text != null)
			{
				m_text.text = Format(a_args);
			}
		}
	}
}
