// Stands in for ex2D's exSprite (a world-space 2D sprite) and its exAtlas. The sprite draws nothing; it holds what the
// scripts set. Art is not shipped: a sprite is a placeholder of 100 x 100 units, and an atlas numbers the sprite names
// in the order they are first asked for.
using System.Collections.Generic;
using UnityEngine;

public class exAtlas
{
	public static readonly exAtlas placeholder = new exAtlas();

	readonly List<string> m_Names = new List<string>();

	public int GetIndexByName(string name)
	{
		if (!m_Names.Contains(name)) m_Names.Add(name);
		return m_Names.IndexOf(name);
	}
}

public class exSprite : MonoBehaviour
{
	public float width = 100f;
	public Color color = Color.white;
	public Camera renderCamera;
	public exAtlas atlas = exAtlas.placeholder;
	public int index;

	public void SetSprite(exAtlas newAtlas, int newIndex, bool useTextureOffset)
	{
		atlas = newAtlas;
		index = newIndex;
	}
}
