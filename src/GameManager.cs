using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class GameManager : MonoBehaviour
{
	public static int currentLevel = 1;
	public static bool isEasy = true;
	public static string GameUrl = "market://details?id=com.example.carparking";
	public static int NombreLevel = 3;
	public static string levelToLoad;
	// One entry a level, plus one for the slot a win at the last level unlocks: "0" locked, "1"
	// unlocked, then up to "4" for the stars won.
	public static string[] levelStars = new string[] { "1", "0", "0", "0" };
	// The best time of each level in seconds; 0 means no time yet.
	public static int[] levelTimes = new int[4];
	public static void saveProgress()
	{
		for (int i = 0; i < GameManager.levelStars.Length; i++)
		{
			PlayerPrefs.SetString("levelStars" + i, GameManager.levelStars[i]);
			PlayerPrefs.SetInt("levelTimes" + i, GameManager.levelTimes[i]);
		}
		PlayerPrefs.Save();
	}
	public static void AdCache()
	{
		AdNetwork.CacheInterstitial();
	}
	public static void ShowAd(string st)
	{
		AdNetwork.ShowInterstitial(st);
	}
	public static void LogPage(string page)
	{
		Analytics.LogPage(page);
	}
}
