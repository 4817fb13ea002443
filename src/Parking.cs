/*
 * The parking zone: once StartParking arms it, the object named Car entering it sends Win to
 * LevelManager.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class Parking : MonoBehaviour
{
	private bool isArmed;
	public virtual void StartParking()
	{
		this.isArmed = true;
	}
	public virtual void OnTriggerEnter(Collider other)
	{
		if (this.isArmed && (other.name == "Car"))
		{
			GameObject.Find("LevelManager").SendMessage("Win");
		}
	}
}
