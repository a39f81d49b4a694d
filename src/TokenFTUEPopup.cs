/*
 * Tutorial popup that announces the player's token. SetPopupParams sets the name and keeps the
 * sprite name, and OnResourcesLoaded applies the sprite before starting the show animation. When
 * the celebration animation ends, it raises playerTokenUpdated and destroys its own game object.
 */
using UnityEngine;
using CYNOVIA.PopupManagement;
using CYNOVIA.DataModels;
using UnityEngine.UI;
using TMPro;
using SyneMex.AnimationManagement;
using SyneMex.Events;

public class TokenFTUEPopup : Popup 
{
	#region

	[SerializeField]
	protected TMP_Text tokenName;
	
	[SerializeField]
	protected Image tokenImage;

	[SerializeField]
	protected Animator _animator;

	#endregion

	#region Private

	private AnimatorManager _animatorManager;
	private string _spriteName;

	#endregion

	#region Popup overrides

	protected override void OnPopupEnable ()
	{
		_animatorManager = new AnimatorManager(_animator);
	}

	protected override void SetPopupParams (object[] paramList)
	{
		TokenDataModel tdm = (TokenDataModel)paramList[0];
		
		_spriteName = tdm.asset;
		
		tokenName.SetText(tdm.name);
	}
	
	protected override void OnResourcesLoaded ()
	{	
		tokenImage.sprite = _resourceManager.GetSprite("TokensSpriteBook", _spriteName);
		
		_animatorManager.SetParameter("bShow", true);
	}

	#endregion

	#region Events

	public void OnCelebrationAnimationComplete()
	{
		EventManager.TriggerEvent ("playerTokenUpdated");

		GameObject.Destroy (this.gameObject);
	}

	#endregion
}
