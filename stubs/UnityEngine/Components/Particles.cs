// Stand-in for UnityEngine.ParticleSystem (with its EmissionModule, MinMaxCurve and Particle), the legacy
// ParticleEmitter/ParticleAnimator/ParticleRenderer and ParticleSystemRenderer (Unity engine particles).
// No particle is simulated: settings are kept, and a system "plays" for its start delay, duration and particle
// lifetime (forever when looping), measured on Time.time.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { constantMin = constantMax = constant; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem ps) { m_System = ps; }
            public MinMaxCurve rate { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float lifetime { get; set; }
        }

        internal MinMaxCurve m_Rate = new MinMaxCurve(10f);
        Particle[] m_Particles = new Particle[0];
        bool m_Playing, m_Paused;
        float m_Start, m_Time;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float gravityModifier { get; set; }
        public bool enableEmission { get; set; } = true;
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public float time
        {
            get { return m_Playing && !m_Paused ? m_Time + (Time.time - m_Start) : m_Time; }
            set { m_Time = value; m_Start = Time.time; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (loop || time < startDelay + duration + startLifetime) return true;
                m_Playing = false; m_Time = 0f;
                return false;
            }
        }

        void ForEach(bool withChildren, Action<ParticleSystem> f)
        {
            if (withChildren && gameObject != null)
                foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) f(p);
            else f(this);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            ForEach(withChildren, p =>
            {
                if (!p.m_Paused) p.m_Time = 0f;
                p.m_Start = Time.time; p.m_Playing = true; p.m_Paused = false;
            });
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { ForEach(withChildren, p => { p.m_Playing = false; p.m_Paused = false; p.m_Time = 0f; }); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { ForEach(withChildren, p => p.m_Particles = new Particle[0]); }
        // Moves the system's clock on by t seconds (from 0 when restart) and leaves it paused there, as Unity does.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            ForEach(withChildren, p =>
            {
                p.m_Time = (restart ? 0f : p.time) + t; p.m_Start = Time.time; p.m_Playing = true; p.m_Paused = true;
            });
        }
        /// <summary>
        /// The particles are only stored here; in Unity the array becomes the system's live
        /// particles, which then go on moving and ageing.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
            size = Math.Max(0, Math.Min(size, particles == null ? 0 : particles.Length));
            var kept = new Particle[size];
            if (size > 0) Array.Copy(particles, kept, size);
            m_Particles = kept;
        }
    }

    /// <summary>
    /// Has no members of its own here; Unity's ParticleSystemRenderer also carries settings such as
    /// renderMode.
    /// </summary>
    public class ParticleSystemRenderer : Renderer { }

    // Legacy particles.
    public class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
        public float minSize { get; set; } = 0.1f;
        public float maxSize { get; set; } = 0.1f;
        public Vector3 worldVelocity { get; set; }
        public Vector3 localVelocity { get; set; }
        public Vector3 rndVelocity { get; set; }
    }

    public class ParticleAnimator : Component
    {
        public Vector3 force { get; set; }
        public Vector3 rndForce { get; set; }
    }

    public class ParticleRenderer : Renderer { }
}
