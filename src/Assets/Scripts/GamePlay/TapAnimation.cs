using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.GamePlay
{
    /// <summary>
    /// Looping hand hint that bobs between two heights while the hand image and its label are
    /// visible.
    /// </summary>
    public class TapAnimation : MonoBehaviour
    {
        public static TapAnimation instance;

        [SerializeField]
        RectTransform rectHand1;

        [SerializeField]
        Text handText;

        [SerializeField]
        Image handMe;

        Sequence mySequence;

        void Awake()
        {
            instance = this;
            // Starts hidden, and a later EnableDisableObject(true) is what begins the animation.
            EnableDisableObject(false);
        }

        public void EnableDisableObject(bool value)
        {
            handMe.gameObject.SetActive(value);
            handText.gameObject.SetActive(value);

            if (value)
            {
                StartAnim();
            }
            else
            {
                StopAnim();
            }
        }

        public void StartAnim()
        {
            // Kills any running loop first so two sequences never drive the same RectTransform.
            StopAnim();

            rectHand1 = handMe.GetComponent<RectTransform>();

            mySequence = DOTween.Sequence();
            // Moves to y 162 then back to y 182, 0.7 s each, so one bounce takes 1.4 s;
            // SetLoops(-1) repeats it until stopped.
            mySequence.Append(rectHand1.DOAnchorPosY(162, 0.7f, false).SetEase(Ease.InOutQuart));
            mySequence.Append(rectHand1.DOAnchorPosY(182, 0.7f, false).SetEase(Ease.InOutQuart));
            mySequence.SetLoops(-1);
            mySequence.Play();
        }

        public void StopAnim()
        {
            if (mySequence != null)
            {
                // Complete does nothing on an endlessly looping sequence, so it is killed; the
                // reference is kept, so a second call here just repeats that on the dead sequence.
                mySequence.Kill();
            }
        }
    }
}
