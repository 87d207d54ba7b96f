// Stands in for SmoothMoves' BoneAnimation (bone-animated 2D characters): plays a named clip once for its length on the
// frame loop, and records swapped bone textures in `swappedTextures` (bone name -> texture now shown) for inspection.
// As SmoothMoves, it comes with Unity's Animation component, which holds a state (speed, length) per clip; art is not
// shipped, so a clip that has no length yet gets CLIP_LENGTH seconds when first asked for or played. The clips that loop
// (the art's wrap mode) are named in `loops`, which a prefab may set ("BoneAnimation loops=move,wait").
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
	public class BoneAnimation : MonoBehaviour
	{
		public const float CLIP_LENGTH = 1f;

		public Dictionary<string, string> swappedTextures = new Dictionary<string, string>();
		public string loops = string.Empty;
		string m_Clip;
		float m_Time, m_Length;
		bool m_Playing;

		Animation Clips
		{
			get
			{
				Animation clips = GetComponent<Animation>();
				return clips != null ? clips : gameObject.AddComponent<Animation>();
			}
		}

		// the Animation comes with the BoneAnimation, so that scripts can read `animation[clip]` before any clip plays
		void Awake() { _ = Clips; }

		public AnimationState this[string clipName]
		{
			get
			{
				AnimationState state = Clips[clipName];
				if (state.length == 0f) state.length = CLIP_LENGTH;
				return state;
			}
		}

		public bool isPlaying { get { return m_Playing; } }

		public bool IsPlaying(string clipName) { return m_Playing && m_Clip == clipName; }

		public void Play(string clipName)
		{
			m_Clip = clipName;
			m_Time = 0f;
			m_Length = this[clipName].length / this[clipName].speed;
			m_Playing = true;
		}

		// Plays the last clip again (nothing when none has played).
		public void Play() { if (m_Clip != null) Play(m_Clip); }

		public void Stop() { m_Playing = false; }

		public void SwapBoneTexture(string boneName, string originalAtlas, string originalTexture, string newAtlas, string newTexture)
		{
			swappedTextures[boneName] = newTexture;
		}

		public void RestoreBoneTexture(string boneName) { swappedTextures.Remove(boneName); }

		void Update()
		{
			if (!m_Playing) return;
			m_Time += Time.deltaTime;
			if (m_Time < m_Length) return;
			m_Time = 0f;
			m_Playing = Array.IndexOf(loops.Split(','), m_Clip) >= 0;	// a looping clip starts again
		}
	}
}
