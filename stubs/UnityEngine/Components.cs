// Stands in for Unity's art and sound components and assets (Unity 4). Art and sound are not shipped, so these only hold
// what the code sets: renderers (enabled, sorting layer), a blank sprite, lights, animations, particle emitters, a silent audio source,
// blank textures and text assets (text and bytes).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Renderer : Behaviour { public string sortingLayerName = "Default"; }
	public class SpriteRenderer : Renderer { public Sprite sprite = new Sprite(); }
	public class TrailRenderer : Renderer { public float time = 5f; }
	public class Sprite : Object { public Rect rect; }
	public class Light : Behaviour { }

	// the legacy Animation component: a state (speed, length) per clip name, made when first asked for
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		public AnimationState this[string name]
		{
			get
			{
				if (!m_States.TryGetValue(name, out AnimationState state)) m_States[name] = state = new AnimationState();
				return state;
			}
		}
	}
	public class AnimationState { public float speed = 1f, length; }
	public class ParticleEmitter : Component { }

	// a silent clip: nothing ever plays
	public class AudioSource : Behaviour
	{
		public void Play() { }
		public void Pause() { }
		public void Stop() { }
		public bool isPlaying { get { return false; } }
	}

	public class Texture : Object
	{
		public int width { get; set; } = 128;
		public int height { get; set; } = 128;
	}
	public class Texture2D : Texture { }

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public override string ToString() { return text; }
	}
}
