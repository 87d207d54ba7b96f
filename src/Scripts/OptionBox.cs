/*
 * Opens a popup from a prefab under the UI Root, binds its buttons and state labels by child name,
 * and shows each setting as ON or OFF. Each toggle flips a 0/1 value in Extern.m_Config, saves it,
 * then redraws all three labels. Close also clears WorldManager's m_OptionBox.
 */
using UnityEngine;

// Settings (HUD "Setup"): sound effects, music and alarm (local push) on or off, kept in Config; the Facebook account box.
public class OptionBox : MonoBehaviour
{
	private GameObject m_BoxObj = null;
	private GameObject m_BoxBgObj = null;
	private UILabel m_SoundState = null;
	private UILabel m_MusicState = null;
	private UILabel m_AlarmState = null;

	public void InitOptionBox()
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/OptionBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		m_BoxBgObj = GameObject.Find("OptionBoxBg");
		Extern.AppearBox(m_BoxBgObj);

		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			if (button.name.Equals("SoundBtn")) EventDelegate.Add(button.onClick, new EventDelegate(ClickSound));
			if (button.name.Equals("MusicBtn")) EventDelegate.Add(button.onClick, new EventDelegate(ClickMusic));
			if (button.name.Equals("AlarmBtn")) EventDelegate.Add(button.onClick, new EventDelegate(ClickAlarm));
			if (button.name.Equals("FaceBookBtn")) EventDelegate.Add(button.onClick, new EventDelegate(ClickFaceBook));
			if (button.name.Equals("CloseBtn")) EventDelegate.Add(button.onClick, new EventDelegate(Close));
		}

		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel label in labels)
		{
			if (label.name.Equals("SoundState")) m_SoundState = label;
			if (label.name.Equals("MusicState")) m_MusicState = label;
			if (label.name.Equals("AlarmState")) m_AlarmState = label;
		}
		// UpdateState writes all three labels, so it runs only after the loop above has found
		// them.
		UpdateState();

		Extern.AddPopupList(m_BoxObj);
	}

	void UpdateState()
	{
		m_SoundState.text = Extern.m_Config.m_Sound == 1 ? "ON" : "OFF";
		m_MusicState.text = Extern.m_Config.m_Music == 1 ? "ON" : "OFF";
		m_AlarmState.text = Extern.m_Config.m_Alarm == 1 ? "ON" : "OFF";
	}

	void ClickSound()
	{
		// 1 - x turns 1 into 0 and 0 into 1; UpdateState shows any value other than 1 as OFF.
		Extern.m_Config.m_Sound = 1 - Extern.m_Config.m_Sound;
		Extern.m_Config.SaveConfig();
		UpdateState();
	}

	void ClickMusic()
	{
		Extern.m_Config.m_Music = 1 - Extern.m_Config.m_Music;
		Extern.m_Config.SaveConfig();
		// Turning music off stops the background music at once; turning it on starts the village
		// track only when Sound.BgmOn() reports false.
		if (Extern.m_Config.m_Music == 0)
		{
			Sound.BgmStop();
		}
		else if (!Sound.BgmOn())
		{
			// the village music was never started while music was off
			Sound.Play(Sound.SND.TOWN);
		}
		UpdateState();
	}

	void ClickAlarm()
	{
		Extern.m_Config.m_Alarm = 1 - Extern.m_Config.m_Alarm;
		Extern.m_Config.SaveConfig();
		UpdateState();
	}

	void ClickFaceBook()
	{
		Chief chief = WorldManager.GetPtr().m_Chief;
		Close();
		// The Facebook box gets a GameObject of its own, since Close destroys this one.
		GameObject obj = new GameObject("FaceBookBox");
		FaceBookBox box = obj.AddComponent<FaceBookBox>();
		box.InitFaceBookBox(chief.m_Lv.INT, chief.m_szName);
	}

	void Close()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
		// WorldManager's m_OptionBox is cleared so it stops pointing at this destroyed box.
		WorldManager.GetPtr().m_OptionBox = null;
	}
}
