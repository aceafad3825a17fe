// Stand-in for UnityEngine.ParticleSystem: play state kept (a system plays while its object is active); no particles are made.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing = true;   // play-on-awake, as authored systems are
        bool m_EmissionEnabled = true;

        public bool isPlaying => m_Playing && gameObject != null && gameObject.activeInHierarchy;

        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;

        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled
            {
                get => m_System.m_EmissionEnabled;
                set => m_System.m_EmissionEnabled = value;
            }
        }
    }
}
