// Stand-in for the engine (UnityEngine.dll): the legacy particle API and gradients.
// Only the members the plug-in calls, written from its callers; not the engine's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a list of particles in world space. Each frame after LateUpdate the engine ages them
    /// by Time.deltaTime, drops those whose lifetime ran out, moves the rest by their velocity and,
    /// while playing, emits emissionRate particles per second.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
            public float size { get; set; }
            public float rotation { get; set; }
            public Color32 color { get; set; }
            public float randomValue { get; set; }
        }

        internal const int MaxParticles = 1000;
        readonly List<Particle> particles = new List<Particle>();
        float emitDebt;

        public ParticleSystem() { emissionRate = 10f; startLifetime = 5f; startSize = 1f; isPlaying = true; }

        public float emissionRate { get; set; }
        public float startLifetime { get; set; }
        public float startSize { get; set; }
        public bool isPlaying { get; private set; }
        public int particleCount { get { return particles.Count; } }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Emitted particles in this stub start at the transform's position with zero velocity,
        /// rotation and random value, the start lifetime and size, and plain white colour. Unity
        /// instead gives each new particle the system's start speed, colour and rotation, places
        /// and aims it by the emission shape, and sets a random value.
        /// </summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < MaxParticles; i++)
            {
                Particle p = new Particle();
                p.position = transform.position;
                p.lifetime = p.startLifetime = startLifetime;
                p.size = startSize;
                p.color = new Color32(255, 255, 255, 255);
                particles.Add(p);
            }
        }
        public int GetParticles(Particle[] array)
        {
            int n = Math.Min(array.Length, particles.Count);
            particles.CopyTo(0, array, 0, n);
            return n;
        }
        public void SetParticles(Particle[] array, int size)
        {
            particles.Clear();
            for (int i = 0; i < size; i++) particles.Add(array[i]);
        }

        internal void Simulate(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.lifetime -= dt;
                if (p.lifetime <= 0f) { particles.RemoveAt(i); continue; }
                p.position += p.velocity * dt;
                particles[i] = p;
            }
            if (!isPlaying) { emitDebt = 0; return; }
            emitDebt += emissionRate * dt;
            int n = (int)emitDebt;
            emitDebt -= n;
            Emit(n);
        }
    }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public Mesh mesh { get; set; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Blends linearly between its keys; before the first key and after the last the end key holds.</summary>
    public sealed class Gradient
    {
        GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(this.colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(this.alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            Color c = colorKeys[colorKeys.Length - 1].color;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                if (time > colorKeys[i].time) continue;
                c = i == 0 ? colorKeys[0].color : Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, Fraction(colorKeys[i - 1].time, colorKeys[i].time, time));
                break;
            }
            float a = alphaKeys[alphaKeys.Length - 1].alpha;
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                if (time > alphaKeys[i].time) continue;
                a = i == 0 ? alphaKeys[0].alpha : Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, Fraction(alphaKeys[i - 1].time, alphaKeys[i].time, time));
                break;
            }
            c.a = a;
            return c;
        }

        static float Fraction(float t0, float t1, float t) { return t1 > t0 ? (t - t0) / (t1 - t0) : 1f; }
    }
}
