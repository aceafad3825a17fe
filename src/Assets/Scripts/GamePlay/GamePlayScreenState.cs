/*
 * Holds everything one gameplay screen shows (mode flags, speaker details, text, answer choices,
 * weather, chapter-end data, background, characters, event media and filters) as public fields
 * with no logic beyond copying and resetting. The constructor runs Reset, so a new state starts
 * with false flags, empty strings and fresh empty lists. CopyTo moves every field onto another
 * state, but only as a shallow copy: lists and Character objects end up shared, while the Weather
 * struct is copied by value. A later Reset swaps in new lists, which is what separates a state
 * from the lists it handed out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.GamePlay
{
    public class GamePlayScreenState
    {
        /// <summary>
        /// Field initializers run before this body; Reset then gives the state its own empty lists.
        /// </summary>
        public GamePlayScreenState()
        {
            Reset();
        }

        /// <summary>
        /// Assigns field by field, so a null target throws NullReferenceException at the first
        /// assignment. List fields copy only the reference, so after CopyTo an answer added to
        /// t.answerTexts also shows in this.answerTexts until one side calls Reset. Any field added
        /// to the class has to be assigned here too, or copies keep the target's old value.
        /// </summary>
        public void CopyTo(GamePlayScreenState t)
        {
			t.isCallMode = this.isCallMode;
			t.isSMSMode = this.isSMSMode;
            t.npc_id = this.npc_id;
            t.events_hasSound = this.events_hasSound;
            t.sceneHasNarrative = this.sceneHasNarrative;
            t.sceneHasNPC = this.sceneHasNPC;
            t.sceneHasMe = this.sceneHasMe;
            t.sceneHasMeThoughts = this.sceneHasMeThoughts;
            t.sceneHasAnswers = this.sceneHasAnswers;
            t.sceneHasInputPanel = this.sceneHasInputPanel;
            t.npcHeaderText = this.npcHeaderText;
            t.text = this.text;
            t.gender = this.gender;
            t.npcName = this.npcName;
            t.npcFace = this.npcFace;
            t.npcZoom = this.npcZoom;
            t.answerTexts = this.answerTexts;
            t.answerTextsValue = this.answerTextsValue;
            t.weather = this.weather;
            t.endOfChapter_Completed = this.endOfChapter_Completed;
            t.endOfChapter_Next = this.endOfChapter_Next;
            t.endOfChapter_NextSlug = this.endOfChapter_NextSlug;
            t.endOfChapter_NextTitle = this.endOfChapter_NextTitle;
            t.sceneBackgroundUrl = this.sceneBackgroundUrl;
            t.characters = this.characters;

            t.events_hasSound = this.events_hasSound;
            t.events_soundUrl = this.events_soundUrl;
            t.events_hasImage = this.events_hasImage;
            t.events_imageUrl = this.events_imageUrl;
            t.events_hasVibrate = this.events_hasVibrate;
            t.events_vibrationPlan = this.events_vibrationPlan;

            t.filters = this.filters;
            t.sceneInputPanelPlaceholderText = this.sceneInputPanelPlaceholderText;

            t.backgroundParallaxType = this.backgroundParallaxType;
        }

        /// <summary>
        /// Leaves endOfChapter_NextSlug and endOfChapter_NextTitle untouched, so they keep their
        /// earlier values, which are null on a fresh state. endOfChapter_Next goes to -1, while
        /// npc_id and backgroundParallaxType go to 0.
        /// </summary>
        public void Reset()
        {
			this.isCallMode = false;
			this.isSMSMode = false;
            this.npc_id = 0;
            this.events_hasSound = false;
            this.sceneHasNarrative = false;
            this.sceneHasNPC = false;
            this.sceneHasMe = false;
            this.sceneHasMeThoughts = false;
            this.sceneHasAnswers = false;
            this.sceneHasInputPanel = false;
            this.npcHeaderText = string.Empty;
            this.text = string.Empty;
            this.gender = string.Empty;
            this.npcName = string.Empty;
            this.npcFace = string.Empty;
            this.npcZoom = false;
            // These two lists are replaced rather than cleared, so a state that received them
            // through CopyTo keeps its answers.
            this.answerTexts = new List<string>();
            this.answerTextsValue = new List<int>();
            // weather is a struct field, so Clear changes this state's value in place; a state
            // that got the weather through CopyTo holds its own copy and keeps its flags.
            this.weather.Clear();
            this.endOfChapter_Completed = false;
            this.endOfChapter_Next = -1;
            this.sceneBackgroundUrl = string.Empty;
            // characters and filters are also replaced rather than cleared, so a target of CopyTo
            // keeps its characters and filters after this state resets.
            this.characters = new List<Character>();

            this.events_hasSound = false;
            this.events_soundUrl = string.Empty;
            this.events_hasImage = false;
            this.events_imageUrl = string.Empty;
            this.events_hasVibrate = false;
            this.events_vibrationPlan = string.Empty;

            this.filters = new List<string>();
            this.sceneInputPanelPlaceholderText = string.Empty;
            this.backgroundParallaxType = 0;
        }

        /// <summary>
        /// These two lists are created here as well as in Reset.
        /// </summary>
        public List<string> answerTexts = new List<string>();
        public List<int> answerTextsValue = new List<int>();
        public bool isCallMode;
		public bool isSMSMode;
        public int npc_id;
        public bool sceneHasNarrative;
        public bool sceneHasNPC;
        public bool sceneHasMe;
        public bool sceneHasMeThoughts;
        public bool sceneHasAnswers;
        public bool sceneHasInputPanel;
        public string npcHeaderText;
        public string text;
        public string gender;
        public string npcName;
        public string npcFace;
        public bool npcZoom;
        /// <summary>
        /// Being a struct, it is duplicated, not shared, whenever a state is copied, so changing
        /// one state's weather never changes another's.
        /// </summary>
        public Weather weather;
        public bool endOfChapter_Completed;
        public int endOfChapter_Next;
        public string endOfChapter_NextSlug;
        public string endOfChapter_NextTitle;

        public int backgroundParallaxType;
        public string sceneBackgroundUrl;
        public List<Character> characters;

        public bool events_hasSound;
        public string events_soundUrl;
        public bool events_hasImage;
        public string events_imageUrl;

        public bool events_hasVibrate;
        public string events_vibrationPlan;

        public List<string> filters;
        public string sceneInputPanelPlaceholderText;

        /// <summary>
        /// Three independent flags, and nothing here stops more than one of them from being true at
        /// the same time. Clear turns all three off.
        /// </summary>
        public struct Weather
        {
            public bool isWeatherRain;
            public bool isWeatherSnow;
            public bool isWeatherFire;

            public void Clear()
            {
                this.isWeatherFire = false;
                this.isWeatherRain = false;
                this.isWeatherSnow = false;
            }
        }

        /// <summary>
        /// Describes one character placed on the scene. isAnimation decides how mediaUrl is to be
        /// read, and each factory method sets it to match what it stores there.
        /// </summary>
        public class Character
        {
            public bool isAnimation;
            public string characterName;
            public int npc_id;
            public string mediaUrl; // this is the animation name or the image url

            /// <summary>
            /// Builds a character whose mediaUrl holds an image URL; isAnimation is set to false so
            /// readers treat it as a still image.
            /// </summary>
            public static Character NewStatic(string characterName, int npc_id, string mediaUrl)
            {
                return new Character()
                {
                    characterName = characterName,
                    npc_id = npc_id,
                    mediaUrl = mediaUrl,
                    isAnimation = false
                };
            }

            /// <summary>
            /// Stores the animation name in mediaUrl, the same field NewStatic uses for an image
            /// URL, so only isAnimation being true tells the two kinds apart.
            /// </summary>
            public static Character NewAnimated(string characterName, int npc_id, string animationName)
            {
                return new Character()
                {
                    characterName = characterName,
                    npc_id = npc_id,
                    mediaUrl = animationName,
                    isAnimation = true
                };
            }
        }
    }
}
