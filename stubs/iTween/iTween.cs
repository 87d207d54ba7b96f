// Stands in for iTween: MoveTo (world position) and ScaleTo (local scale) run as an iTween component on the target.
// Arguments (iTween.Hash or a Hashtable; keys in any case): x, y, z (the axes not given keep their value) or path
// (Vector3[] gone through in order), time (s, default 1), delay, easetype (EaseType or its name), looptype (pingPong:
// back and forth until stopped), oncomplete sent to oncompletetarget (default the target) with oncompleteparams.
// A new tween of the same kind on an object replaces the running one when it starts (iTween's conflict check), so that
// a tween launched again every frame still moves; Stop(go) ends all of go's tweens.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutCubic, spring }
	public enum LoopType { pingPong }

	Hashtable m_Args;
	bool m_Scale;
	Vector3[] m_Points;
	float m_Elapsed;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, false); }

	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, true); }

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) tween.End();
	}

	static void Launch(GameObject target, Hashtable args, bool scale)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.m_Scale = scale;
		tween.m_Args = new Hashtable();
		foreach (DictionaryEntry e in args) tween.m_Args[((string)e.Key).ToLowerInvariant()] = e.Value;
	}

	void End()
	{
		enabled = false;
		Destroy(this);
	}

	float Number(string key, float fallback) { return m_Args.Contains(key) ? Convert.ToSingle(m_Args[key]) : fallback; }

	Vector3 Current
	{
		get { return m_Scale ? transform.localScale : transform.position; }
		set { if (m_Scale) transform.localScale = value; else transform.position = value; }
	}

	void Begin()
	{
		foreach (iTween old in GetComponents<iTween>())
			if (old != this && old.m_Scale == m_Scale && old.m_Points != null) old.End();
		if (m_Args.Contains("path")) { m_Points = (Vector3[])((Vector3[])m_Args["path"]).Clone(); return; }
		Vector3 from = Current;
		m_Points = new[] { from, new Vector3(Number("x", from.x), Number("y", from.y), Number("z", from.z)) };
	}

	// Linear, or for any other ease a curve that slows into the end point.
	float Ease(float t)
	{
		object ease = m_Args["easetype"];
		bool linear = ease == null || (ease is EaseType ? (EaseType)ease : (EaseType)Enum.Parse(typeof(EaseType), (string)ease)) == EaseType.linear;
		return linear ? t : 1f - (1f - t) * (1f - t) * (1f - t);
	}

	void Update()
	{
		m_Elapsed += Time.deltaTime;
		float delay = Number("delay", 0f), time = Number("time", 1f);
		if (m_Elapsed < delay) return;
		if (m_Points == null) Begin();
		float t = time > 0f ? Mathf.Clamp01((m_Elapsed - delay) / time) : 1f;
		float s = Ease(t) * (m_Points.Length - 1);
		int i = Mathf.Min((int)s, m_Points.Length - 2);
		Current = m_Points[i] + (m_Points[i + 1] - m_Points[i]) * (s - i);
		if (t < 1f) return;
		if (m_Args["looptype"] is LoopType)
		{
			Array.Reverse(m_Points);
			m_Elapsed = delay;
			return;
		}
		End();
		if (m_Args.Contains("oncomplete"))
		{
			GameObject receiver = m_Args.Contains("oncompletetarget") ? (GameObject)m_Args["oncompletetarget"] : gameObject;
			receiver.SendMessage((string)m_Args["oncomplete"], m_Args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		}
	}
}
