using UnityEngine;

// A full-screen colour fade over the UI (fadeIn: from the colour to clear, else from clear to the colour),
// then the callback; the mini-games start with it.
public class FadeInOut : MonoBehaviour
{
	private const int COVER_SIZE = 4096;	// wider and higher than any screen in UI units

	private UIPanel m_Panel;
	private bool m_FadeIn;
	private float m_Time;
	private float m_Delay;
	private float m_Elapsed = 0.0f;
	private System.Action m_Callback;

	public static void StartAlphaFade(Color color, bool fadeIn, float time, float delay, System.Action callback)
	{
		GameObject obj = new GameObject("FadeInOut");
		obj.transform.parent = GameObject.Find("UI Root").transform;
		obj.transform.localScale = new Vector3(1, 1, 1);

		FadeInOut fade = obj.AddComponent<FadeInOut>();
		fade.m_Panel = obj.AddComponent<UIPanel>();
		UITexture screen = obj.AddComponent<UITexture>();
		screen.color = color;
		screen.width = COVER_SIZE;
		screen.height = COVER_SIZE;
		fade.m_FadeIn = fadeIn;
		fade.m_Time = time;
		fade.m_Delay = delay;
		fade.m_Callback = callback;
		fade.SetAlpha(0.0f);
	}

	void SetAlpha(float t)
	{
		m_Panel.alpha = m_FadeIn ? 1.0f - t : t;
	}

	void Update()
	{
		m_Elapsed += Time.deltaTime;
		float t = (m_Elapsed - m_Delay) / m_Time;
		if (t < 0.0f)
		{
			t = 0.0f;
		}
		if (t > 1.0f)
		{
			t = 1.0f;
		}
		SetAlpha(t);
		if (t >= 1.0f)
		{
			Destroy(gameObject);
			m_Callback();
		}
	}
}
