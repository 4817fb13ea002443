/*
 * When the object named Car enters, the arch hides itself and sends Spotted to LevelManager.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class Arche : MonoBehaviour
{
	public virtual void OnTriggerEnter(Collider other)
	{
		if (other.name == "Car")
		{
			this.gameObject.SetActive(false);
			GameObject.Find("LevelManager").SendMessage("Spotted");
		}
	}
}
