// Stand-in for UnityEngine.Animator and Animation: parameters and the state asked for are kept; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        /// <summary>The state last given to Play ("" before).</summary>
        internal string currentState = "";

        public void SetBool(string name, bool value) => m_Parameters[name] = value;
        public bool GetBool(string name) => m_Parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void Play(string stateName) => currentState = stateName ?? "";
    }

    public class Animation : Behaviour
    {
        string m_Playing;

        public bool isPlaying => m_Playing != null;

        /// <summary>Plays the default clip; it runs until Stop as no clip length is known.</summary>
        public bool Play() { m_Playing = ""; return true; }
        public bool Play(string animation) { m_Playing = animation ?? ""; return true; }
    }
}
