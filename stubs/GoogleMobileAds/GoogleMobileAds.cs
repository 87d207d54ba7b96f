// Stands in for the Google Mobile Ads SDK (namespace GoogleMobileAds.Api, its old event API). Ads show nothing:
// a load succeeds at once (a handler added to AdLoaded after the load is told at once), and an interstitial that is
// shown closes at once (AdClosed), so that the game's flow goes on. The log shows each load, show and release.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public abstract class Ad
	{
		protected string m_Unit;
		bool m_Loaded;
		EventHandler<EventArgs> m_AdLoaded;

		public event EventHandler<EventArgs> AdLoaded
		{
			add { m_AdLoaded += value; if (m_Loaded) value(this, EventArgs.Empty); }
			remove { m_AdLoaded -= value; }
		}

		public void LoadAd(AdRequest request)
		{
			m_Loaded = true;
			Debug.Log("AdMob: " + GetType().Name + " " + m_Unit + " loaded");
			if (m_AdLoaded != null) m_AdLoaded(this, EventArgs.Empty);
		}

		public void Destroy() { Debug.Log("AdMob: " + GetType().Name + " " + m_Unit + " released"); }
	}

	public class BannerView : Ad
	{
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { m_Unit = adUnitId; }

		public void Show() { Debug.Log("AdMob: banner " + m_Unit + " shown"); }
	}

	public class InterstitialAd : Ad
	{
		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId) { m_Unit = adUnitId; }

		public void Show()
		{
			Debug.Log("AdMob: interstitial " + m_Unit + " shown and closed");
			if (AdClosed != null) AdClosed(this, EventArgs.Empty);
		}
	}
}
