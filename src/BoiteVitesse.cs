/*
 * Each frame, shows the car's gear counted from one in this object's TextMesh, but only once
 * StartBoite has found the object named Car.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class BoiteVitesse : MonoBehaviour
{
	private CarControl CarScript;
	public virtual void StartBoite()
	{
		this.CarScript = (CarControl)GameObject.Find("Car").GetComponent(typeof(CarControl));
	}
	public virtual void Update()
	{
		if (this.CarScript != null)
		{
			((TextMesh)this.GetComponent(typeof(TextMesh))).text = (this.CarScript.CurrentGear + 1).ToString();
		}
	}
}
