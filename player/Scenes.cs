// The scenes and prefabs of the program, as the Unity editor would hold them: each builder creates
// just the objects and components that the scripts look up.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scripts find these objects by name (DoubleSlider "Left" and "Right", TypeButtons "Canvas" and
/// "Done", OKMessageBox "Text" and "OK", FolderSelectMenu "Folders", "Open" and "Cancel"), so a
/// renamed object here breaks their lookups.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each builder runs only when its name is loaded. "Prefabs/Trim Area" is the name TrimButtons
    /// passes to Resources.Load.
    /// </summary>
    public static void Register()
    {
        PlayerLoop.RegisterScene("Main Menu", MainMenu);
        PlayerLoop.RegisterScene("Record UDP", Record);
        // The two playback scenes differ only in the playback component and in whether the
        // annotate buttons are built.
        PlayerLoop.RegisterScene("Playback Annotate", () => Playback(typeof(PhoneOrientationAndScreenFileAnnotate), true));
        PlayerLoop.RegisterScene("Playback Analyst", () => Playback(typeof(PhoneOrientationAndScreenFileAnalyst), false));
        PlayerLoop.RegisterScene("Compile Analyst Answers", () => Make("Compile Analyst Answers", null, typeof(CompileAnalystAnswers)));
        PlayerLoop.RegisterScene("Compile Data Interpolated", () => Make("Compile Data Interpolated", null, typeof(CompileDataInterpolated)));
        PlayerLoop.RegisterPrefab("Prefabs/Emotion Area", () => Segment("Emotion Area", typeof(EmotionAreaDoubleSlider)));
        PlayerLoop.RegisterPrefab("Prefabs/Attention Area", () => Segment("Attention Area", typeof(AttentionAreaDoubleSlider)));
        PlayerLoop.RegisterPrefab("Prefabs/Trim Area", () => Segment("Trim Area", typeof(TrimAreaDoubleSlider)));
    }

    private static void MainMenu()
    {
        // Every scene's camera carries an AudioSource.
        Make("Main Camera", null, typeof(AudioSource));
        // The MainMenu script sits on the canvas itself, beside the raycaster and event system.
        Transform canvas = Canvas(typeof(MainMenu));
        Transform background = Ui("Background", canvas, 0.3f, 0.3f, 0.7f, 0.7f).transform;
        Button("Record", background, 0.1f, 0.7f, 0.9f, 0.9f);
        Button("Annotate", background, 0.1f, 0.4f, 0.9f, 0.6f);
        Button("Analyst", background, 0.1f, 0.1f, 0.9f, 0.3f);
        Button("Quit", canvas, 0.9f, 0.9f, 1f, 1f);
        Ui("SessionLocation", canvas, 0f, 0f, 1f, 0.05f, typeof(Text));
        Phone("Rotating Phone", false, true);
        Phone("Pressure Phone", false, true);
    }

    private static void Record()
    {
        Make("Main Camera", null, typeof(AudioSource));
        // PhoneOrientationAndScreenUDP takes both listeners and the TcpConnection with
        // GetComponent on its own object, so all four must be on this one phone.
        Phone("Rotating Phone", true, true, typeof(PhoneOrientationAndScreenUDP), typeof(UdpDataListener), typeof(UdpAudioListener), typeof(TcpConnection));
        Phone("Picture Phone", true, false);
        Phone("Pressure Phone", false, true);
        Transform canvas = Canvas();
        Button("Play", canvas, 0.45f, 0.45f, 0.55f, 0.5f);
        Button("ReturnToMenu", canvas, 0.85f, 0.9f, 0.9f, 0.95f);
        Button("QuitProgram", canvas, 0.9f, 0.9f, 0.95f, 0.95f);
        Messages(canvas);
    }

    /// <summary>
    /// The annotate and analyst scenes share one layout; only the annotator has the mode and trim
    /// buttons.
    /// </summary>
    private static void Playback(Type playback, bool annotate)
    {
        Make("Main Camera", null, typeof(AudioSource));
        // DoubleSlider, FolderSelectMenu and TypeButtons reach this component with
        // FindObjectOfType<PhoneOrientationAndScreenFile>.
        Phone("Rotating Phone", true, true, playback);
        Phone("Picture Phone", true, false);
        Phone("Pressure Phone", false, true);

        Transform canvas = Canvas();
        Button("Attention Background", canvas, 0f, 0.33f, 1f, 0.35f);
        Button("Emotion Background", canvas, 0f, 0.26f, 1f, 0.28f);
        Ui("Time Hover Area", canvas, 0.05f, 0.36f, 0.95f, 0.42f, typeof(Image));
        Transform slider = Ui("TimeVisualizer", canvas, 0.05f, 0.38f, 0.95f, 0.40f, typeof(Slider)).transform;
        // The hierarchy is TimeVisualizer, then Handle Slide Area, then Handle, with
        // Time_Indicator under the handle.
        Transform handle = Ui("Handle", Ui("Handle Slide Area", slider, 0f, 0f, 1f, 1f).transform, 0f, 0f, 0.01f, 1f, typeof(Image)).transform;
        Ui("Time_Indicator", handle, 0f, 1f, 1f, 2f, typeof(Text));
        Ui("TimeText", canvas, 0.8f, 0.42f, 0.95f, 0.45f, typeof(Text));
        Button("Play", canvas, 0.45f, 0.45f, 0.55f, 0.5f);
        Button("Load", canvas, 0.05f, 0.9f, 0.1f, 0.95f);
        Button("Save", canvas, 0.1f, 0.9f, 0.15f, 0.95f);
        Button("ReturnToMenu", canvas, 0.85f, 0.9f, 0.9f, 0.95f);
        Button("QuitProgram", canvas, 0.9f, 0.9f, 0.95f, 0.95f);
        Ui("Emotion Legend", canvas, 0.7f, 0.05f, 0.95f, 0.2f, typeof(Image));
        Ui("Attention Legend", canvas, 0.4f, 0.05f, 0.65f, 0.2f, typeof(Image));
        // The legend scripts are added after Button() has made the Button that Legend.Awake looks
        // up.
        Button("Emotion Key", canvas, 0f, 0.26f, 0.03f, 0.28f).AddComponent<EmotionLegend>();
        Button("Attention Key", canvas, 0f, 0.33f, 0.03f, 0.35f).AddComponent<AttentionLegend>();

        // Mode Buttons and every panel fill the same area; TypeButtons.Awake hides its panel until
        // a segment is edited.
        Transform annotation = Ui("Annotation Buttons", canvas, 0.05f, 0.05f, 0.35f, 0.2f).transform;
        Transform modeButtons = Ui("Mode Buttons", annotation, 0f, 0f, 1f, 1f).transform;
        Panel("Emotion Buttons", annotation, typeof(EmotionButtons), "Excited", "Relaxed", "Bored", "Frustrated");
        Panel("Attention Buttons", annotation, typeof(AttentionButtons), "None", "Half", "Full");
        if (annotate)
        {
            Row(modeButtons, "New Emotion", "New Attention", "New Trim", "Edit", "Delete");
            // With no categories the trim panel's row holds only Done, across the full width.
            Panel("Trim Buttons", annotation, typeof(TrimButtons));
        }

        Transform files = Ui("FileSelection", canvas, 0.3f, 0.3f, 0.7f, 0.7f, typeof(FolderSelectMenu)).transform;
        Ui("Folders", files, 0.1f, 0.6f, 0.9f, 0.8f, typeof(Dropdown));
        Row(files, "Open", "Cancel");
        Messages(canvas);
    }

    private static void Messages(Transform canvas)
    {
        // Both boxes have a child named "Text", and each script finds its own by searching under
        // its box.
        Transform ok = Ui("OKMessage", canvas, 0.3f, 0.3f, 0.7f, 0.7f, typeof(Image), typeof(OKMessageBox)).transform;
        Ui("Text", ok, 0.1f, 0.3f, 0.9f, 0.9f, typeof(Text));
        Row(ok, "OK");
        Transform yesNo = Ui("YesNoMessage", canvas, 0.3f, 0.3f, 0.7f, 0.7f, typeof(Image), typeof(YesNoMessage)).transform;
        Ui("Text", yesNo, 0.1f, 0.3f, 0.9f, 0.9f, typeof(Text));
        Row(yesNo, "Yes", "No");
    }

    /// <summary>
    /// A timeline segment: a coloured band with a Left and a Right slider, each selectable.
    /// </summary>
    private static GameObject Segment(string name, Type type)
    {
        // With no parent the prefab is a root; TypeButtons instantiates copies under the canvas.
        // Left and Right each carry a Slider and a Button, because DoubleSlider reads both.
        GameObject segment = Make(name, null, typeof(RectTransform), typeof(Image), type);
        Ui("Left", segment.transform, 0f, 0f, 1f, 1f, typeof(Slider), typeof(Button));
        Ui("Right", segment.transform, 0f, 0f, 1f, 1f, typeof(Slider), typeof(Button));
        return segment;
    }

    /// <summary>
    /// A null parent leaves the object as a scene root, where Program's Find starts.
    /// </summary>
    private static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var gameObject = new GameObject(name, components);
        if (parent != null)
        {
            gameObject.transform.SetParent(parent);
        }
        return gameObject;
    }

    private static GameObject Ui(string name, Transform parent, float left, float bottom, float right, float top, params Type[] components)
    {
        // RectTransform comes first, so the transform can be cast below.
        GameObject gameObject = Make(name, parent, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        var rect = (RectTransform)gameObject.transform;
        // Anchors are fractions of the parent: (0.3, 0.3, 0.7, 0.7) fills the middle 40% both
        // ways.
        rect.anchorMin = new Vector2(left, bottom);
        rect.anchorMax = new Vector2(right, top);
        return gameObject;
    }

    private static GameObject Button(string name, Transform parent, float left, float bottom, float right, float top) =>
        Ui(name, parent, left, bottom, right, top, typeof(Image), typeof(Button));

    /// <summary>
    /// Buttons side by side across the parent.
    /// </summary>
    private static void Row(Transform parent, params string[] names)
    {
        // With n names, button i spans i/n to (i+1)/n across and the bottom fifth; "Yes", "No"
        // gives 0 to 0.5 and 0.5 to 1.
        for (int i = 0; i < names.Length; i++)
        {
            Button(names[i], parent, (float)i / names.Length, 0f, (float)(i + 1) / names.Length, 0.2f);
        }
    }

    /// <summary>
    /// A segment type's panel: its category buttons and Done.
    /// </summary>
    private static void Panel(string name, Transform parent, Type buttons, params string[] categories)
    {
        // Done is always appended last; four emotions make five buttons, each 0.2 wide.
        Row(Ui(name, parent, 0f, 0f, 1f, 1f, buttons).transform, categories.Concat(new[] { "Done" }).ToArray());
    }

    /// <summary>
    /// The name "Canvas" is what TypeButtons passes to GameObject.Find.
    /// </summary>
    private static Transform Canvas(params Type[] components) =>
        Make("Canvas", null, new[] { typeof(RectTransform), typeof(GraphicRaycaster), typeof(EventSystem) }.Concat(components).ToArray()).transform;

    /// <summary>
    /// A phone model: its screen and its 14 x 7 pressure plates named "row_column".
    /// </summary>
    private static GameObject Phone(string name, bool screen, bool plates, params Type[] components)
    {
        GameObject phone = Make(name, null, components);
        if (screen)
        {
            Make("Screen", phone.transform, typeof(MeshRenderer));
        }
        // 14 rows by 7 columns make 98 plates, "0_0" to "13_6"; plates false skips the loop.
        for (int i = 0; plates && i < 14; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                Make($"{i}_{j}", phone.transform, typeof(MeshRenderer));
            }
        }
        return phone;
    }
}
