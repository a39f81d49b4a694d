/*
 * Fills one reward row with a name, a description and an icon sprite that the caller has already
 * resolved.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using CYNOVIA.DataModels;
using CYNOVIA.Utils;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.UI
{
	public class QuestRewardItemView : ManagedMonoBehaviour
	{
		[SerializeField] protected TextMeshProUGUI _rewardName;
		[SerializeField] protected TextMeshProUGUI _rewardDescription;
		[SerializeField] protected Image _rewardImage;
		[SerializeField] protected StringFormatter _quantityFormat;

		public void DisplayData(RewardDataModel rewardData, Sprite rewardSprite)
		{
			if(rewardData.internalName != null && rewardData.internalName.Length > 0)
			{
				_rewardName.SetText(rewardData.internalName);
			}

			// The description takes the first case that applies: the reward's own text, then the
			// formatted quantity, and otherwise an empty string. An empty or null name leaves
			// whatever title text the row already had.
			if(rewardData.text != null && rewardData.text.Length > 0)
			{
				_rewardDescription.text = rewardData.text;
			}
			else if(rewardData.quantity > 0)
			{
				_rewardDescription.SetText(_quantityFormat.Format(rewardData.quantity));
			}
			else
			{
				_rewardDescription.text = string.Empty;
			}

			_rewardImage.sprite = rewardSprite;
		}
	}
}
