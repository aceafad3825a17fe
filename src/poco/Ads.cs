/*
 * Serializable holder of three ad flags: intertistial, banner and native.
 */
using System;
namespace poco
{
    [Serializable]
    public class Ads
    {
        public bool intertistial;
        public bool banner;
        public bool native;
    }
}
