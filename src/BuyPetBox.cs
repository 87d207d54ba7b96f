/*
 * Builds a pet purchase popup from a prefab under "UI Root", fills its children by matching their
 * names, and wires its close and buy buttons. InitBuyPetBox must run first, because every other
 * method reads the box object, background, panel and pet ID it stores. Closing passes this object
 * and the name DeleteBuyPetBox to Extern.DisAppearBox, while buying deletes the popup at once and
 * then sends the request through the owning PetBox. Both paths set the parent panel's alpha back
 * to 1.
 */
using UnityEngine;

public class BuyPetBox : MonoBehaviour {


    /// <summary>
    /// Kept so BuyPet can send the purchase request for m_PetID through it.
    /// </summary>
    private PetBox m_PetBox;
    private int m_PetID;
    
    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    private UIPanel m_ParentPanel;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void InitBuyPetBox(PetBox box, UIPanel panel, int id, bool buy)
    {
        m_PetBox = box;
        m_ParentPanel = panel;
        m_PetID = id;

        GameObject root = GameObject.Find("UI Root");

        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BuyPetBox")) as GameObject;

        m_BoxObj.transform.parent = root.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        // Found by name across the whole scene, not under m_BoxObj; if it is not found, Close does
        // nothing.
        m_BoxBgObj = GameObject.Find("BuyPetBoxBg");

        Extern.AppearBox(m_BoxBgObj);

        // The same pet record feeds both the labels and the textures below.
        Pets pet = Extern.m_Parse.GetPet(id);

        LocalizationImg();
        InitButton(buy);
        InitLabel(pet);
        InitTexture(pet);

        // Registered here and removed again in DeleteBuyPetBox.
        Extern.AddPopupList(m_BoxObj);
    }

    void LocalizationImg()
    {
        UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();

        foreach (UISprite spr in sprite)
        {
            if(spr.name.Equals("BoxTitle"))
            {
               // The current language code is appended, so each language needs its own sprite.
               spr.spriteName = "title_info_"+Extern.GetLanguage();
            }
            if (spr.name.Equals("TimeSpr"))
            {
                spr.spriteName = "pet_time_" + Extern.GetLanguage();
            }
        }
    }
    void InitButton(bool buy)
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach (UIButton btn in buttons)
        {
            if (btn.name.Equals("CloseBtn"))
            {
                EventDelegate ed = new EventDelegate(Close);
                EventDelegate.Add(btn.onClick, ed);
            }

            if (btn.name.Equals("BuyBtn"))
            {
                // 구매할 수 없을 경우 버튼 비활성화
                if (buy)
                {
                    EventDelegate ed = new EventDelegate(BuyPet);
                    EventDelegate.Add(btn.onClick, ed);
                }
                else
                {
                    btn.isEnabled = false;
                }
            }
        }
    }

    void InitLabel(Pets pet)
    {
        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            if (label.name.Equals("labelExplain"))
            {
                label.text = pet.Comment;
            }
            if (label.name.Equals("PetName"))
            {
                label.text = pet.Name;
            }
            if (label.name.Equals("labelTime"))
            {
                label.text = Extern.GetStringTime(pet.Gifttime);
            }
            if (label.name.Equals("labelDia"))
            {
                // The label's enclosing button gets a sprite matching the shown currency.
                UIButton parentBtn = label.GetComponentInParent<UIButton>();
                // A nonzero diamond price wins, so gold shows only when SaleDia is 0; for example,
                // SaleDia 0 and SaleGold 500 shows "x500" on the gold button.
                if(pet.SaleDia != 0)
                {
                    parentBtn.normalSprite = "btn_recruit_diamond_" + Extern.GetLanguage();
                    label.text = "x" + pet.SaleDia;
                }
                else
                {
                    parentBtn.normalSprite = "btn_recruit_gold_" + Extern.GetLanguage();
                    label.text = "x" + pet.SaleGold;
                }
            }
        }
    }

    void InitTexture(Pets pet)
    {
        UITexture[] textures = m_BoxObj.GetComponentsInChildren<UITexture>();

        foreach (UITexture tex in textures)
        {
            if (tex.name.Equals("PetIcon"))
            {
                // For example, pet No 3 loads "Devil/Textures/PetIcon/pet_3".
                Extern.ChangeUITextures(tex, "Devil/Textures/PetIcon/pet_" + pet.No, 1f);
            }
            if (tex.name.Equals("EggIcon"))
            {
                Extern.ChangeUITextures(tex, "Devil/Textures/PetIcon/egg_" + pet.GiftType, 1f);
            }
        }
    }

    /// <summary>
    /// Unregisters the popup before destroying both the popup and this component's own game object.
    /// </summary>
    void DeleteBuyPetBox()
    {
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);        
        Destroy(this.gameObject);
    }

    void Close()
    {
        // Without the background object, the press is ignored and the popup stays open.
        if (m_BoxBgObj)
        {
            m_ParentPanel.alpha = 1f;
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteBuyPetBox");
        }
    }

    void BuyPet()
    {
        // Removes the popup at once, with no disappear effect, before the packet is sent.
        DeleteBuyPetBox();
        m_ParentPanel.alpha = 1f;
        m_PetBox.SendPetBuyPacket(m_PetID);
    }

}
