using UnityEngine;

public class ResourceWarehouse : Building
{
    void Start()
    {

    }

    void Update()
    {
        if (UICamera.hoveredObject != null) return;
        if (ClickBuilding())
        {
			ChoiceAction();
		}
    }

    /// <summary>
    /// 초기화
    /// </summary>    
    public void Init(GameObject parent, int id)
    {
        InitBuilding(id);

        m_Obj.transform.parent = parent.transform;
    }

    /// <summary>
    /// 기본 대화창 생성
    /// </summary>
    void ChoiceAction()
    {
        CreateInven();
    }

    /// <summary>
    /// 창고 꽉참 확인 : 인벤 업데이트 될 때 체크해야 한다.
    /// </summary>
    public void CheckInvenPercent()
    {
        CheckFullMark();
    }
}
