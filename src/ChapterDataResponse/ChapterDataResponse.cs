/*
 * Models the reply that carries one story plan. RootObject wraps a Payload that holds the Plan,
 * the Place and follow-up Events. A Plan lists Elements. Each element has eleven named text slots
 * (a0 to a10) and five named input slots (a1 to a5) as fields rather than arrays, and the plan
 * adds events and function calls whose arguments arrive as string lists. Element.DebugLog is the
 * only member with logic; it flattens one element into a log line. The two input-params classes at
 * the end are standalone shapes, not part of the reply tree.
 */
using System;
using System.Collections.Generic;


namespace ChapterDataResponse 
{
    [Serializable]
    public class TextItem
    {
        public string text;
        public int value;
    }

    /// <summary>
    /// Texts are held in fixed named slots rather than a list, so code reaches each one by field
    /// name. DebugLog reads a1 to a10 but never a0.
    /// </summary>
    [Serializable]
    public class Texts
    {
        public TextItem a1;
        public TextItem a2;
        public TextItem a3;
        public TextItem a4;
        public TextItem a5;
        public TextItem a6;
        public TextItem a7;
        public TextItem a8;
        public TextItem a9;
        public TextItem a10;
        public TextItem a0;
    }

    [Serializable]
    public class Media
    {
        public string image;
        public string token;
        public string thumb;
    }

    [Serializable]
    public class InputLabel
    {
        public string label;
        public string placeholder;
        /// <summary>
        /// Position of this input. Inputs has exactly five slot fields, so no more than five inputs
        /// can be held.
        /// </summary>
        public int index;
    }

    [Serializable]
    public class Inputs
    {
        public InputLabel a1;
        public InputLabel a2;
        public InputLabel a3;
        public InputLabel a4;
        public InputLabel a5;
    }
        
    [Serializable]
    public class Animation
    {
        public string name;
    }

    [Serializable]
    public class Element
    {
        public string name;
        public string face;
        public int npc_id;
        /// <summary>
        /// Must be non-null before DebugLog runs, because DebugLog reads the slots through it
        /// without checking texts itself.
        /// </summary>
        public Texts texts;
        public bool zoom;
        public string gender;
        public Animation animation;
        public Media media;
        public bool speaker;
        public string type;
        public string thumb;
        public string name_alias;
        public Inputs inputs;

        /// <summary>
        /// Starts with "el.name=" and "el.type = ", then goes through a1 to a10 in order and
        /// appends each slot whose object and text are both non-null. For name Guard, type talk and
        /// only a3 set to Hi, the result is "el.name=Guard el.type = talk a3.text=Hi ". Empty slots
        /// add nothing, and a10 is appended without a trailing space.
        /// </summary>
        public string DebugLog()
        {
            string logStr = "el.name=" + name + " ";
            logStr += "el.type = " + type + " ";

            // Both checks are needed: a slot may be missing, or present with no text.
            if (texts.a1 != null && texts.a1.text != null)
            {
                logStr += "a1.text=" + texts.a1.text + " ";
            }

            if (texts.a2 != null && texts.a2.text != null)
            {
                logStr += "a2.text=" + texts.a2.text + " ";
            }

            if (texts.a3 != null && texts.a3.text != null)
            {
                logStr += "a3.text=" + texts.a3.text + " ";
            }

            if (texts.a4 != null && texts.a4.text != null)
            {
                logStr += "a4.text=" + texts.a4.text + " ";
            }

            if (texts.a5 != null && texts.a5.text != null)
            {
                logStr += "a5.text=" + texts.a5.text + " ";
            }

            if (texts.a6 != null && texts.a6.text != null)
            {
                logStr += "a6.text=" + texts.a6.text + " ";
            }

            if (texts.a7 != null && texts.a7.text != null)
            {
                logStr += "a7.text=" + texts.a7.text + " ";
            }

            if (texts.a8 != null && texts.a8.text != null)
            {
                logStr += "a8.text=" + texts.a8.text + " ";
            }

            if (texts.a9 != null && texts.a9.text != null)
            {
                logStr += "a9.text=" + texts.a9.text + " ";
            }

            if (texts.a10 != null && texts.a10.text != null)
            {
                logStr += "a10.text=" + texts.a10.text;
            }

            return logStr;
        }
    }

    [Serializable]
    public class PlanEvent
    {
        public string file;
        public string name;
        public string type;
        /// <summary>
        /// Arguments arrive as plain strings in list order.
        /// </summary>
        public List<string> parameters;                    
    }

    [Serializable]
    public class Function
    {
        public string method;
        public List<string> parameters;        
    }

    [Serializable]
    public class Plan
    {
        public string id;
        public List<string> modes;
        public List<Element> elements;
        public List<string> filters;
        public List<PlanEvent> events;
        public bool first;
        public List<Function> functions;
        public int npc_id;
    }

    [Serializable]
    public class Place
    {
        public int id;
        public string token;
        public string image;
    }

    [Serializable]
    public class Urls
    {
        public string android;
        public string ios;
        public string web;
    }

    [Serializable]
    public class Promote
    {
        public string game;
        public string icon;
        public Urls urls;
    }

    [Serializable]
    public class Chapter
    {
        public NextChapter next;
        public string state;
    }

    [Serializable]
    public class Events
    {
        public Promote promote;
        public string bank;
        public Chapter chapter;
    }

    [Serializable]
    public class Payload
    {        
        public Plan plan;
        public Place place;
        public Events events;
    }    

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {        
        /// <summary>
        /// The only member added on top of poco.BaseRootObject.
        /// </summary>
        public Payload payload;
    }

    /// <summary>
    /// Unlike the types around it, this class is not marked [Serializable].
    /// </summary>
    public class InputParamsSelectedAnswer
    {
        public string[] answers;

        public string serialize()
        {
            string json = string.Empty;

            return json;
        }
    }
    [Serializable]
    public class InputParamsAnswer
    {
        public int value;
        public string api;
    }
}
