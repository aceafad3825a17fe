/*
 * Runs a text-message phone panel that slides in, lists chat bubbles in a scrolling container and
 * offers up to five reply slots. ShowPhoneInAnim either slides in at once (npc id 0) or first
 * loads the message history from the server, rebuilds the container from it and then slides in.
 * SetupNPC and SetupMe are coroutines that append live bubbles once any history request has been
 * handled, which state_isWaitingForSMSHistory tracks. SetupAnswers fills the reply slots, and
 * OnAnswerButton posts the chosen reply as an outgoing bubble and passes its index to
 * GamePlayScreen. After each change, delayed Invoke calls pin the scroll view to the bottom and
 * force a layout rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Proyecto26;
using DG.Tweening;
using Welsano;
using Welsano.Helpers;
using Welsano.Helpers.UI;
using Assets.Scripts.Api;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Helpers;


class GamePlayPhoneSMS : MonoBehaviour
{
  public static GamePlayPhoneSMS Instance;

  /// <summary>
  /// These arrays are indexed together by reply slot. Awake, ClearAnswers and SetupAnswers touch
  /// indices 0 to 4, so each array needs at least five entries.
  /// </summary>
  public GameObject[] objAnswers;
  public GameObject[] objSeparators;
  public Text[] objAnswersText;
  public Text headerText;

  bool wasBaseInit = false;
  Vector3 baseLoc;
  Vector3 baseScale;
  Vector3 hiddenScale = new Vector3(0.5f, 0.5f, 0.5f);
  Vector3 hiddenLoc = new Vector3(0, -2000, 0);
  bool hidden = true;

  public ScrollRect scrollRect;

  /// <summary>
  /// SetupAnswers replaces these with the state's lists, and OnAnswerButton reads the text at the
  /// pressed index.
  /// </summary>
  List<string> answerTexts = new List<string>();
  List<int> answerTextsValue = new List<int>();

  /// <summary>
  /// This stays true from the history request until its reply has been handled. SetupNPC and
  /// SetupMe wait on it, so live messages land after the loaded history instead of being wiped when
  /// the container is cleared.
  /// </summary>
  bool state_isWaitingForSMSHistory = false;

  public Transform container;
  public Transform containerAll;
  public GameObject incomingSMSView;
  public GameObject outcomingSMSView;

  /// <summary>
  /// Supplies bubble header colours (index 1 for the player, 2 for male NPCs, 3 for other NPCs) and
  /// the loading-panel check. It must be set before bubbles or answers are handled.
  /// </summary>
  public BaseGameWrapper wrapper { get; set; }

  void Awake()
  {
    Instance = this;
    EnableDisableObject(false);
    headerText.text = string.Empty;
    for (int i = 0; i < 5; i++)
    {
      objAnswers[i].SetActive(false);
      objSeparators[i].SetActive(false);
    }
  }

  public void CustomInit()
  {
    if (!wasBaseInit)
    {
      wasBaseInit = true;
      baseLoc = transform.localPosition;
      baseScale = transform.localScale;
    }

    transform.localPosition = new Vector3(hiddenLoc.x, hiddenLoc.y, hiddenLoc.z);
    transform.localScale = new Vector3(hiddenScale.x, hiddenScale.y, hiddenScale.z);

    hidden = true;
    EnableDisableObject(false);
  }

  public void EnableDisableObject(bool value)
  {
    gameObject.SetActive(value);    
  }

  private void _ShowPhoneInAnim()
  {
    var sequence = DOTween.Sequence();
    sequence.Append(this.transform.DOLocalMoveY(baseLoc.y, 1));
    sequence.Insert(.7f, this.transform.DOScale(baseScale, 0.5f));

    gameObject.SetActive(true);

    // SetupAnswers leaves the answer labels inactive, so turning them on here makes them appear
    // and resize only once the panel is shown.
    TriggerAnswerTextComponentsResize();
  }

  private void UpdatePhoneMessagesFromServer(ChapterSMSResponse.RootObject response)
  {
    ClearMessagesContainer();

    for (int i = 0; i < response.payload.items.Count; i++)
    {
      ChapterSMSResponse.Item item = response.payload.items[i];

      // Only "me" and "npc" items produce bubbles, and other types are skipped. Only the first
      // text entry is shown, so each item needs at least one.
      if (item.type.Equals("me"))
      {
        GameObject view = Instantiate(outcomingSMSView);
        SMSView smsView = view.GetComponent<SMSView>();
        smsView.SetText(Utils.RemoveHTMLTagsFromText(item.texts[0].text));
        smsView.SetHeaderText(item.name);
        smsView.SetHeaderTextColor( wrapper.GetColor(1) );
        // SetParent keeps the world transform by default, so local scale and position are reset
        // afterwards to seat the bubble in the layout.
        view.transform.SetParent(container);
        view.transform.localScale = new Vector2(1.0f, 1.0f);
        view.transform.localPosition = new Vector3(1f, 1f, 0f);
      }

      if (item.type.Equals("npc"))
      {
        GameObject view = Instantiate(incomingSMSView);
        SMSView smsView = view.GetComponent<SMSView>();
        smsView.SetText(Utils.RemoveHTMLTagsFromText(item.texts[0].text));
        smsView.SetHeaderText(item.name);
        // Any gender other than exactly "male", including null, gets colour 3.
        if ("male".Equals(item.gender))
          smsView.SetHeaderTextColor( wrapper.GetColor(2) );
        else
          smsView.SetHeaderTextColor( wrapper.GetColor(3) );
        view.transform.SetParent(container);
        view.transform.localScale = new Vector2(1.0f, 1.0f);
        view.transform.localPosition = new Vector3(1f, 1f, 0f);
      }

    }

    // A vertical normalized position of 0 is the bottom of the scroll view. The layout is rebuilt
    // slightly later so the new bubbles get their final size.
    Invoke("RecalcScrollbar", 0.1f);
    Invoke("ForceScrollBarToRecalc", 0.2f);
  }

  void _ReadSMSHistory(int npc_id)
  {
    state_isWaitingForSMSHistory = true;

    CSRequestHelper rh = new CSRequestHelper()
    {
      Uri = RestApi.getAPI_chapterSMSList(npc_id),
      Method = "GET",
      Headers = GameManager.Instance.getGameData().buildAuthDict(),
    };

    ClientServerManager.SendServerCall<string>(
      rh,
      (string response) =>
      {
        ChapterSMSResponse.RootObject result = JsonUtility.FromJson<ChapterSMSResponse.RootObject>(response);
        // The flag is cleared before the logged-out and error checks, so coroutines waiting in
        // SetupNPC or SetupMe resume whatever the outcome.
        state_isWaitingForSMSHistory = false;

        // On a logged-out or error response the phone is not shown, and nothing waits on it.
        if (GameManager.Instance.Response_IsLoggedOut(result)) { return; }
        if (GameManager.Instance.Response_HasErrors(result))
        {
          GameManager.Instance.Response_ShowErrors("getAPI_chapterSMSList", result, true);
          return;
        }

        UpdatePhoneMessagesFromServer(result);
        _ShowPhoneInAnim();
      },
      true,
      false
    );
  }

  public void ShowPhoneInAnim(int npc_id)
  {
    // The hidden flag makes a second call do nothing while the panel is shown or loading. An npc
    // id of 0 skips the history request.
    if (hidden)
    {
      hidden = false;

      if (npc_id == 0)
      {
        _ShowPhoneInAnim();
      }
      else
      {
        _ReadSMSHistory(npc_id);
      }

    }
  }

  public void ClearMessagesContainer()
  {
    // Destroy is deferred to the end of the frame, so the old bubbles still count as children
    // until then.
    foreach (Transform child in container)
    {
      GameObject.Destroy(child.gameObject);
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

      // The clear is delayed by one second to match the slide-out, so the messages stay visible
      // while the panel leaves.
      Invoke("ClearMessagesContainer", 1);
    }
  }

  public IEnumerator SetupNPC(GamePlayScreenState currState1)
  {
    // Waiting out a pending history load matters because UpdatePhoneMessagesFromServer would
    // otherwise clear this bubble along with the old ones.
    yield return new WaitUntil(() => !state_isWaitingForSMSHistory);

    GameObject view = Instantiate(incomingSMSView);
    SMSView smsView = view.GetComponent<SMSView>();
    smsView.SetText(currState1.text);
    smsView.SetHeaderText(currState1.npcHeaderText);
    Debug.Log("NPC-SMS[" + currState1.npcHeaderText + "].text=" + currState1.text);

    // Unlike the history view, live NPC bubbles take their header colour from the theme rather
    // than from the wrapper.
    if ("male".Equals(currState1.gender))
    {
      smsView.SetHeaderTextColor(GameManager.Instance.getGameData().GetTheme().gameplay_label_male_background_color.Color());
    }
    else
    {
      smsView.SetHeaderTextColor(GameManager.Instance.getGameData().GetTheme().gameplay_label_female_background_color.Color());
    }

    view.transform.SetParent(container);
    view.transform.localScale = new Vector2(1.0f, 1.0f);
    view.transform.localPosition = new Vector3(1f, 1f, 0f);

    // The tap hint appears after one second, and OnAnswerButton hides it again.
    Invoke("EnableTapHelper", 1f);
    Invoke("RecalcScrollbar", 0.1f);
    Invoke("ForceScrollBarToRecalc", 0.2f);
  }

  void ForceScrollBarToRecalc()
  {
    // Forces an immediate canvas and layout pass on the message container. It then toggles the
    // layout group off and on, which marks it dirty so it is laid out again.
    VerticalLayoutGroup verticalGroup = container.GetComponent<VerticalLayoutGroup>();

    Canvas.ForceUpdateCanvases();
    verticalGroup.CalculateLayoutInputHorizontal ();
    verticalGroup.CalculateLayoutInputVertical ();
    verticalGroup.SetLayoutHorizontal ();
    verticalGroup.SetLayoutVertical ();

    verticalGroup.enabled = false;
    verticalGroup.enabled = true;
  }

  void ForceScrollBarToRecalcContainerALL()
  {
    // Runs the same layout pass as ForceScrollBarToRecalc, but on containerAll, which holds the
    // reply slots.
    VerticalLayoutGroup verticalGroup = containerAll.GetComponent<VerticalLayoutGroup>();
      
    Canvas.ForceUpdateCanvases();
    verticalGroup.CalculateLayoutInputHorizontal ();
    verticalGroup.CalculateLayoutInputVertical ();
    verticalGroup.SetLayoutHorizontal ();
    verticalGroup.SetLayoutVertical ();

    verticalGroup.enabled = false;
    verticalGroup.enabled = true;
  }

  public IEnumerator SetupMe(string headerText, string text)
  {
    yield return new WaitUntil(() => !state_isWaitingForSMSHistory);

    GameObject view = Instantiate(outcomingSMSView);
    SMSView smsView = view.GetComponent<SMSView>();
    smsView.SetText(text);
    smsView.SetHeaderText(headerText);
    smsView.SetHeaderTextColor( wrapper.GetColor(1) );
    Debug.Log("Me-SMS[" + headerText + "].text=" + text);
    view.transform.SetParent(container);
    view.transform.localScale = new Vector2(1.0f, 1.0f);
    view.transform.localPosition = new Vector3(1f, 1f, 0f);

    Invoke("RecalcScrollbar", 0.1f);
    Invoke("ForceScrollBarToRecalc", 0.2f);
  }

  void RecalcScrollbar()
  {
    scrollRect.verticalNormalizedPosition = 0.0f;
  }

  public void OnAnswerButton(int n)
  {
    // Presses are ignored while the loading panel is up.
    if (wrapper.IsLoadingPanelEnabled()) { return; }

    // avoid double clicking to generate more than single activity card
    ClearAnswers();
    Assets.Scripts.GamePlay.TapAnimation.instance.EnableDisableObject(false);

    GameObject view = Instantiate(outcomingSMSView);
    SMSView smsView = view.GetComponent<SMSView>();
    smsView.SetText(answerTexts[n]);
    // The header is the npcHeaderText stored by the last SetupAnswers call.
    smsView.SetHeaderText(tmp_el_name_alias);
    smsView.SetHeaderTextColor( wrapper.GetColor(1) );
    view.transform.SetParent(container);
    view.transform.localPosition = new Vector2(1.0f, 1.0f);
    view.transform.localScale = new Vector2(1.0f, 1.0f);

    Invoke("RecalcScrollbar", 0.1f);
    Invoke("ForceScrollBarToRecalc", 0.2f);
    // A third scroll pin runs after the layout pass, so the new bubble stays in view once the
    // content height has changed.
    Invoke("RecalcScrollbar", 0.25f);

    GamePlayScreen.Instance.OnAnswerButton(n, true);
  }

  public void ClearAnswers()
  {
    for (int i = 0; i < 5; i++)
    {
      this.objAnswers[i].SetActive(false);
      this.objSeparators[i].SetActive(false);
    }
  }

  /// <summary>
  /// Flips containerAll between active and inactive.
  /// </summary>
  private void ToggleContainerAll()
  {
    this.containerAll.gameObject.SetActive(!this.containerAll.gameObject.activeSelf);
  }

  /// <summary>
  /// Header text for the player's reply bubble, copied from the state in SetupAnswers.
  /// </summary>
  string tmp_el_name_alias;

  public void SetupAnswers(GamePlayScreenState state)
  {
    // The lists are shared with the state object rather than copied, so later changes to the
    // state's lists show up here.
    answerTexts = state.answerTexts;
    answerTextsValue = state.answerTextsValue;

    int i;
    this.tmp_el_name_alias = state.npcHeaderText;

    string answersList = string.Empty;

    // answerTexts must hold no more entries than the slot arrays, which Awake and ClearAnswers
    // treat as five.
    for (i = 0; i < answerTexts.Count; i++)
    {
      this.objAnswers[i].SetActive(true);
      this.objSeparators[i].SetActive(true);
      this.objAnswersText[i].text = string.Empty;
      this.objAnswersText[i].gameObject.SetActive(true);

      // Built only for the log line below; for example, two answers A and B give "A | B | ".
      answersList = answersList + answerTexts[i] + " | ";

      this.objAnswersText[i].text = answerTexts[i];
      // The label text is set but the label is hidden, and TriggerAnswerTextComponentsResize shows
      // it when the panel slides in.
      this.objAnswersText[i].gameObject.SetActive(false);
      this.objAnswers[i].transform.localPosition = new Vector2(1.0f, 1.0f);
      this.objAnswers[i].transform.localScale = new Vector2(1.0f, 1.0f);
      LayoutRebuilder.MarkLayoutForRebuild(this.objAnswers[i].GetComponent<RectTransform>());
    }

    Debug.Log("Answers-SMS.text=" + answersList);

    // The loop continues from the answer count, so with three answers, slots 3 and 4 are hidden.
    for (; i < 5; i++)
    {
      this.objAnswers[i].SetActive(false);
      this.objSeparators[i].SetActive(false);
    }

    // Rebuilds containerAll now so the reply slots are sized this frame. The layout pass is
    // repeated later through ForceScrollBarToRecalcContainerALL.
    LayoutRebuilder.ForceRebuildLayoutImmediate(this.containerAll.GetComponent<RectTransform>());

    VerticalLayoutGroup verticalGroup = this.containerAll.GetComponent<VerticalLayoutGroup>();

    Canvas.ForceUpdateCanvases();
    verticalGroup.CalculateLayoutInputHorizontal();
    verticalGroup.CalculateLayoutInputVertical();
    verticalGroup.SetLayoutHorizontal();
    verticalGroup.SetLayoutVertical();

    verticalGroup.enabled = false;
    verticalGroup.enabled = true;

    // Here the tap hint is shown three seconds later, instead of the one second used in SetupNPC.
    Invoke("EnableTapHelper", 3f);
    Invoke("RecalcScrollbar", 0.1f);
    Invoke("ForceScrollBarToRecalcContainerALL", 0.2f);
  }

  public void TriggerAnswerTextComponentsResize()
  {
    // Before SetupAnswers runs, the list is empty and nothing happens. Only slots left active by
    // SetupAnswers get their labels shown.
    for (int i = 0; i < answerTexts.Count; i++)
    {
      if ( this.objAnswers[i].activeSelf )
      {
        this.objAnswersText[i].gameObject.SetActive(true);
        LayoutRebuilder.MarkLayoutForRebuild(this.objAnswers[i].GetComponent<RectTransform>());
      }
    }
  }

  void EnableTapHelper()
  {
    Assets.Scripts.GamePlay.TapAnimation.instance.EnableDisableObject(true);
  }

}
