/*
 * One token slot in a selection grid. SetTokenData either fills it from a token model or, given
 * null, turns it into a disabled coming-soon slot. A click forwards the token id to the single
 * registered callback and marks the button selected. The sprite is set when resources load, but
 * only if data was already set by then.
 */
using UnityEngine;
using SyneMex.AnimationManagement;
using CYNOVIA.ProcessManagement;
using UnityEngine.UI;
using CYNOVIA.DataModels;
using System;
using CYNOVIA.Utils;
using CYNOVIA.Audio;
using TMPro;

public class TokenButton : ManagedMonoBehaviour
{
	public Image selectedImage;
	public Image tokenImage;
	public TMP_Text tokenNameLabel;
	public Button buyButton;
    public AnimatorParameter randomParameter;
	public GameObject[] specialBanners;
    public GameObject content;
    public GameObject comingSoon;
    public GameObject fxPanel;
	
	private TokenDataModel _tdm;
	private bool _isSelected;
	/// <summary>
	/// Starts as purchased, so the buy button stays hidden until SetTokenData says otherwise.
	/// </summary>
	private bool _isPurchased = true;
	private Action<int> _onClickCallback;

    public void SetTokenData(TokenDataModel tdm, bool purchased)
    {               
        _tdm = tdm;
        _isPurchased = purchased;

        if (_tdm != null)
        {
            comingSoon.SetActive(false);
            content.SetActive(true);
            fxPanel.SetActive(true);
            tokenNameLabel.SetText(_tdm.name.ToUpper());

            GameObject bannerObj = null;
            // The banner index matches the token type; with type 2, only specialBanners[2] shows,
            // and a type past the array's end shows none.
            for (int i = 0; i < specialBanners.Length; ++i)
            {
                bannerObj = specialBanners[i];
                if (bannerObj != null)
                {
                    if (tdm.type == i)
                        bannerObj.SetActive(true);
                    else
                        bannerObj.SetActive(false);
                }
            }

            //Hide the buy button if we've already purchased this token
            buyButton.gameObject.SetActive(!_isPurchased);
        }
        else
        {
            //If tokenDataModel == null, we need to show that the button is a 'coming soon'

            comingSoon.SetActive(true);
            fxPanel.SetActive(false);
            content.SetActive(false);
            
            // Disabling the Button ignores clicks; the name label is cleared only when a Button
            // exists.
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.enabled = false;
                tokenNameLabel.SetText(string.Empty);
            }
        }
	}
	public int GetTokenId()
	{
		// Throws if no token data is set, as on a coming-soon slot.
		return _tdm.id;
	}

	public void RegisterForOnClickCallback(Action<int> callback)
	{
		// Replaces any earlier callback instead of adding to it.
		_onClickCallback = callback;
	}

	public void ClearOnClickCallback()
	{
		_onClickCallback = null;
	}

	public void OnTokenSelected()
	{
		if(_tdm != null)
		{
			// Without a callback the click returns early, so the button is not selected and no
			// sound plays.
			if (_onClickCallback != null)
			{
				_onClickCallback(_tdm.id);
			}
			else
			{
				return;
			}
			
			SetIsSelected (true);
            SoundManager.PlayFromSoundBank("buttonclick");
		}
	}
	
	public void OnBuyButtonClicked()
	{
        SoundManager.PlayFromSoundBank("buttonclick");
	}

	public void SetIsSelected(bool isSelected)
	{
		_isSelected = isSelected;
		UpdateSelectedDisplay();
	}

	protected override void OnResourcesLoaded()
	{
        if (_tdm != null)
            tokenImage.sprite = _resourceManager.GetSprite("TokensSpriteBook", _tdm.asset);
	}

	private void UpdateSelectedDisplay()
	{
		if (_isSelected)
		{
			selectedImage.gameObject.SetActive(true);
		}
		else
		{

			selectedImage.gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		_onClickCallback = null;
		_tdm = null;
	}
}
