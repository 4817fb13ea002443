/*
 * Starts and stops two sound sources set from outside: one for crashes, and one for braking, which
 * StopBrake can cut short.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class AudioManager : MonoBehaviour
{
	public AudioSource CrashAudio;
	public AudioSource BrakeAudio;
	public virtual void Crash()
	{
		this.CrashAudio.Play();
	}
	public virtual void BrakeSound()
	{
		this.BrakeAudio.Play();
	}
	public virtual void StopBrake()
	{
		this.BrakeAudio.Stop();
	}
}
