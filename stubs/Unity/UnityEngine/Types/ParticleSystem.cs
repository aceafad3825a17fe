// Stand-in for UnityEngine.ParticleSystem: play state kept (a system plays while its object is active); no particles are made.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing = true;   // play-on-awake, as authored systems are
        bool m_EmissionEnabled = true;

        public void Play() => m_Playing = true;
    }
}
