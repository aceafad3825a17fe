// The player's typed commands (tap, type, key, wait, screen), as a user drives the scene; the tests call the same methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>Runs one command line; returns the seconds to wait (wait), or 0.</summary>
    public static float Run(string line)
    {
        // Splits into at most three parts, so everything after the first argument stays one string
        // with its spaces: "tap A.B x y z" gives "tap", "A.B" and "x y z".
        var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line runs nothing and asks for no wait.
        if (parts.Length == 0) return 0;
        string rest = parts.Length > 2 ? parts[2] : null;
        switch (parts[0])
        {
            case "tap": Tap(Arg(parts), rest); break;
            case "type": TypeText(Arg(parts), rest ?? ""); break;
            // The key name is matched to a KeyCode without regard to case, so "escape" finds
            // Escape; an unknown name throws.
            case "key": EngineLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Arg(parts), true)); break;
            // The invariant culture makes "0.5" read as half a second on any system locale; the
            // caller does the waiting.
            case "wait": return float.Parse(Arg(parts), CultureInfo.InvariantCulture);
            case "screen": Console.Write(ScreenText()); break;
            case "quit": Application.Quit(); break;
            default: throw new ArgumentException("unknown command: " + parts[0]);
        }
        return 0;
    }

    static string Arg(string[] parts)
    {
        // parts[0] always exists here because Run has already returned on an empty line.
        if (parts.Length < 2) throw new ArgumentException("missing argument to " + parts[0]);
        return parts[1];
    }

    /// <summary>tap Type[#n].member [arg]: calls a public method, clicks a Button field or flips a Toggle field.</summary>
    public static void Tap(string target, string arg = null)
    {
        object owner; string member;
        var comp = Find(target, out member);
        var field = Member(comp, member, out owner);
        // A field that is found but is neither a Button nor a Toggle throws rather than falling
        // back to a method of the same name.
        if (field is Button button) { button.onClick.Invoke(); return; }
        if (field is Toggle toggle) { toggle.isOn = !toggle.isOn; return; }
        if (field != null) throw new ArgumentException(target + " is neither a Button nor a Toggle");
        var methods = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == member).ToList();
        if (methods.Count == 0) throw new ArgumentException("no public method or field " + target);
        var args = string.IsNullOrEmpty(arg) ? new string[0] : arg.Split(' ');
        // Picks the overload whose parameter count is closest to the argument count. OrderBy is
        // stable, so a tie goes to the first one GetMethods lists: with 2 arguments, overloads of
        // 1 and 3 parameters both differ by 1.
        var method = methods.OrderBy(m => Math.Abs(m.GetParameters().Length - args.Length)).First();
        var ps = method.GetParameters();
        var values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            // A string last parameter takes all remaining words. For (int, string) and "3 hello
            // world" this passes 3 and "hello world". A parameter with no word left gets null,
            // which Parse turns into its default.
            string text = i < args.Length ? (i == ps.Length - 1 && ps[i].ParameterType == typeof(string) ? string.Join(" ", args.Skip(i)) : args[i]) : null;
            // An engine-object argument names a field of the screen, as a scene button passes it (tap MyAccountScreen.UpdateUserName inputFieldUserName).
            values[i] = text != null && typeof(UnityEngine.Object).IsAssignableFrom(ps[i].ParameterType) ? Member(comp, text, out owner) : Parse(text, ps[i]);
        }
        // Reflection wraps any exception the called method throws in a TargetInvocationException.
        method.Invoke(comp, values);
    }

    /// <summary>type Type[#n].field text: sets an InputField's text.</summary>
    public static void TypeText(string target, string text)
    {
        string member; object owner;
        var comp = Find(target, out member);
        var value = Member(comp, member, out owner);
        // A screen may hold the Text an InputField shows instead of the field: that field.
        var input = value as InputField ?? EngineLoop.AllObjects.SelectMany(go => go.GetComponents<InputField>()).FirstOrDefault(f => value is Text && (object)f.textComponent == value);
        if (input == null) throw new ArgumentException(target + " is not an InputField");
        input.text = text;
        // Raising onEndEdit after setting the text runs the same handlers as a user who finishes
        // editing.
        if (input.onEndEdit != null) input.onEndEdit.Invoke(text);
    }

    /// <summary>Each active screen of the scene and the texts it shows.</summary>
    public static string ScreenText()
    {
        var sb = new StringBuilder();
        foreach (var go in Roots())
        {
            // Inactive screens are left out. Passing false below also skips texts and fields on
            // inactive children of an active screen.
            if (!go.activeInHierarchy) continue;
            sb.Append("[").Append(go.name).Append("]\n");
            // Only enabled, non-empty texts are printed, with line breaks shown as " / " so each
            // text stays on one output line.
            foreach (var text in go.GetComponentsInChildren<Text>(false))
                if (!string.IsNullOrEmpty(text.text) && text.enabled) sb.Append("  ").Append(text.gameObject.name).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
            foreach (var input in go.GetComponentsInChildren<InputField>(false))
                sb.Append("  ").Append(input.gameObject.name).Append(" = \"").Append(input.text).Append("\"\n");
        }
        return sb.ToString();
    }

    static IEnumerable<GameObject> Roots()
    {
        // A screen is a direct child of a top-level object named "Scene".
        return EngineLoop.AllObjects.Where(go => go.transform.parent != null && go.transform.parent.parent == null && go.transform.parent.name == "Scene");
    }

    static Component Find(string target, out string member)
    {
        int dot = target.IndexOf('.');
        if (dot < 0) throw new ArgumentException("expected Type.member: " + target);
        member = target.Substring(dot + 1);
        string typeName = target.Substring(0, dot);
        int n = 1;
        int hash = typeName.IndexOf('#');
        // The number after '#' counts from 1. "ButtonCloth#2.OnPointerClick" gives the type name
        // "ButtonCloth", n = 2 and the member "OnPointerClick".
        if (hash >= 0) { n = int.Parse(typeName.Substring(hash + 1)); typeName = typeName.Substring(0, hash); }
        // Matches on the short type name only; null entries, as from missing scripts, are skipped.
        var all = EngineLoop.AllObjects.SelectMany(go => go.GetComponents<Component>()).Where(c => c != null && c.GetType().Name == typeName).ToList();
        // A spawned row is also found by its prefab (object) name, through the component that has the method: tap ButtonCloth#2.OnPointerClick clicks its Button.
        string method = member;
        // The object-name lookup is tried only when no component of that type has a public method
        // named member. It replaces the type matches only if it finds something.
        if (!all.Any(c => HasMethod(c, method)))
        {
            var named = EngineLoop.AllObjects.Where(go => go.name == typeName).Select(go => go.GetComponents<Component>().FirstOrDefault(c => c != null && HasMethod(c, method))).Where(c => c != null).ToList();
            if (named.Count > 0) all = named;
        }
        // A scene button may call a screen that is hidden (the menu button opens the hidden menu).
        var found = all.Where(c => c.gameObject.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled)).ToList();
        // When nothing matching is active, hidden components are used too, in the same order.
        if (found.Count == 0) found = all;
        if (found.Count < n) throw new ArgumentException("no active " + typeName + (n > 1 ? " #" + n : ""));
        return found[n - 1];
    }

    static bool HasMethod(Component c, string name) => c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Any(m => m.Name == name);

    static object Member(object comp, string member, out object owner)
    {
        owner = comp;
        int index = -1;
        int br = member.IndexOf('[');
        // "answerObj[2]" gives the field "answerObj" and index 2, read from the list further down.
        if (br >= 0) { index = int.Parse(member.Substring(br + 1).TrimEnd(']')); member = member.Substring(0, br); }
        FieldInfo f = null;
        // DeclaredOnly with a walk up the base types finds private fields that a base class
        // declares, which a plain lookup on the derived type would miss.
        for (var t = comp.GetType(); t != null && f == null; t = t.BaseType)
            f = t.GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        // Null tells Tap there is no such field, so it goes on to look for a method.
        if (f == null) return null;
        object value = f.GetValue(comp);
        if (index >= 0) value = ((System.Collections.IList)value)[index];
        return value;
    }

    static object Parse(string text, ParameterInfo p)
    {
        var t = p.ParameterType;
        // A missing argument becomes the parameter's declared default, or else zero for value
        // types and null for others.
        if (text == null) return p.HasDefaultValue ? p.DefaultValue : (t.IsValueType ? Activator.CreateInstance(t) : null);
        if (t == typeof(string)) return text;
        if (t == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
        if (t == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
        // bool.Parse accepts "true" or "false" in any case and throws on anything else.
        if (t == typeof(bool)) return bool.Parse(text);
        if (t.IsEnum) return Enum.Parse(t, text, true);
        // Any other parameter type is passed as its default instead of being parsed from the text.
        return t.IsValueType ? Activator.CreateInstance(t) : null;
    }
}
