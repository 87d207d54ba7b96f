/*
 * Shows a speed-up popup under the UI root and wires up its buttons. InitSpeedUpBox must run
 * first: it hooks the cancel button to closing and both OK buttons to ClickOk, then CheckShowBtn
 * picks which OK button is visible.
 */
using UnityEngine;

public class SpeedUpBox : MonoBehaviour {

	private	GameObject			m_BoxObj;		
	
	private	GameObject			m_BoxBgObj;	

	private	GameObject			m_ok;	

	private	GameObject			m_ok1;	
	
	private float UICameraSize = 1f;

    void Start () {
	
	}
	
	void Update () {
	
	}

	private void DeleteSpeedUpBox()
	{
		Destroy(m_BoxObj);	
		// Removes the instantiated prefab and also the object holding this script.
		Destroy(this.gameObject);
	}

	public void InitSpeedUpBox()
	{
		GameObject uiObj = GameObject.Find("UI Root");
		this.UICameraSize = uiObj.transform.Find("Camera").GetComponent<Camera>().orthographicSize;
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/SpeedUpBox")) as GameObject;
		m_BoxObj.transform.parent	= uiObj.transform;
		// A camera size of 1.5, for example, scales the popup to 1.5.
		m_BoxObj.transform.localScale = new Vector3 (1, 1, 1)*UICameraSize;

		m_BoxBgObj = GameObject.Find("SpeedUpBg");	
		Extern.AppearBox(m_BoxBgObj);
		UIButton[] components = m_BoxObj.GetComponentsInChildren<UIButton>();
		
		foreach (UIButton cmp in components) {
			if(cmp.name.Equals("CancelBtn")){
				EventDelegate onClick = new EventDelegate(DeleteSpeedUpBox);
				EventDelegate.Add(cmp.onClick, onClick);
			}else if(cmp.name.Equals("OkBtn") || cmp.name.Equals("OkBtn1")){
                if (cmp.name.Equals("OkBtn"))
                {
                    m_ok = cmp.transform.gameObject;
                }
                else
                {
                    m_ok1 = cmp.transform.gameObject;
                }
                EventDelegate onClick = new EventDelegate(this.ClickOk);
				EventDelegate.Add(cmp.onClick, onClick);
			}
		}
		// Relies on the loop above having found both OkBtn and OkBtn1.
		CheckShowBtn ();
    }

    private void CheckShowBtn()
    {
        if (Extern.m_huntSpeedUpFinishTime == 0)
        {
            m_ok.SetActive(true);
            m_ok1.SetActive(false);
        }
        else
        {
            // A finish time of 1000 at time 1200 gives -200, so the speed-up has ended and OkBtn
            // shows again.
            if ((Extern.m_huntSpeedUpFinishTime - Extern.GetCurTimeStamp()) <= 0)
            {
                m_ok.SetActive(true);
                m_ok1.SetActive(false);
            }
            else
            {
                m_ok.SetActive(false);
                m_ok1.SetActive(true);
            }
        }
    }


    void ClickOk()
    {
        TTAdHolder.Instance.PlayHorizontalAD(delegate {
            WorldManager.GetPtr().SendSpeedUpPacket();
        });

        // Closes at once, without waiting for the ad callback.
        DeleteSpeedUpBox();
	}
}
