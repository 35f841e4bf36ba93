// Stand-in for UnityEngine.ParticleSystem and its nested types (Unity engine): keeps play state, module settings and the particles it is given; nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool _playing;
        MinMaxGradient _colorOverLifetime = new Gradient();
        readonly List<Sprite> _sheetSprites = new List<Sprite>();
        readonly List<Particle> _particles = new List<Particle>();

        public bool isPlaying => _playing;
        public void Play() => _playing = true;
        public void Stop() => _playing = false;

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            _particles.AddRange(new ArraySegment<Particle>(particles, 0, Math.Min(size, particles.Length)));
        }

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        // Modules are views on their system: setters write back into it, like Unity's.
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxGradient color { get => _ps._colorOverLifetime; set => _ps._colorOverLifetime = value; }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem _ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { _ps = ps; }
            /// <summary>
            /// Slots up to index are added as null, unlike Unity, whose SetSprite only replaces a
            /// sprite slot that already exists.
            /// </summary>
            public void SetSprite(int index, Sprite sprite)
            {
                while (_ps._sheetSprites.Count <= index) _ps._sheetSprites.Add(null);
                _ps._sheetSprites[index] = sprite;
            }
        }

        public struct MinMaxGradient
        {
            public Gradient gradient { get; set; }
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }
    }
}
