/*
 * When opened, shows every stored log line in one text field and copies the same text to the
 * system clipboard.
 */
using System.Text;
using UnityEngine;
using TMPro;
using CYNOVIA.Utils;
using CYNOVIA.PopupManagement;
using SyneMex.AnimationManagement;

namespace CYNOVIA.UI
{
    public class DevConsolePopup : Popup
    {
		[SerializeField] private TextMeshProUGUI _consoleText;
		[SerializeField] private Animator _animator;

		private AnimatorManager _animatorManager;
		private StringBuilder _logBuilder = new StringBuilder();

		protected override void OnResourcesLoaded()
		{
			_animatorManager = new AnimatorManager( _animator );
			_animatorManager.SetParameter( "bShow", true );

			OnViewConsole();
		}

		public void OnViewConsole()
		{
			// Lines are appended as stored, with no separator added.
			foreach ( string line in LogUtil.Log ) _logBuilder.Append( line );

			_consoleText.text = _logBuilder.ToString();
			// Each call overwrites the clipboard with the full log.
			GUIUtility.systemCopyBuffer = _consoleText.text;
			// Clearing the builder keeps the next call from repeating earlier text.
			_logBuilder.Length = 0;
		}

		public void OnCloseClick()
		{
			Destroy( gameObject );
		}
	}
}
