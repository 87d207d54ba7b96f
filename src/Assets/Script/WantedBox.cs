/*
 * Shows a popup with a message and an animated dinosaur chosen by id. InitWantedBox instantiates
 * the prefab under UI Root, animates its background in, wires the first button to Close, sets the
 * first label to WANTED_MSG and spawns Dinosaur_<id> playing fight. Closing animates out, then
 * DeleteWantedBox, reached by name, moves the camera near the hunters' hut and destroys the popup
 * and this GameObject.
 */
using UnityEngine;
using SmoothMoves;

public class WantedBox : MonoBehaviour 
{
    GameObject m_BoxObj;
    GameObject m_BoxBgObj;

    void Start()
    {

    }

    void Update()
    {

    }

    public void InitWantedBox(int id)
    {
        // 박스 애니메이션 시 부모는 UI Root
        GameObject parent_ui = GameObject.Find("UI Root");

        // 프리팹 
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/WantedBox")) as GameObject;
        m_BoxObj.transform.parent = parent_ui.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        // 스프라이트 배경 
        m_BoxBgObj = GameObject.Find("WantedBoxBg");
        Extern.AppearBox(m_BoxBgObj);

        InitButton();
        InitLabel();
        InsertBone(id);

        // 팝업이 2개 이상 겹칠 경우 처리하기 위해 등록해준다
        Extern.AddPopupList(m_BoxObj);
    }

    void DeleteWantedBox()
    {
        // 위치로 이동
        Vector3 pos = WorldManager.GetPtr().m_BuildingDic[BuildingNames.HUNTERS_HUT].m_Obj.transform.position;
        // The camera target is offset 250 units below the hut's position before it is handed to
        // the scroll camera.
        pos.y -= 250f;
        WorldManager.GetPtr().m_ScrollCamera.MoveCameraToBuildingPos(pos);

        // 팝업 리스트에서 제거 해준다.
        Extern.RemovePopupList(m_BoxObj);

        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }

    // 창 닫기 종료.. 
    void Close()
    {
        if (m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteWantedBox");
    }

    void InitButton()
    {
        // 버튼 이벤트 등록 
        UIButton child_button = m_BoxObj.GetComponentInChildren<UIButton>();

        EventDelegate ee = new EventDelegate(Close);
        EventDelegate.Add(child_button.onClick, ee);
    }

    void InitLabel()
    {
        UILabel child_label = m_BoxObj.GetComponentInChildren<UILabel>();
        child_label.text = Extern.GetMsg("WANTED_MSG");
    }

    void InsertBone(int id)
    {
        GameObject parentObj = GameObject.Find("WantedBone");

        // 본 객체 생성해준다
        GameObject dino = Instantiate(Resources.Load("Devil/Prefabs/Dinosaur/Dinosaur_" + id)) as GameObject;

        // 강제로 패스 설정 
        dino.transform.parent = parentObj.transform;
        // The prefab path comes from id (id 3 loads Dinosaur_3); it is scaled to 70 percent in x
        // and y and placed 70 units down inside WantedBone.
        dino.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
        dino.transform.localPosition = new Vector3(0f, -70f, 0f);

        // 레이어 값을 설정해줘야 제대로 된다
        dino.layer = LayerMask.NameToLayer("SMOOTH");
        BoneAnimation bone = dino.GetComponent<BoneAnimation>();
        // This class has no Update logic, so it plays no motion after this call.
        bone.Play("fight");
    }
}
