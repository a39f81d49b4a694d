/*
 * Shows one spout effect object at a time. Each Play method hides whichever object was last shown,
 * shows its own and records it; Awake seeds the single spout as the last shown.
 */
using UnityEngine;

public class FancyFountainSounds : MonoBehaviour {

	[SerializeField] protected GameObject _singleSpout;

	[SerializeField] protected GameObject _allSpouts;

	[SerializeField] protected GameObject _arcSpouts;

	GameObject _lastPlayed;

	public void Awake()
	{
		// The single spout keeps its scene active state until a Play call changes it.
		_lastPlayed = _singleSpout;
	}

	public void PlaySingleSpout()
	{
		_lastPlayed.SetActive(false);
		_singleSpout.SetActive(true);
		_lastPlayed = _singleSpout;
	}

	public void PlayAllSpouts()
	{
		_lastPlayed.SetActive(false);
		_allSpouts.SetActive(true);
		_lastPlayed = _allSpouts;
	}

	public void PlayArcSpouts()
	{
		_lastPlayed.SetActive(false);
		_arcSpouts.SetActive(true);
		_lastPlayed = _arcSpouts;
	}

}
