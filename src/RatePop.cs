/*
 * Shows its first child as a popup and keeps a link; Rate opens that link and then hides the
 * popup, as Later does.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class RatePop : MonoBehaviour
{
	private string url;
	public virtual void rateplease(string url)
	{
		this.url = url;
		this.transform.GetChild(0).gameObject.SetActive(true);
	}
	public virtual void Rate()
	{
		Application.OpenURL(this.url);
		this.Later();
	}
	public virtual void Later()
	{
		this.transform.GetChild(0).gameObject.SetActive(false);
	}
}
