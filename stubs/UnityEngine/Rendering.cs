// Stand-in for Unity's engine: assets, renderers, camera, colliders and particles as plain state (headless, nothing drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public sealed class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>Nothing is rendered, so the pixels read stay black.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public sealed class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Any name gives a new shader here, while Unity's Shader.Find returns null when no shader
        /// of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        Material() { }
        public Material(Shader shader) { name = shader?.name; }
        /// <summary>Nothing is drawn, so the color goes nowhere.</summary>
        public void SetColor(string name, Color value) { }
    }

    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        /// <summary>Draws nothing.</summary>
        public void Render() { }
    }

    public class Collider2D : Behaviour { }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    /// <summary>Plays for Duration seconds of game time from Play (or from becoming active); no particles.</summary>
    public sealed class ParticleSystem : Component
    {
        const float Duration = 5f;
        bool emissionEnabled = true;
        [NonSerialized] bool playing;
        [NonSerialized] double startTime;

        public EmissionModule emission => new EmissionModule(this);

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) { ps.playing = true; ps.startTime = Time.now; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.playing = false;
        }

        public void Clear(bool withChildren = true) { }

        /// <summary>
        /// A system here counts as alive only for five seconds after Play and stops at once on
        /// Stop; in Unity a looping system, the default, stays alive while playing, and a stopped
        /// one stays alive while its particles last.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(ps => ps.playing && Time.now - ps.startTime < Duration);

        internal override void OnActivate() => Play(false);
        internal override void OnDeactivate() => playing = false;

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }
    }
}
