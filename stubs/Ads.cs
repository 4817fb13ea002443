// Stand-in for the ad network and the analytics service that GameManager hands on to. These
// services are not rebuilt: each request is recorded and logged.
using System.Collections.Generic;
using UnityEngine;

public static class AdNetwork
{
    public static readonly List<string> Requests = new List<string>();

    public static void CacheInterstitial() => Record("cache interstitial");

    public static void ShowInterstitial(string location) => Record("show interstitial " + location);

    static void Record(string request)
    {
        Requests.Add(request);
        Debug.Log("[ads] " + request);
    }
}

public static class Analytics
{
    public static readonly List<string> Pages = new List<string>();

    public static void LogPage(string page)
    {
        Pages.Add(page);
        Debug.Log("[analytics] page " + page);
    }
}
