/*
 * A Button that logs its trackId to the Unity console on each click, then runs the normal Button
 * click handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[System.Serializable]
public class SmartButton : Button, IPointerClickHandler
{
	[SerializeField]
	public string trackId = "DEFAULT_ID";

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		Debug.Log("Clicked " + trackId);
		base.OnPointerClick(eventData);
	}
}
