// Stand-in for RedBlueGames.Tools.TextTyper: types a text into the Text component beside it, one character per delay on the frame loop.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RedBlueGames.Tools.TextTyper
{
    [Serializable]
    public class CharacterPrintedEvent : UnityEvent<string> { }

    public class TextTyper : MonoBehaviour
    {
        const float DefaultPrintDelay = 0.02f;

        [SerializeField] UnityEvent printCompleted = new UnityEvent();
        [SerializeField] CharacterPrintedEvent characterPrinted = new CharacterPrintedEvent();

        string fullText = "";
        int shown;
        float delay, timer;
        bool typing;

        /// <summary>Raised when the whole text is shown (at the end of typing or on Skip).</summary>
        public UnityEvent PrintCompleted => printCompleted;

        Text TextComponent => GetComponent<Text>();

        /// <summary>Clears the text and types it again; a rich-text tag appears whole with the character after it.</summary>
        public void TypeText(string text, float printDelay = -1f)
        {
            fullText = text ?? "";
            delay = printDelay > 0f ? printDelay : DefaultPrintDelay;
            shown = 0;
            timer = 0f;
            typing = true;
            Text t = TextComponent;
            if (t != null) t.text = "";
            if (fullText.Length == 0) Finish();
        }

        /// <summary>Shows the whole text at once.</summary>
        public void Skip()
        {
            if (!typing) return;
            shown = fullText.Length;
            Text t = TextComponent;
            if (t != null) t.text = fullText;
            Finish();
        }

        void Update()
        {
            if (!typing) return;
            timer += Time.deltaTime;
            while (typing && timer >= delay)
            {
                timer -= delay;
                PrintNext();
            }
        }

        void PrintNext()
        {
            // Tags such as <b> or </color> are not typed letter by letter.
            while (shown < fullText.Length && fullText[shown] == '<')
            {
                int end = fullText.IndexOf('>', shown);
                if (end < 0) break;
                shown = end + 1;
            }
            if (shown < fullText.Length) shown++;
            Text t = TextComponent;
            if (t != null) t.text = fullText.Substring(0, shown);
            if (shown > 0) characterPrinted.Invoke(fullText[shown - 1].ToString());
            if (shown >= fullText.Length) Finish();
        }

        void Finish()
        {
            typing = false;
            printCompleted.Invoke();
        }
    }
}
