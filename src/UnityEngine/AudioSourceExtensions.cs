/*
 * Fades an AudioSource to silence over a given duration in a coroutine run on the given
 * MonoBehaviour, then stops it and restores its starting volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Welsano;
using Welsano.Audio;
namespace UnityEngine
{

    public static class AudioSourceExtensions
    {
        public static void FadeOut(this AudioSource a, MonoBehaviour mbParent, float duration)
        {
            mbParent.StartCoroutine(FadeOutCore(a, duration));
        }

        static IEnumerator FadeOutCore(
            AudioSource a, float duration)
        {
            float startVolume = a.volume;

            while (a.volume > 0)
            {
                // Example: a start volume of 0.8 and a duration of 2 lower it by 0.4 per second of
                // frame time.
                a.volume -= startVolume * Time.deltaTime / duration;

                yield return new WaitForEndOfFrame();
            }

            a.Stop();
            a.volume = startVolume;
        }
    }
}
