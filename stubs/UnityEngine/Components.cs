// Stand-in for the Unity engine: plain records of what the engine would draw or play.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();

        public float orthographicSize { get; set; } = 5;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => _properties[name] = value;

        public Color GetColor(string name) => _properties.TryGetValue(name, out var value) ? (Color)value : default;

        public void SetFloat(string name, float value) => _properties[name] = value;

        public float GetFloat(string name) => _properties.TryGetValue(name, out var value) ? (float)value : 0;
    }

    public class SpriteRenderer : Component
    {
        public Vector2 size { get; set; }
    }

    public class Animator : Component
    {
        /// <summary>Stand-in only: the last trigger set, for the example and the tests to read.</summary>
        public string lastTrigger { get; private set; }

        public void SetTrigger(string name) => lastTrigger = name;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class TrailRenderer : Component
    {
        public Gradient colorGradient { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; } = "";
    }
}
