/*
 * Declares the contract a gameplay backend fills in. It covers starting a chapter with load and
 * progress callbacks, handing back the first screen state, and sending answers or typed text,
 * which come back as new screen states. It also covers loading-panel control, NPC scale and bubble
 * colors.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.GamePlay
{
	public abstract class BaseGameWrapper
	{
		#region abstract methods

		public abstract void			StartChapter(int chapterId, System.Action onDataLoaded, System.Action<string, int, int> onProgress);

		public abstract GamePlayScreenState GetInitialGamePlayScreenState();

        public abstract void			SendAnswer(System.Action<GamePlayScreenState> OnAnswerReceived);
        public abstract void			SendAnswer(int answerId, System.Action<GamePlayScreenState> OnAnswerReceived);
        public abstract void            SendInputString(string text, System.Action<GamePlayScreenState> OnAnswerReceived);

        #endregion



        #region UI Wrappers
        //-----------------------------------------------
		// UI WRAPPERS
		//-----------------------------------------------

		// GameManager
		public abstract float GetConfigNPCScaleFactor();

		public abstract void EnableLoadingPanel(bool b);
		public abstract void EnableLoadingPanelSplashBackground(bool b);
		public abstract bool IsLoadingPanelEnabled();

		/// <summary>
		/// Keys passed to GetColor; an implementation maps each one to a color for speech bubbles
		/// or their text.
		/// </summary>
		public const int GAMEPLAY_BUBBLE_LABEL_ME_BKCOLOR = 1;
        public const int GAMEPLAY_BUBBLE_LABEL_MALE_BKCOLOR = 2;
        public const int GAMEPLAY_BUBBLE_LABEL_FEMALE_BKCOLOR = 3;
        public const int GAMEPLAY_BUBBLE_LABEL_TEXT_COLOR = 4;

        public abstract Color GetColor(int n);

        #endregion


    }
}
