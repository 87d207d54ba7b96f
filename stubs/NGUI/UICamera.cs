// Stands in for NGUI's UICamera: the UI camera's component, and the UI input state the scripts read.
// The host drives UI input through it:
//   UICamera.hoveredObject = go;   the UI object under the pointer (null when the pointer is over no UI object)
//   UICamera.Click(go);            a tap on the UI object go, as NGUI delivers it: if go is active in the hierarchy and
//                                  (if it has a UIButton) that button is enabled, its UIEventTrigger.onPress and onRelease run,
//                                  then its UIButton.onClick, its UIEventListener.onClick, and "OnClick" is sent to its scripts.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	static readonly List<UICamera> s_List = new List<UICamera>();

	// The camera of the first enabled UICamera.
	public static Camera mainCamera { get { return s_List.Count > 0 ? s_List[0].GetComponent<Camera>() : null; } }

	void OnEnable() { s_List.Add(this); }
	void OnDisable() { s_List.Remove(this); }

	public static void Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
		if (trigger != null)
		{
			EventDelegate.Execute(trigger.onPress);
			EventDelegate.Execute(trigger.onRelease);
		}
		if (button != null) EventDelegate.Execute(button.onClick);
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener != null && listener.onClick != null) listener.onClick(go);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}
