// Stand-in for UnityEngine's built-in components: colliders, camera, canvas, sprites, animator and audio (nothing is drawn or heard).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Behaviour { }

	public static class Physics2D
	{
		// No physics runs: the colliders of active objects whose position lies within the radius.
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			return Host.SceneObjects().Where(g => g.activeInHierarchy)
				.SelectMany(g => g.components.OfType<Collider2D>())
				.Where(c => c.enabled && Vector3.Distance(new Vector3(point.x, point.y, 0), new Vector3(c.transform.position.x, c.transform.position.y, 0)) <= radius)
				.ToArray();
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Unlike Unity, which needs the camera enabled, this ignores the Camera's enabled flag.
		/// </summary>
		public static Camera main
		{
			get { return Host.SceneObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
		}
	}

	public class Canvas : Behaviour { }

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	public class Sprite : Object { }

	public class SpriteRenderer : Component
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Animator : Behaviour
	{
		public readonly List<string> triggers = new List<string>();

		public void SetTrigger(string name) { triggers.Add(name); }
	}

	public class AudioClip : Object
	{
		public AudioClip(string name, float length) { this.name = name; this.length = length; }

		public float length { get; private set; }
	}

	/// <summary>Plays for its clip's length of simulated time; one-shots are recorded.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		/// <summary>
		/// Stored only: unlike Unity, pitch does not shorten or lengthen how long isPlaying stays
		/// true.
		/// </summary>
		public float pitch = 1;
		public readonly List<AudioClip> oneShots = new List<AudioClip>();
		public readonly List<float> oneShotVolumes = new List<float>();
		bool playing;
		double startedAt;

		public bool isPlaying { get { return playing && clip != null && Host.now - startedAt < clip.length; } }

		public void Play()
		{
			playing = true;
			startedAt = Host.now;
		}

		public void Pause() { playing = false; }

		public void Stop() { playing = false; }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			oneShots.Add(clip);
			oneShotVolumes.Add(volumeScale);
		}
	}
}
