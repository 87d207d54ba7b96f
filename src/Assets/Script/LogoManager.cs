using UnityEngine;

public class LogoManager : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		if (Network.USE_ADMOB == true)
		{
				Extern.m_objAdmob = new GameObject("Admob");
				DontDestroyOnLoad(Extern.m_objAdmob);
				AdmobManager admob = Extern.m_objAdmob.AddComponent (typeof(AdmobManager)) as AdmobManager;
				admob.Init(false);
		}
	}
	void Start () {
		Invoke ("GoTitle", 3f);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	private void GoTitle()
	{
		Application.LoadLevel ("Title");
	}
}
