/*
 * Drives a phone-call panel that slides up from below the screen and back down using DOTween
 * sequences. CustomInit records the resting pose once and parks the panel hidden and inactive.
 * ShowPhoneInAnim and HidePhoneOutAnim then animate between that pose and the hidden one, and the
 * hidden flag makes a repeated call in the same direction do nothing.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Proyecto26;
using DG.Tweening;
using Welsano;
using Welsano.Helpers;
using Assets.Scripts.Api;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Helpers;


class GamePlayPhoneCall : MonoBehaviour
{
  public static GamePlayPhoneCall instance;

  bool wasBaseInit = false;
  public Image imgBackground;
  public Image iconHangup;
  public Image iconAnswer;
  /// <summary>
  /// These are captured on the first CustomInit only and are zero vectors until then, so CustomInit
  /// must run before ShowPhoneInAnim.
  /// </summary>
  Vector3 baseLoc;
  Vector3 baseScale;
  Vector3 baseIconHangupLoc;
  Vector3 baseIconAnswerLoc;
  Vector3 hiddenScale = new Vector3(0.5f, 0.5f, 0.5f);
  Vector3 hiddenLoc = new Vector3(0, -2000, 0);
  bool hidden = true;

  void Awake()
  {
    instance = this;
    EnableDisableObject(false);
  }

  public void CustomInit()
  {
    if (!wasBaseInit)
    {
      wasBaseInit = true;
      baseLoc = transform.localPosition;
      baseScale = transform.localScale;
      baseIconHangupLoc = iconHangup.transform.localPosition;
      baseIconAnswerLoc = iconAnswer.transform.localPosition;
    }

    transform.localPosition = new Vector3(hiddenLoc.x, hiddenLoc.y, hiddenLoc.z);
    transform.localScale = new Vector3(hiddenScale.x, hiddenScale.y, hiddenScale.z);
    imgBackground.sprite = Resources.Load<Sprite>("Default/chapter-background");

    hidden = true;
    EnableDisableObject(false);
  }

  public void EnableDisableObject(bool value)
  {
    gameObject.SetActive(value);    
  }
  
  public void ShowPhoneInAnim()
  {
    if (hidden)
    {
      hidden = false;

      var sequence = DOTween.Sequence();
      // The panel slides up over 0–1 s and grows to full size from 0.7 s to 1.2 s. The answer icon
      // then moves to x 1000 from 1.2 s, and the hangup icon moves to x 0 from 1.4 s.
      sequence.Append(this.transform.DOLocalMoveY(baseLoc.y, 1));
      sequence.Insert(.7f, this.transform.DOScale(baseScale, 0.5f));
      sequence.Insert(1.2f, this.iconAnswer.transform.DOLocalMoveX(1000, 0.5f));
      sequence.Insert(1.4f, this.iconHangup.transform.DOLocalMoveX(0, 0.2f));

      gameObject.SetActive(true);
    }
  }

  public void HidePhoneOutAnim()
  {
    if (!hidden)
    {
      hidden = true;

      var sequence = DOTween.Sequence();
      sequence.Append(this.transform.DOLocalMoveY(hiddenLoc.y, 1));
      sequence.Insert(0f, this.transform.DOScale(hiddenScale, 1f));
      // Zero-length tweens at 1 s snap both icons back to their recorded x once the panel is
      // off-screen. The object itself stays active.
      sequence.Insert(1f, this.iconHangup.transform.DOLocalMoveX(baseIconHangupLoc.x, 0f));
      sequence.Insert(1f, this.iconAnswer.transform.DOLocalMoveX(baseIconAnswerLoc.x, 0f));
    }
  }

}
