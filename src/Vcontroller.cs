using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class Vcontroller : MonoBehaviour
{
	public float vx;
	public float vy;
	public int brake;
	private bool isOn;
	public virtual void StartController()
	{
		this.isOn = true;
	}
	public virtual void Update()
	{
		if (this.isOn)
		{
			this.vy = Input.GetAxis("Vertical");
			// CarControl negates vx again, so the right arrow turns the wheels right.
			this.vx = -Input.GetAxis("Horizontal");
			this.brake = Input.GetKey(KeyCode.Space) ? 1 : 0;
		}
	}
}
