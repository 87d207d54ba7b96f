// Stands in for NGUI's tweens: UITweener and TweenPosition, TweenScale, TweenAlpha. An enabled tween waits `delay`,
// then moves its value from `from` to `to` over `duration` on the frame loop (Time.deltaTime), shaped by `method` and
// `animationCurve`; at the end it disables itself and sends `callWhenFinished` to `eventReceiver` (NGUI's legacy event).
// A tween starts with from = to = the object's current value, so one that no script sets up leaves its object still.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseInOut }
	public enum Style { Once }

	public Method method;
	public Style style;
	public AnimationCurve animationCurve;
	public float delay;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;
	float m_Elapsed;

	protected void Update()
	{
		m_Elapsed += Time.deltaTime;
		if (m_Elapsed < delay) return;
		float factor = duration > 0f ? Mathf.Clamp01((m_Elapsed - delay) / duration) : 1f;
		Sample(factor);
		if (factor < 1f) return;
		enabled = false;
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	public void ResetToBeginning()
	{
		m_Elapsed = 0f;
		Sample(0f);
	}

	public void PlayForward() { enabled = true; }

	void Sample(float factor)
	{
		if (method == Method.EaseInOut) factor = factor * factor * (3f - 2f * factor);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor);
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	void Awake() { from = to = transform.localPosition; }

	protected override void OnUpdate(float factor) { transform.localPosition = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
	public Vector3 from, to;

	void Awake() { from = to = transform.localScale; }

	protected override void OnUpdate(float factor) { transform.localScale = from * (1f - factor) + to * factor; }
}

public class TweenAlpha : UITweener
{
	public float from, to;

	void Awake()
	{
		UIRect rect = GetComponent<UIRect>();
		from = to = rect != null ? rect.alpha : 1f;
	}

	protected override void OnUpdate(float factor)
	{
		UIRect rect = GetComponent<UIRect>();
		if (rect != null) rect.alpha = from * (1f - factor) + to * factor;
	}
}
