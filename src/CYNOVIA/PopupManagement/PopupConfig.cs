/*
 * Pairs PopupData with extra popup arguments; params lets callers list them inline, giving an
 * empty array when none are passed.
 */
using UnityEngine;

namespace CYNOVIA.PopupManagement
{
	public class PopupConfig 
	{
		private PopupData _popupData;
		private object[] _popupParams;

		public PopupConfig(PopupData popupData, params object[] popupParams)
		{
			_popupData = popupData;
			_popupParams = popupParams;
		}

		public PopupData Data
		{
			get{ return _popupData; }
		}

		public object[] Params
		{
			get{ return _popupParams; }
		}
	}
}
