// Stands in for the Unity Ads SDK 1.x (UnityEngine.Advertisements): no ad is shown; every ad reports itself watched to the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions { public Action<ShowResult> resultCallback; }

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }
		public static bool allowPrecache { get; set; }
		public static void Initialize(string appId, bool testMode) { Debug.Log("Advertisement.Initialize " + appId); }
		public static bool isReady() { return true; }
		public static void Show(string zoneId, ShowOptions options)
		{
			Debug.Log("Advertisement.Show " + zoneId + ": watched to the end");
			options?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
