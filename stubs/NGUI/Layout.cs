// Stands in for NGUI's UIGrid (lays its active children out in one row, in order, one cell apart) and
// UIScrollView (the scrolled view: the host never drags it, so it is always at its start and ResetPosition has nothing to undo).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	const float CELL = 200f;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf) list.Add(child);
		}
		return list;
	}

	public void Reposition()
	{
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
			list[i].localPosition = new Vector3(i * CELL, 0f, list[i].localPosition.z);
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Custom }

	public Movement movement;
	public Vector2 customMovement;
	public bool disableDragIfFits;

	/// <summary>
	/// Empty in this stub, unlike NGUI, which returns the view to its start.
	/// </summary>
	public void ResetPosition() { }
}
