/*
 * Lets callers switch the ship's arrival and departure sound objects on and off independently by
 * toggling each GameObject's active state.
 */
using UnityEngine;

public class PirateShip : MonoBehaviour {

	[SerializeField] protected GameObject _sndShipArrives;

	[SerializeField] protected GameObject _sndShipLeaves;

	public void StartPirateShipArrives()
	{
		_sndShipArrives.SetActive(true);
	}

	public void StopPirateShipArrives()
	{
		_sndShipArrives.SetActive(false);
	}

	public void StartPirateShipLeaves()
	{
		_sndShipLeaves.SetActive(true);
	}

	public void StopPirateShipLeaves()
	{
		_sndShipLeaves.SetActive(false);
	}
}
