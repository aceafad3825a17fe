using System;
using System.Collections.Generic;

namespace poco
{
    /// <summary>
    /// The envelope every server reply carries: status, errors, failback and session. Each
    /// response RootObject derives from it and adds its own payload. Nested types carry
    /// Serializable so JsonUtility fills them.
    /// </summary>
    [Serializable]
    public class BaseRootObject
    {
        /// <summary>
        /// "success" when the call went through.
        /// </summary>
        public string status;
        public List<string> errors;
        public Failback failback;
        public Session session;
    }

    /// <summary>
    /// Set by the server when the token is not accepted; the game then logs the player out.
    /// </summary>
    [Serializable]
    public class Failback
    {
        public bool logout;
    }

    [Serializable]
    public class Session
    {
        public bool expired;
        public Avatar avatar;
        public Ads ads;
    }

    /// <summary>
    /// The player's current avatar with its balances after the call.
    /// </summary>
    [Serializable]
    public class Avatar
    {
        public int id;
        public int chapter_id;
        public int energy_daily;
        public int energy_premium;
        public int coins;
    }
}
