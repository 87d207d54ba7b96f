/*
 * Manages one bottom banner and one interstitial through the Google Mobile Ads SDK, and does
 * nothing when Network.USE_ADMOB is false. Init(true) builds the banner, which shows itself once
 * it loads. Init(false) loads an interstitial that ShowFullBanner can show only after its load
 * event has fired. Closing the interstitial destroys it so that a later Init(false) can load a new
 * one, and it can also start a pet-game fever.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdmobManager : MonoBehaviour
{
    public const int BottomBanner = 0;
    public const int FullBanner = 1;

    private bool m_IsPetGame = false;

    private BannerView bannerView;
    private InterstitialAd interstitial;

    /// <summary>
    /// Set by the interstitial's load event and cleared each time a new interstitial starts
    /// loading; ShowFullBanner needs it to be true.
    /// </summary>
    private bool m_LoadDoneFullBanner = false;

    public void Init(bool IsBanner)
    {
        if (Network.USE_ADMOB == false)
        {
            return;
        }

        string FullKey = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
        string FooterKey = "ca-app-pub-XXXXXXXXXXXXXXXX/YYYYYYYYYY";

        if (IsBanner)
        {              
            bannerView = new BannerView(FooterKey, AdSize.SmartBanner, AdPosition.Bottom);
            AdRequest request = new AdRequest.Builder().Build();
            bannerView.LoadAd(request);
            bannerView.AdLoaded += HandleAdLoaded_Banner;
        }
        else
        {
            // Only one interstitial exists at a time; closing or releasing it nulls the field, and
            // that lets the next call load again.
            if (interstitial != null)
            {
                return;
            }

            m_LoadDoneFullBanner = false;
            interstitial = new InterstitialAd(FullKey);
            AdRequest request = new AdRequest.Builder().Build();
            interstitial.LoadAd(request);
            interstitial.AdClosed += HandleAdClosed;
            interstitial.AdLoaded += HandleAdLoaded_Full;
        }

        // Init resets this flag, so SetPetGame(true) must come after Init to affect the next
        // close.
        m_IsPetGame = false;
    }

    public void SetPetGame(bool State)
    {
        m_IsPetGame = State;
    }



    private void HandleAdLoaded_Banner(object sender, System.EventArgs e)
    {
        if (bannerView == null)
            return;

        bannerView.Show();
    }

    private void HandleAdLoaded_Full(object sender, System.EventArgs e)
    {
        if (interstitial == null)
            return;

        m_LoadDoneFullBanner = true;
    }

    public bool ShowFullBanner()
    {
        // The null check also covers the flag staying true after a close or Release; the return
        // value tells the caller whether an ad was shown.
        if(m_LoadDoneFullBanner == true && interstitial != null)
        {
            interstitial.Show();
            return true;
        }

        return false;
    }

    public void Release()
    {
        if (interstitial == null)
            return;

        interstitial.Destroy();
        interstitial = null;
    }

    private void HandleAdClosed(object sender, System.EventArgs e)
    {
        if (interstitial == null)
            return;

        interstitial.Destroy();
        interstitial = null;

        

        if (m_IsPetGame)
        {
            PetTrainningGameManager.GetPtr().StartAdmobFever();
        }
    }

    public void BannerStop()
    {
        if (bannerView == null)
            return;

        bannerView.Destroy();
        bannerView = null;
    }
}
