using System;

namespace CYNOVIA.PopupManagement
{
	/// <summary>
	/// A popup shown by the <see cref="PopupManager"/>; its close listeners get the popup's name.
	/// </summary>
	public interface IPopup
	{
		void AddOnCloseListener(Action<string> listener);
		void RemoveOnCloseListener(Action<string> listener);
	}
}
