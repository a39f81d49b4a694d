/*
 * Turns the assigned theSound object on or off; theSound must be set before either call.
 */
using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;
using UnityEngine;

public class SoundTrigger : MonoBehaviour
{
	public GameObject theSound;

	public void StartSound()
	{
		theSound.SetActive(true);
	}

	public void StopSound()
	{
		theSound.SetActive(false);
	}
}
