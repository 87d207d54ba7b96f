/*
 * Reveals a string one character at a time. SetOrgString starts a run with a 0.05 s interval, and
 * SetTime can change it. Update lengthens the visible prefix each interval, revealing a whole [..]
 * tag in one step. GetTypingString returns that prefix and is the only place the done flag is set.
 */
using UnityEngine;

public class TypingString : MonoBehaviour
{
	const float SPEED = 0.05f;
	
	//----[member variable]
	string m_OrgStr;
	int m_Len;
	float m_DeltaTime;
	bool m_IsDoneTyping = false;
	
	float m_TypingTime;
	
	//----[member function]
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
 
		if (true == m_IsDoneTyping)
			return;
		
		m_DeltaTime += Time.deltaTime;
		if (m_DeltaTime >= m_TypingTime)
		{
			m_DeltaTime = 0f;
			m_Len++;

			// m_Len runs one past the length before typing counts as done. For "ab", ticks give 1,
			// 2, then 3, and only at 3 does GetTypingString set the flag.
			if (m_OrgStr.Length <= m_Len)
			{
				return;
			}
			
			// 태그 처리
			if ("[" == m_OrgStr.Substring(m_Len - 1, 1))
			{
				while (true)
				{
					m_Len++;
					
					if ("]" == m_OrgStr.Substring(m_Len - 1, 1))
						break;
				}
			}
		}
	}
	
	public void DeleteTypingString()
	{
		Destroy(gameObject);
	}
	
	public void SetTime(float time)
	{
		m_TypingTime = time;
	}

	public void SetOrgString(string str)
	{
		m_IsDoneTyping = false;
		m_OrgStr = str;
		m_Len = 0;
		m_TypingTime = SPEED;
	}
	
	public string GetTypingString()
	{
		string result_str = null;
		
		if (m_OrgStr.Length >= m_Len)
		{
			result_str = m_OrgStr.Substring(0, m_Len);
		}
		else
		{
			// Reached only once m_Len exceeds the length, after which Update stops advancing.
			m_IsDoneTyping = true;
			result_str = m_OrgStr;
		}
		
		return result_str;
	}
	
	public bool IsDoneTyping()
	{
		return m_IsDoneTyping;
	}
	
	public void SetDoneTyping()
	{
		// Shows the full text at once; the done flag still waits for one more Update tick to push
		// m_Len past the length.
		m_Len = m_OrgStr.Length;
	}
}
