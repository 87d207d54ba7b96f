// Stands in for NGUI's widgets and controls: UIRect/UIWidget (colour, alpha, depth, size), UILabel, UISprite (with
// UIAtlas/UISpriteData), UITexture, UIPanel, UIProgressBar, UIInput, UIButton. They draw nothing; they hold what the
// scripts set. Art is not shipped, so every atlas sprite is a placeholder of NGUI's default widget size.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	// the nearest UIRect above this one
	public UIRect parent
	{
		get { return transform.parent != null ? transform.parent.GetComponentInParent<UIRect>() : null; }
	}
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;

	public override float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISpriteData
{
	public string name;
	public int width = 100;
	public int height = 100;
}

public class UIAtlas
{
	public static readonly UIAtlas placeholder = new UIAtlas();

	public UISpriteData GetSprite(string name) { return new UISpriteData { name = name }; }
}

public class UISprite : UIWidget
{
	public string spriteName;
	public UIAtlas atlas = UIAtlas.placeholder;

	public UISpriteData GetAtlasSprite() { return atlas.GetSprite(spriteName); }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	float m_Alpha = 1f;
	public int depth;

	public override float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }

	public void Refresh() { }
}

public class UIProgressBar : MonoBehaviour
{
	float m_Value;

	public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
}

public class UIInput : MonoBehaviour
{
	UILabel m_Label;
	string m_Value = "";
	public int characterLimit;

	// The label that shows the text: the first UILabel at or under the input, as NGUI finds it when none is assigned.
	public UILabel label
	{
		get
		{
			if (m_Label == null) m_Label = GetComponentInChildren<UILabel>();
			return m_Label;
		}
	}

	public string value
	{
		get { return m_Value; }
		set
		{
			m_Value = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
			if (label != null) label.text = m_Value;
		}
	}
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	bool m_IsEnabled = true;
	string m_NormalSprite;

	public bool isEnabled { get { return enabled && m_IsEnabled; } set { m_IsEnabled = value; } }

	// The sprite shown in the normal state: NGUI puts it on the button's own UISprite.
	public string normalSprite
	{
		get { return m_NormalSprite; }
		set
		{
			m_NormalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null) sprite.spriteName = value;
		}
	}
}
