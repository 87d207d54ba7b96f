/*
 * Moves a GameObject along a quadratic Bezier curve from start, pulled toward control, to end,
 * shrinking it as it goes. InitBezier sets the curve and the per-frame step; Update advances the
 * curve parameter until it reaches 1, then destroys both objects 0.1 seconds later.
 */
using UnityEngine;

public class Bezier : MonoBehaviour {
	
	private Vector2 m_Start;
	private Vector2 m_Control;
	private Vector2 m_End;
	
	private float m_Time;
	private float m_Gap;
	
	private GameObject m_Obj;
	private bool m_EndBezier;

	private const float ACCELERATION = 0.0f;
	private float m_Acceleration;
	
	// Use this for initialization
	void Start () {}

	// Update is called once per frame
	void Update () {
		
		if(m_EndBezier == true)
			return;
		
		// With a gap of 0.05 the curve ends after about 20 frames; ACCELERATION is 0, so the step
		// never grows.
		m_Time += (m_Gap + m_Acceleration);
		m_Acceleration += ACCELERATION;
		if(m_Time >= 1.0f)
		{
			m_Time = 1.0f;
			DoneBezierCurve();
		}
		else
		{
			Vector2 pos = BezierCurve(m_Time);
			if(m_Obj != null)
			{
				m_Obj.transform.localPosition = new Vector3 (pos.x, pos.y, 0.0f);
				// Scale falls from 1 at t=0 toward 0.6 at t=1; at t=0.5 it is 0.8.
				float size = 1.0f - (m_Time / 2.5f);
				m_Obj.transform.localScale = new Vector3 (size, size, 0.0f);
			}
		}
	}

	public void InitBezier(GameObject obj, Vector2 start, Vector2 control, Vector2 end, float gap)
	{
		m_EndBezier = false;
		m_Start = start;
		m_Control = control;
		m_End = end;
		m_Gap = gap;
		m_Obj = obj;
		m_Acceleration = ACCELERATION;
	}

	Vector2 BezierCurve(float t)
	{
		return (1.0f - t) * (1.0f - t) * m_Start + 2.0f * t * (1.0f - t) * m_Control + t * t * m_End;
	}
	private void DoneBezierCurve()
	{
		m_EndBezier = true;
		// Invoke finds the method by this string, so renaming DesstroyBezier breaks it.
		Invoke ("DesstroyBezier", 0.1f);
	}

	void DesstroyBezier()
	{
		Destroy(m_Obj);
		Destroy (this.gameObject);
	}
}
