/*
 * Drives a chapter through server calls and turns the replies into screen states. StartChapter
 * PUTs the start request and keeps the reply in postponeResponse. ReadAssets then fetches asset
 * URLs and waits for AssetCache to load them. Only when loading succeeds does OnImagesLoaded parse
 * the kept reply into startGameState and call the stored onDataLoaded callback, so
 * GetInitialGamePlayScreenState is meaningful only after that. Answers and typed input go through
 * _SendAnswer, which PUTs to the answer endpoint and parses each accepted reply into a new state.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Newtonsoft.Json;
using Welsano;
using Welsano.Helpers;
using Welsano.Localization;
using ThirdParty.Notifications;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.GamePlay
{
    public class GameDataWrapper : BaseGameWrapper
    {
        /// <summary>
        /// Single shared instance created when the type is first used; its fields carry chapter
        /// state between the start, asset and answer calls.
        /// </summary>
        public static GameDataWrapper Instance = new GameDataWrapper();

        /// <summary>
        /// One parser is reused for the start reply and for every answer reply.
        /// </summary>
        GameV3SceneParser sceneParser = new GameV3SceneParser();
        /// <summary>
        /// Start-chapter reply held until its assets finish loading, then parsed in OnImagesLoaded.
        /// </summary>
        ChapterDataResponse.RootObject postponeResponse;

        /// <summary>
        /// Kept from StartChapter so the later asset callbacks can report progress and completion.
        /// </summary>
        Action onDataLoadedAction;
        Action<string, int, int> onDataProgress;

        /// <summary>
        /// Set only in OnImagesLoaded, so it stays unset until a chapter's assets have loaded.
        /// </summary>
        GamePlayScreenState startGameState;

        #region implemented abstract members of BaseGameWrapper

        /// <summary>
        /// An answer with no explicit choice sends answer id 1 with an empty body.
        /// </summary>
        public override void SendAnswer(Action<GamePlayScreenState> OnAnswerReceived)
        {
            _SendAnswer(1, string.Empty, OnAnswerReceived);
        }

        public override void SendAnswer(int answerId, Action<GamePlayScreenState> OnAnswerReceived)
        {
            _SendAnswer(answerId, string.Empty, OnAnswerReceived);
        }

        public override void SendInputString(string text, Action<GamePlayScreenState> OnAnswerReceived)
        {
            string data = string.Empty;
            string serializedText = string.Empty;

            // Json.NET escapes quotes and backslashes, so the text cannot break the hand-built
            // JSON; for example, He said "hi" becomes "He said \"hi\"".
            serializedText = JsonConvert.SerializeObject(text);

            // The text goes under input key "1", and the request itself uses answer id 1.
            data = "{ \"inputs\": { \"1\": " + serializedText + "} }";


            _SendAnswer(1, data, OnAnswerReceived);
        }


        /// <summary>
        /// Builds and sends the PUT for an answer, with serializedPutData as the raw body (empty
        /// for plain choices). OnAnswerReceived fires only when ParseResponse accepts the reply, so
        /// on logout, out-of-points or errors the caller gets no callback.
        /// </summary>
        private void _SendAnswer(int answerSelected, string serializedPutData, System.Action<GamePlayScreenState> OnAnswerReceived )
        {
            CSRequestHelper r = new CSRequestHelper();
            {
                // The endpoint also depends on whether the configured npcType equals "animated".
                r.Uri = RestApi.getAPI_ChapterAnswer(answerSelected, Config.GetConfigString("npcType").Equals("animated"));
                r.Method = "PUT";
                r.Headers = GameManager.Instance.getGameData().buildAuthDict();
                r.BodyString = serializedPutData;
            }

            ClientServerManager.SendServerCall<string>(r, delegate(string response)
            {
                ChapterDataResponse.RootObject d = UnityEngine.JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);

                if (ParseResponse(d))
                {
                    GamePlayScreenState __state;
                    sceneParser.Parse(d, out __state);

                    // Runs after every accepted answer, before the caller sees the new state.
                    SendTagsToOneSignal(__state);

                    OnAnswerReceived(__state);
                }
            }, true);
        }

        /// <summary>
        /// Writes the latest speaker line and speaker name to the same two push-notification tag
        /// keys on every call.
        /// </summary>
        private void SendTagsToOneSignal(GamePlayScreenState state)
        {
            OneSignalManager.SharedInstance.AddTag("speaker_sentence", state.text);
            OneSignalManager.SharedInstance.AddTag("speaker_name", state.npcHeaderText);
        }
        /// <summary>
        /// Shows the loading panel, stores both callbacks and PUTs the start request with api set
        /// to "unity". onDataLoaded is not called here; it waits for the asset step.
        /// </summary>
        public override void StartChapter(int chapterId, Action onDataLoaded, Action<string, int, int> onProgress)
        {
            LoadingPanel.instance.EnableDisableObject(true, false);
            onDataLoadedAction = onDataLoaded;
            onDataProgress = onProgress;

            CSRequestHelper r = new CSRequestHelper();
            {
                r.Uri = RestApi.getAPI_ChapterStart(chapterId);
                r.Method = "PUT";
                r.Headers = GameManager.Instance.getGameData().buildAuthDict();
                r.Body = new ChapterDataResponse.InputParamsAnswer() { api = "unity" };
            }

            ClientServerManager.SendServerCall<string>(r, delegate(string response)
            {

                ChapterDataResponse.RootObject d = UnityEngine.JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);

                if (ParseResponse(d))
                {
                    if (GameManager.Instance.Response_IsLoggedOut(d))
                    {
                        return;
                    }
                    else if (GameManager.Instance.Response_HasErrors(d))
                    {
                        GameManager.Instance.Response_ShowErrors("getAPI_ChapterStart", d);
                    }
                    else
                    {
                        // The reply is kept rather than parsed now, so the first screen state is
                        // built only after its images are cached.
                        postponeResponse = d;
                        ReadAssets();
                    }
                }
            }, true);
        }

        // starts a request to get assets urls
        private void ReadAssets()
        {
            // GET CHAPTER ASSETS

            LoadingPanel.instance.EnableDisableObject(true, false);

            // Also rerun by the retry prompt in OnImagesLoaded, so it depends only on fields set
            // by StartChapter and not on arguments.
            CSRequestHelper r = new CSRequestHelper();
            {
                r.Uri = RestApi.getAPI_GetChapterAssets();
                r.Method = "GET";
                r.Headers = GameManager.Instance.getGameData().buildAuthDict();
            }

            ClientServerManager.SendServerCall<string>(r, delegate (string response)
            {
                GetChapterAssetsResponse.RootObject d = JsonUtility.FromJson<GetChapterAssetsResponse.RootObject>(response);

                // handle satus or errors
                if (GameManager.Instance.Response_IsLoggedOut(d))
                {
                    // On logout or errors the panel is hidden and no callback fires, so
                    // onDataLoaded is never reached.
                    LoadingPanel.instance.EnableDisableObject(false);
                    return;
                }
                if (GameManager.Instance.Response_HasErrors(d))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_GetChapterAssets", d);
                    LoadingPanel.instance.EnableDisableObject(false);
                    return;
                }

                // Merges NPC and place items into one map keyed by token, where the first URL seen
                // wins. For example, if an NPC item and a place item both use token "a", the NPC's
                // URL is kept because NPCs are read first.
                Dictionary<string, Asset> assets = new Dictionary<string, Asset>();

                foreach (GetChapterAssetsResponse.Npc n in d.payload.npcs)
                {
                    foreach (GetChapterAssetsResponse.Item it in n.items)
                    {
                        if (!assets.ContainsKey(it.token))
                        {
                            assets.Add(it.token, new Asset()
                            {
                                srcUrl = it.url,
                                isExpirable = false
                            });
                        }
                    }
                }
                foreach (GetChapterAssetsResponse.Place p in d.payload.places)
                {
                    foreach (GetChapterAssetsResponse.Item2 it in p.items)
                    {
                        if (!assets.ContainsKey(it.token))
                        {
                            assets.Add(it.token, new Asset()
                            {
                                srcUrl = it.url,
                                isExpirable = false
                            });
                        }
                    }
                }

                // All assets are marked non-expirable. Progress goes to the StartChapter progress
                // callback, and the outcome goes to OnImagesLoaded.
                AssetCache.Instance.EnqueueResAndWait(assets, OnImagesLoaded, onDataProgress);

            }, true);
        }



        // logical parse of a chapter response. returns true when it can be displayed
        private bool ParseResponse(ChapterDataResponse.RootObject response)
        {

            // Checks run in order: logout, out-of-points, then errors. Each failure hides the
            // loading panel and returns false so the caller parses nothing.
            if (GameManager.Instance.Response_IsLoggedOut(response))
            {
                LoadingPanel.instance.EnableDisableObject(false, false);
                return false;
            }

            // The popup callback always returns to the chapter list, and when button 1 is pressed
            // it also opens the bank.
            if (Response_OutOfPAPoints(response))
            {
                PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ALERT_ERRORS_TITLE"), LocalizationManager.Instance.GetValueForKey("OUT_OF_PA"), delegate (int btnResult)
                {
                    GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
                    if (btnResult == 1)
                    {
                        MenuScreen.instance.BankClickEvent();
                    }
                }, false);

                LoadingPanel.instance.EnableDisableObject(false, false);
                return false;
            }

            if (GameManager.Instance.Response_HasErrors(response))
            {
                GameManager.Instance.Response_ShowErrors("ChapterTitleScreen.ParseResponse", response);
                LoadingPanel.instance.EnableDisableObject(false, false);
                return false;
            }

            return true;
        }


        // callback of images opener. if server couldn't be opened, generate the retry pops
        void OnImagesLoaded(bool success)
        {
            // On failure the retry prompt reruns only ReadAssets; the start request is not resent,
            // and postponeResponse is reused.
            if (!success)
            {
                GameManager.Instance.Response_ErrorRetry(0, delegate {
                    ReadAssets();
                });
                return;
            }

            LoadingPanel.instance.EnableDisableObject(false, false);

            // Parsed before onDataLoadedAction runs, so the caller can read startGameState as soon
            // as it is notified.
            sceneParser.Parse(postponeResponse, out startGameState);

            onDataLoadedAction();
        }

        /// <summary>
        /// Returns the state built in OnImagesLoaded; before that, it holds whatever a previous
        /// chapter left, or nothing.
        /// </summary>
        public override GamePlayScreenState GetInitialGamePlayScreenState()
        {
            return startGameState;
        }

        #endregion


        /// <summary>
        /// True only when the payload events report a bank value of "consumable"; a null events
        /// object or null bank counts as false.
        /// </summary>
        bool Response_OutOfPAPoints(ChapterDataResponse.RootObject response)
        {
            if (response.payload.events != null && response.payload.events.bank != null && response.payload.events.bank.Equals("consumable"))
            {
                return true;
            }
            return false;
        }


        #region UI wrappers


        /// <summary>
        /// Thin pass-throughs to Config and LoadingPanel; EnableLoadingPanel always passes false as
        /// the second flag.
        /// </summary>
        public override float GetConfigNPCScaleFactor()
        {
            return Config.GetConfigNPCScaleFactor();
        }

        public override void EnableLoadingPanel(bool b)
        {
            LoadingPanel.instance.EnableDisableObject(b, false);
        }

        public override bool IsLoadingPanelEnabled()
        {
            return LoadingPanel.instance.IsLoading();
        }

        public override void EnableLoadingPanelSplashBackground(bool b)
        {
            LoadingPanel.instance.EnableSplashBackground(b);
        }


        /// <summary>
        /// Maps the BaseGameWrapper color keys to hex colors through Utils.Color; the text key and
        /// any unknown key both give white.
        /// </summary>
        public override Color GetColor(int n)
        {
            switch (n)
            {
                case GAMEPLAY_BUBBLE_LABEL_ME_BKCOLOR:
                    return Utils.Color("#FEA005");
                case GAMEPLAY_BUBBLE_LABEL_MALE_BKCOLOR:
                    return Utils.Color("#03A9F4");
                case GAMEPLAY_BUBBLE_LABEL_FEMALE_BKCOLOR:
                    return Utils.Color("#E83687");
                case GAMEPLAY_BUBBLE_LABEL_TEXT_COLOR:
                    return Color.white;
                default:
                    return Color.white;
            }


        }

        #endregion
    }

}
