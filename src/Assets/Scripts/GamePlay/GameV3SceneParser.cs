/*
 * Turns one chapter response into a new GamePlayScreenState that the gameplay screen can draw.
 * Parse runs the private sub-parsers in a fixed order; each takes the state, sets some fields from
 * one part of the payload and hands the same state on. The order matters in two places.
 * ParseCharacters repacks every plan element's text slots and strips their HTML in place, and
 * ParseSceneElements later reads those packed slots. ParseFilters must run before
 * ParseSceneElements, which looks up the "thoughts" filter, and the speaking elements then decide
 * which panel the scene shows and what text it carries, with emoji surrogate pairs removed.
 */
using System.Collections.Generic;
using Welsano.Helpers;

namespace Assets.Scripts.GamePlay
{
    /// <summary>
    /// The only field is the scratch buffer below, and Parse builds a new state on each call, so
    /// one instance can serve many responses in turn.
    /// </summary>
    class GameV3SceneParser
    {
        /// <summary>
        /// Scratch slots that hold one element's a0 to a10 texts while SortAndCleanTextsArray packs
        /// them. Each call overwrites all eleven before reading, so nothing carries over from the
        /// previous element, but the array is shared by every call on this instance.
        /// </summary>
        private ChapterDataResponse.TextItem[] ti = new ChapterDataResponse.TextItem[11];

        #region MAIN-PARSING

        /// <summary>
        /// The result comes back only through stateOut, which is assigned after every sub-parser
        /// has returned; an exception in any step propagates and leaves stateOut unassigned.
        /// </summary>
        public void Parse(ChapterDataResponse.RootObject response, out GamePlayScreenState stateOut)
        {
            // Each step below receives and returns this same object, so later steps can read or
            // overwrite what earlier ones set.
            var currState = new GamePlayScreenState();

            currState = ParseWeather(response, currState);
            currState = ParseEndOfChapter(response, currState);
            currState = ParseBackgroundImage(response, currState);
            // Must stay ahead of ParseSceneElements: it packs each element's texts toward a1, and
            // the scene step reads a1 and a2 assuming that packing.
            currState = ParseCharacters(response, currState);
            currState = ParseExtraEvents(response, currState);

            currState = ParseSMSorPhoneModes(response, currState);
            // Copies the filter list before ParseSceneElements runs, since that step checks it for
            // "thoughts".
            currState = ParseFilters(response, currState);

            currState = ParseSceneElements(response, currState);

            // Set last, after all parsing, so no sub-parser can change it and every response gets
            // the same value.
            currState.backgroundParallaxType = 2;
            stateOut = currState;
        }

        #endregion MAIN-PARSING

        #region SUB-PARSING

        /// <summary>
        /// Sets a weather flag for each recognised parameter of any "weather" function. Flags are
        /// only ever set to true, so a function listing both "rain" and "snow" turns both on, and
        /// unknown parameters are ignored.
        /// </summary>
        private GamePlayScreenState ParseWeather(ChapterDataResponse.RootObject response,GamePlayScreenState currState)
        {
            if (response.payload.plan.functions != null && response.payload.plan.functions.Count > 0)
            {
                for (var i = 0; i < response.payload.plan.functions.Count; i++)
                {
                    var ff = response.payload.plan.functions[i];
                    // Method names and parameters are matched with exact, case-sensitive string
                    // equality.
                    if (ff.method.Equals("weather"))
                    {
                        for (var q = 0; q < ff.parameters.Count; q++)
                        {
                            var q_param = ff.parameters[q];
                            if (q_param.Equals("rain"))
                            {
                                currState.weather.isWeatherRain = true;
                            }
                            if (q_param.Equals("snow"))
                            {
                                currState.weather.isWeatherSnow = true;
                            }
                            if (q_param.Equals("fire"))
                            {
                                currState.weather.isWeatherFire = true;
                            }
                        }
                    }
                }
            }

            return currState;
        }


        /// <summary>
        /// Marks the chapter finished only when the event state equals "completed"; otherwise every
        /// end-of-chapter field keeps its default.
        /// </summary>
        private GamePlayScreenState ParseEndOfChapter(ChapterDataResponse.RootObject response,GamePlayScreenState currState)
        {
            // END-OF-CHAPTER
            if (response.payload.events != null && response.payload.events.chapter != null && response.payload.events.chapter.state != null && response.payload.events.chapter.state.Equals("completed"))
            {
                currState.endOfChapter_Completed = true;

                // A next id of -1 tells the caller there is no following chapter, and in that case
                // the slug and title are left unset.
                if (response.payload.events.chapter.next == null || response.payload.events.chapter.next.id == 0) //ultimo chapter
                {
                    currState.endOfChapter_Next = -1;
                }
                else
                {
                    currState.endOfChapter_Next = response.payload.events.chapter.next.id;
                    currState.endOfChapter_NextSlug = response.payload.events.chapter.next.slug;
                    currState.endOfChapter_NextTitle = response.payload.events.chapter.next.title;
                }
            }
            return currState;
        }


        /// <summary>
        /// Uses the place token as the background reference; with no place or no token, the field
        /// keeps its default.
        /// </summary>
        private GamePlayScreenState ParseBackgroundImage(ChapterDataResponse.RootObject response, GamePlayScreenState currState)
        {

            if (response.payload.place != null && response.payload.place.token != null)
            {
                currState.sceneBackgroundUrl = response.payload.place.token;
            }
            return currState;
        }

        /// <summary>
        /// Adds one character entry for each plan element that has a media token, choosing between
        /// static and animated. Elements without a token add nothing, yet their texts are still
        /// repacked.
        /// </summary>
        private GamePlayScreenState ParseCharacters(ChapterDataResponse.RootObject response, GamePlayScreenState currState)
        {
            if (response.payload.plan.elements != null)
            {
                for (var i = 0; i < response.payload.plan.elements.Count; i++)
                {
                    var character = response.payload.plan.elements[i];

                    // Runs for every element before the media check and changes the element's
                    // Texts in place, which ParseSceneElements relies on later.
                    SortAndCleanTextsArray(character.texts);

                    if (character.media != null && character.media.token != null)
                    {
                        // With a media token but no image, the character is static with a null
                        // image reference. An animation name is used only when an image is
                        // present.
                        if (character.media.image == null || character.media.image.Length == 0)
                        {
                            currState.characters.Add(GamePlayScreenState.Character.NewStatic(character.name, character.npc_id, null));
                        }
                        else if (character.animation != null && character.animation.name != null)
                        {
                            currState.characters.Add(
                                GamePlayScreenState.Character.NewAnimated(
                                    character.name, 
                                    character.npc_id,
                                    character.animation.name));
                        }
                        else
                        {
                            // Image present but no animation name: the media token becomes the
                            // static image reference.
                            currState.characters.Add(
                                GamePlayScreenState.Character.NewStatic(
                                    character.name, 
                                    character.npc_id,
                                    character.media.token));
                        }
                    }
                }
            }

            return currState;
        }

        /// <summary>
        /// Packs the 11 text slots into a1 onwards (a0 emptied) so the filled ones come first in
        /// their original order, then strips HTML tags from the packed entries; eleven filled slots
        /// stay where they are. It changes the passed Texts object in place, so later readers of
        /// the same element see the changed slots.
        /// </summary>
        private void SortAndCleanTextsArray(ChapterDataResponse.Texts texts)
        {
            ti[0] = texts.a0;
            ti[1] = texts.a1;
            ti[2] = texts.a2;
            ti[3] = texts.a3;
            ti[4] = texts.a4;
            ti[5] = texts.a5;
            ti[6] = texts.a6;
            ti[7] = texts.a7;
            ti[8] = texts.a8;
            ti[9] = texts.a9;
            ti[10] = texts.a10;

            var len = 11;

            var n = 0;
            var n2 = 0;
            // Trace with only a1 = A and a3 = B filled. n=0 is empty, so everything shifts left,
            // putting A at 0 and B at 2; n=0 now holds A and n becomes 1. Slot 1 is empty, and a
            // shift puts B at 1. n becomes 2, the shift leaves every later slot empty and the loop
            // stops, giving A, B, then nulls.
            while (n < len)
            {
                // A slot counts as empty when either the item or its text is null. n stays put
                // after a shift, so the item moved into slot n is tested next.
                if (ti[n] == null || ti[n].text == null)
                {
                    // borro antiguo y recorro
                    for (n2 = n; n2 < len - 1; n2++)
                    {
                        ti[n2] = ti[n2 + 1];
                        ti[n2 + 1] = null;
                    }

                    // si todo lo que queda despues es null, break
                    var breakIt = true;
                    for (n2 = n; n2 <= len - 1; n2++)
                    {
                        if (ti[n2] != null && ti[n2].text != null)
                        {
                            breakIt = false;
                        }
                    }
                    // Without this exit, a run of empty slots at the end would never advance n,
                    // because shifting keeps slot n empty, and the loop would not end.
                    if (breakIt)
                    {
                        break;
                    }
                }
                else
                {
                    n++;
                }
            }
            // LIMPIAR HTML 
            n = 0;
            // Each filled text is passed through Utils.RemoveHTMLTagsFromText, and the result is
            // written onto the same TextItem objects the element holds. The cleaned text therefore
            // reaches the element even when the write-back below is skipped.
            for (; n < len; n++)
            {
                if (ti[n] != null && ti[n].text != null)
                {
                    var ss = ti[n].text;
                    ss = Utils.RemoveHTMLTagsFromText(ss);
                    ti[n].text = ss;
                }
            }
            // END LIMPIAR HTML 

            // With all eleven slots filled nothing moved, and a1 to a10 cannot hold eleven texts.
            if (ti[10] != null)
            {
                return;
            }
            // The write-back is offset by one: packed slot 0 goes to a1, slot 9 goes to a10 and a0
            // is cleared. With the trace above, the element ends with a1 = A, a2 = B and a3 to a10
            // null.
            texts.a0 = null;
            texts.a1 = ti[0];
            texts.a2 = ti[1];
            texts.a3 = ti[2];
            texts.a4 = ti[3];
            texts.a5 = ti[4];
            texts.a6 = ti[5];
            texts.a7 = ti[6];
            texts.a8 = ti[7];
            texts.a9 = ti[8];
            texts.a10 = ti[9];

        }

        /// <summary>
        /// Records image, vibrate and sound events from the plan. When the same event name appears
        /// more than once, the later event's file or plan replaces the earlier one's.
        /// </summary>
        private GamePlayScreenState ParseExtraEvents(ChapterDataResponse.RootObject response, GamePlayScreenState currState)
        {
            // EXTRA EVENTS INIT
            if (response.payload.plan != null && response.payload.plan.events != null)
            {
                for (var i = 0; i < response.payload.plan.events.Count; i++)
                {
                    var e = response.payload.plan.events[i];
                    if (e.name != null)
                    {
                        if (e.name.Equals("image"))
                        {
                            currState.events_hasImage = true;
                            currState.events_imageUrl = e.file;
                        }
                        if (e.name.Equals("vibrate"))
                        {
                            currState.events_hasVibrate = true;
                            // 0,75,25
                            var plan = "0";
                            // The pattern starts at "0" and appends each parameter followed by 25,
                            // so parameters 75 and 40 give "0,75,25,40,25"; with no parameters it
                            // stays "0".
                            for (var p = 0; p < e.parameters.Count; p++)
                            {
                                plan += ",";
                                plan += e.parameters[p];
                                plan += ",";
                                plan += "25";
                            }
                            currState.events_vibrationPlan = plan;
                        }
                        if (e.name.Equals("sound"))
                        {
                            currState.events_hasSound = true;
                            currState.events_soundUrl = e.file;
                        }
                    }
                }
            }

            return currState;
        }

        /// <summary>
        /// Both modes can be on at once, and neither is ever turned off here.
        /// </summary>
        private GamePlayScreenState ParseSMSorPhoneModes(ChapterDataResponse.RootObject response, GamePlayScreenState currState)
        {
            // SMS MODE & CALL MODE INIT
            if (response.payload.plan != null)
            {
                if (response.payload.plan.modes != null)
                {
                    if (response.payload.plan.modes.Contains("sms"))
                    {
                        currState.isSMSMode = true;
                    }
                    if (response.payload.plan.modes.Contains("call"))
                    {
                        currState.isCallMode = true;
                    }
                }
                // Copied whenever a plan exists, even if it lists no modes.
                currState.npc_id = response.payload.plan.npc_id;
            }
            return currState;
        }

        private GamePlayScreenState ParseFilters(ChapterDataResponse.RootObject chapterData, GamePlayScreenState currState)
        {
            // Stored as is. ParseSceneElements consults it only for a speaking "me" element with a
            // single text, to choose between thoughts and a spoken line.
            currState.filters = chapterData.payload.plan.filters;
            return currState;
        }


        /// <summary>
        /// Walks every plan element and lets each speaking "me", "narrative" or "npc" element set
        /// the scene's panel flags and text. Flags only turn on, while the text and header are
        /// overwritten, so with several speakers the last one's text is kept. Non-speaking elements
        /// and other types change nothing.
        /// </summary>
        private GamePlayScreenState ParseSceneElements(ChapterDataResponse.RootObject chapterData, GamePlayScreenState currState)
        {
            if (chapterData.payload.plan != null && chapterData.payload.plan.elements != null)
            {
                for (var i = 0; i < chapterData.payload.plan.elements.Count; i++)
                {
                    var e = chapterData.payload.plan.elements[i];

                    if (e.type.Equals("me"))
                    {
                        if (e.speaker)
                        {
                            // An input label takes precedence over texts: the scene shows an input
                            // panel with that label's placeholder, and no answer or line is read.
                            var inputLabel = GetElementInputLabel(e);
                            if (inputLabel != null)
                            {
                                currState.sceneHasInputPanel = true;
                                currState.sceneInputPanelPlaceholderText = inputLabel.placeholder;
                            }
                            else if (e.texts.a2.text == null)
                            {
                                // Only one text is left after packing, so a1 is shown as a single
                                // line. The "thoughts" filter decides whether it is flagged as
                                // thoughts or as a spoken line; the header is set the same way in
                                // both branches.
                                if (currState.filters.Contains("thoughts"))
                                {
                                    currState.text = RemoveDamnedEmojis(e.texts.a1.text);
                                    // The alias is used unless it is null or empty, in which case
                                    // the element name is used.
                                    if (string.IsNullOrEmpty(e.name_alias))
                                    {
                                        currState.npcHeaderText = e.name;
                                    }
                                    else
                                    {
                                        currState.npcHeaderText = e.name_alias;
                                    }
                                    currState.sceneHasMeThoughts = true;
                                }
                                else
                                {
                                    currState.text = RemoveDamnedEmojis(e.texts.a1.text);
                                    if (string.IsNullOrEmpty(e.name_alias))
                                    {
                                        currState.npcHeaderText = e.name;
                                    }
                                    else
                                    {
                                        currState.npcHeaderText = e.name_alias;
                                    }
                                    currState.sceneHasMe = true;
                                }
                            }
                            else
                            {
                                // Two or more packed texts make this a choice. Both lists are
                                // cleared first so that only this element's answers remain. Then
                                // a1 to a10 are appended in slot order, skipping empty ones, so
                                // each text's index matches its value's index.
                                currState.sceneHasAnswers = true;
                                currState.answerTexts.Clear();
                                currState.answerTextsValue.Clear();
                                if (e.texts.a1 != null && e.texts.a1.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a1.text));
                                    currState.answerTextsValue.Add(e.texts.a1.value);
                                }
                                if (e.texts.a2 != null && e.texts.a2.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a2.text));
                                    currState.answerTextsValue.Add(e.texts.a2.value);
                                }
                                if (e.texts.a3 != null && e.texts.a3.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a3.text));
                                    currState.answerTextsValue.Add(e.texts.a3.value);
                                }
                                if (e.texts.a4 != null && e.texts.a4.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a4.text));
                                    currState.answerTextsValue.Add(e.texts.a4.value);
                                }
                                if (e.texts.a5 != null && e.texts.a5.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a5.text));
                                    currState.answerTextsValue.Add(e.texts.a5.value);
                                }
                                if (e.texts.a6 != null && e.texts.a6.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a6.text));
                                    currState.answerTextsValue.Add(e.texts.a6.value);
                                }
                                if (e.texts.a7 != null && e.texts.a7.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a7.text));
                                    currState.answerTextsValue.Add(e.texts.a7.value);
                                }
                                if (e.texts.a8 != null && e.texts.a8.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a8.text));
                                    currState.answerTextsValue.Add(e.texts.a8.value);
                                }
                                if (e.texts.a9 != null && e.texts.a9.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a9.text));
                                    currState.answerTextsValue.Add(e.texts.a9.value);
                                }
                                if (e.texts.a10 != null && e.texts.a10.text != null)
                                {
                                    currState.answerTexts.Add(RemoveDamnedEmojis(e.texts.a10.text));
                                    currState.answerTextsValue.Add(e.texts.a10.value);
                                }

                            }

                        }
                    }
                    else if (e.type.Equals("narrative"))
                    {
                        // A narrative element shows the joined texts and leaves the header
                        // untouched.
                        if (e.speaker)
                        {
                            currState.sceneHasNarrative = true;
                            currState.text = ReadBuildTextFromElement(e);
                        }
                    }
                    else if (e.type.Equals("npc"))
                    {
                        if (e.speaker)
                        {
                            currState.sceneHasNPC = true;
                            currState.npcHeaderText = e.name_alias;
                            // Same fallback as for "me": the alias is used unless it is null or
                            // empty, in which case the element name is used.
                            if (currState.npcHeaderText == null || (currState.npcHeaderText != null && currState.npcHeaderText.Length == 0))
                            {
                                currState.npcHeaderText = e.name;
                            }
                            // The NPC line joins all slots; gender, name, zoom and face are copied
                            // from the same element.
                            currState.text = ReadBuildTextFromElement(e);
                            currState.gender = e.gender;
                            currState.npcName = e.name;
                            currState.npcZoom = e.zoom;
                            currState.npcFace = e.face;
                        }
                    }
                }
            }

            return currState;
        }

        /// <summary>
        /// Returns the first of inputs a1 to a5 with a non-empty label, checked in that order; a0
        /// is never checked. It returns null when there are no inputs, the element is not speaking
        /// or no label is set.
        /// </summary>
        private ChapterDataResponse.InputLabel GetElementInputLabel(ChapterDataResponse.Element el)
        {
            if (el.inputs != null)
            {
                if (el.speaker)
                {
                    if (el.inputs.a1 != null && !string.IsNullOrEmpty(el.inputs.a1.label))
                    {
                        return el.inputs.a1;
                    }
                    else if (el.inputs.a2 != null && !string.IsNullOrEmpty(el.inputs.a2.label))
                    {
                        return el.inputs.a2;
                    }
                    else if (el.inputs.a3 != null && !string.IsNullOrEmpty(el.inputs.a3.label))
                    {
                        return el.inputs.a3;
                    }
                    else if (el.inputs.a4 != null && !string.IsNullOrEmpty(el.inputs.a4.label))
                    {
                        return el.inputs.a4;
                    }
                    else if (el.inputs.a5 != null && !string.IsNullOrEmpty(el.inputs.a5.label))
                    {
                        return el.inputs.a5;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Joins the texts of slots a0 to a10 in order with no separator, skipping null items or
        /// texts. For example, a1 "Hi " and a2 "there" give "Hi there"; with no slot filled, it
        /// returns an empty string.
        /// </summary>
        private string ReadBuildTextFromElement(ChapterDataResponse.Element el)
        {
            string s = string.Empty;

            if (el.texts.a0 != null && el.texts.a0.text != null)
            {
                s += el.texts.a0.text;
            }

            if (el.texts.a1 != null && el.texts.a1.text != null)
            {
                s += el.texts.a1.text;
            }
            if (el.texts.a2 != null && el.texts.a2.text != null)
            {
                s += el.texts.a2.text;
            }
            if (el.texts.a3 != null && el.texts.a3.text != null)
            {
                s += el.texts.a3.text;
            }
            if (el.texts.a4 != null && el.texts.a4.text != null)
            {
                s += el.texts.a4.text;
            }
            if (el.texts.a5 != null && el.texts.a5.text != null)
            {
                s += el.texts.a5.text;
            }
            if (el.texts.a6 != null && el.texts.a6.text != null)
            {
                s += el.texts.a6.text;
            }
            if (el.texts.a7 != null && el.texts.a7.text != null)
            {
                s += el.texts.a7.text;
            }
            if (el.texts.a8 != null && el.texts.a8.text != null)
            {
                s += el.texts.a8.text;
            }
            if (el.texts.a9 != null && el.texts.a9.text != null)
            {
                s += el.texts.a9.text;
            }
            if (el.texts.a10 != null && el.texts.a10.text != null)
            {
                s += el.texts.a10.text;
            }

            // Surrogate pairs are stripped from the joined string as a whole.
            return RemoveDamnedEmojis(s);
        }

        /// <summary>
        /// Removes UTF-16 surrogates, which is how characters above U+FFFF, such as most emoji, are
        /// stored in a .NET string. Each hit drops the surrogate and the char after it.
        /// </summary>
        private string RemoveDamnedEmojis(string s)
        {
            var n = 0;
            // The bound keeps n + 1 inside the string, so Remove(n, 2) always has two chars to
            // take; an empty string skips the loop. Example: "a😀b" is 'a', two surrogates, then
            // 'b'. At n=0 'a' passes; at n=1 the surrogate is hit and two chars are removed,
            // leaving "ab", and the loop ends because 1 is not below 1.
            while (n < s.Length - 1)
            {
                if (s[n] >= 0xD800 && s[n] <= 0xDFFF)
                {
                    // n is not advanced after a removal, so adjacent emoji are removed one after
                    // another.
                    s = s.Remove(n, 2);
                }
                else
                {
                    n++;
                }
            }
            return s;
        }

        #endregion SUB-PARSING
    }
}
