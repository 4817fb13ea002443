using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class cameraController : MonoBehaviour
{
	private Transform Target;
	// x is the distance behind the car, y the height above it.
	private Vector2 Distance;
	public virtual void StartCam()
	{
		this.Target = GameObject.Find("Car").transform;
	}
	public virtual void SetPos(Vector2 pos)
	{
		this.Distance = pos;
	}
	public virtual void LateUpdate()
	{
		if (this.Target != null)
		{
			this.transform.position = (this.Target.position - (this.Target.forward * this.Distance.x)) + (Vector3.up * this.Distance.y);
			this.transform.LookAt(this.Target);
		}
	}
}
