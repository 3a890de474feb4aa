// The example host: plays Unity's part for the program's scripts on the engine stand-in. It builds
// the scenes and prefabs (Scenes.cs), runs frames, and reads the user's clicks, slider drags and
// mouse moves as typed commands, one a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    private const string kUsage = "commands: click PATH | slide PATH VALUE | choose PATH INDEX | mouse X Y [down] | wait SECONDS | show PATH | scene NAME | quit";

    public static int Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Main Menu");
        Console.WriteLine(kUsage);
        Frame();
        string line;
        while (!PlayerLoop.Quitting && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length > 0)
            {
                try
                {
                    Run(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("player: " + e.Message);
                }
            }
        }
        PlayerLoop.UnloadScene();
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    /// <summary>
    /// Splits at the first space only, so a path keeps its own spaces: "click
    /// Canvas/Background/Record" gives the command "click" and the path "Canvas/Background/Record".
    /// Commands that change state fall through to the Frame at the end; "wait" and "show" return
    /// before it.
    /// </summary>
    private static void Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "click":
                Button button = Usable<Button>(rest);
                // Exceptions from the button's listeners are logged through Debug.LogException, as
                // Unity logs a script error, and the session goes on; a missing or unusable
                // control still throws from Usable to the loop in Main.
                Safely(() => button.onClick.Invoke());
                break;
            case "slide":
                // "slide Canvas/TimeVisualizer 0.5" cuts into the path "Canvas/TimeVisualizer" and
                // the value "0.5"; InvariantCulture makes "." the decimal point whatever the
                // machine's locale.
                Slider slider = Usable<Slider>(LastWordCut(rest, out string value));
                Safely(() => slider.value = float.Parse(value, CultureInfo.InvariantCulture));
                break;
            case "choose":
                Usable<Dropdown>(LastWordCut(rest, out string index)).value = int.Parse(index);
                break;
            case "mouse":
                string[] xy = rest.Split(' ');
                // "mouse 120 300 down" sets the pointer to (120, 300) with the button held; a
                // third word other than "down", or none, means released. Fewer than two numbers
                // throws, and Main prints the error.
                PlayerLoop.SetPointer(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), xy.Length > 2 && xy[2] == "down");
                break;
            case "wait":
                // Runs frames about 16 ms apart until game time reaches the end, so the loop
                // depends on Time.time advancing as frames run; a zero or negative wait runs no
                // frame.
                float end = Time.time + float.Parse(rest, CultureInfo.InvariantCulture);
                while (Time.time < end && !PlayerLoop.Quitting)
                {
                    Frame();
                    Thread.Sleep(16);
                }
                return;
            case "show":
                // Prints without running a frame, so looking at an object changes nothing.
                Show(rest, Find(rest));
                return;
            case "scene":
                SceneManager.LoadScene(rest);
                break;
            default:
                throw new ArgumentException(kUsage);
        }
        Frame();
    }

    /// <summary>
    /// Compares the scene name before and after one engine frame, so a load asked for by a command
    /// or by a script is reported on the frame that performs it.
    /// </summary>
    private static void Frame()
    {
        string scene = PlayerLoop.SceneName;
        PlayerLoop.Frame();
        if (PlayerLoop.SceneName != scene)
        {
            Console.WriteLine($"player: scene \"{PlayerLoop.SceneName}\" loaded");
        }
    }

    private static void Safely(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// "a b 3" sets last to "3" and returns "a b". Text with no space gives index -1: last becomes
    /// the whole text and Substring(0, -1) throws, which Main reports.
    /// </summary>
    private static string LastWordCut(string text, out string last)
    {
        int space = text.LastIndexOf(' ');
        last = text.Substring(space + 1);
        return text.Substring(0, space);
    }

    /// <summary>
    /// Refuses a control a user could not press: inactive in the hierarchy, not interactable, or
    /// disabled. Find alone also returns inactive objects.
    /// </summary>
    private static T Usable<T>(string path) where T : Selectable
    {
        GameObject target = Find(path);
        T control = target.GetComponent<T>() ?? throw new ArgumentException($"{path} has no {typeof(T).Name}");
        if (!target.activeInHierarchy || !control.interactable || !control.enabled)
        {
            throw new InvalidOperationException($"{path} is not active or not interactable");
        }
        return control;
    }

    /// <summary>
    /// A path of names from a root object, inactive ones included; "Name[k]" is the k-th of that name.
    /// </summary>
    public static GameObject Find(string path)
    {
        // Starts from the scene roots; each part of the path picks among the children of the
        // previous match.
        IEnumerable<Transform> level = PlayerLoop.Roots.Select(r => r.transform);
        Transform found = null;
        foreach (string part in path.Split('/'))
        {
            // "Left[1]" gives the name "Left" and the zero-based index 1, the second child of that
            // name; a part without brackets takes index 0.
            Match indexed = Regex.Match(part, @"^(.*)\[(\d+)\]$");
            string name = indexed.Success ? indexed.Groups[1].Value : part;
            // ElementAtOrDefault gives null when fewer objects have that name, which becomes the
            // error below.
            found = level.Where(t => t.name == name).ElementAtOrDefault(indexed.Success ? int.Parse(indexed.Groups[2].Value) : 0);
            if (found == null)
            {
                throw new ArgumentException($"no object {path}");
            }
            // parent.GetChild is bound to this match when the delegate is made, and level is only
            // enumerated in the next pass.
            Transform parent = found;
            level = Enumerable.Range(0, parent.childCount).Select(parent.GetChild);
        }
        return found.gameObject;
    }

    /// <summary>
    /// Prints the object's active state and each component's public state, as an inspector would.
    /// </summary>
    private static void Show(string path, GameObject target)
    {
        Console.WriteLine($"{path}: active {target.activeInHierarchy} (self {target.activeSelf}), {target.transform.childCount} children");
        foreach (Component component in target.GetComponents<Component>())
        {
            Console.WriteLine("  " + component.GetType().Name);
            // Walks from the component's own type up to, but not including, Component;
            // DeclaredOnly lists each member once, at the level that declares it.
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                foreach (PropertyInfo property in type.GetProperties(flags).Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && Shown(p.PropertyType)))
                {
                    Console.WriteLine($"    {property.Name}: {Format(property.GetValue(component))}");
                }
                foreach (FieldInfo field in type.GetFields(flags).Where(f => Shown(f.FieldType)))
                {
                    Console.WriteLine($"    {field.Name}: {Format(field.GetValue(component))}");
                }
            }
        }
    }

    /// <summary>
    /// The name test also drops the generic UnityEvent types and any other type whose name starts
    /// that way.
    /// </summary>
    private static bool Shown(Type type) =>
        !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(UnityEvent) && !type.Name.StartsWith("UnityEvent");

    private static string Format(object value)
    {
        // string comes before IEnumerable so text prints quoted rather than as a list of
        // characters; collections format each item again, so a List<int> of 1 and 2 prints "[1,
        // 2]".
        switch (value)
        {
            case null:
                return "null";
            case string text:
                return "\"" + text.Replace("\n", "\\n") + "\"";
            case float number:
                return number.ToString("R", CultureInfo.InvariantCulture);
            case IEnumerable items:
                return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
            default:
                return value.ToString();
        }
    }
}
