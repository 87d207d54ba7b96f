using UnityEngine;

// The bonfire (BONEFIRE): where idle workers wait and bring their harvest; it has no box of its own.
public class BoneFire : Building
{
	public void Init(GameObject parent, int id)
	{
		InitBuilding(id);
		m_Obj.transform.parent = parent.transform;
	}
}
