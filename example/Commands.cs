// The host's input and screen: reads the commands of shared/SCENE.md, runs a frame after each and
// prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Commands
{
    readonly Scene scene;

    public Commands(Scene scene)
    {
        this.scene = scene;
    }

    /// <summary>The first frame, then each command until quit, the end of input or Application.Quit.</summary>
    public static void Run(Scene scene, TextReader input, TextWriter output)
    {
        var commands = new Commands(scene);
        Engine.quitRequested = false;
        Engine.Frame();
        output.Write(commands.Screen());
        string line;
        while (!Engine.quitRequested && (line = input.ReadLine()) != null && line.Trim() != "quit")
            output.Write(commands.Execute(line));
    }

    /// <summary>Runs one command and a frame, and returns the screen, or one line saying what is wrong.</summary>
    public string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 3);
        string arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
        string error = null;
        switch (words[0])
        {
            case "click":
                GameObject clicked = Find(arg, out error);
                Button button = clicked?.GetComponent<Button>();
                if (clicked != null && button == null) error = $"not a button: {arg}";
                else if (button != null && button.interactable) Engine.Run(button.onClick.Invoke);
                break;
            case "type":
                GameObject typed = Find(arg, out error);
                InputField field = typed?.GetComponent<InputField>();
                if (typed != null && field == null) error = $"not an input field: {arg}";
                else if (field != null) Engine.Run(() => { field.caretPosition = rest.Length; field.text = rest; });
                break;
            case "key":
                if (Enum.TryParse(arg, out KeyCode key)) Engine.PressKey(key);
                else error = $"unknown key: {arg}";
                break;
            case "drag":
                GameObject dragged = Find(arg, out error);
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float dy)) error ??= "usage: drag PATH DY";
                else if (dragged != null) Drag(dragged.transform, dy);
                break;
            case "wait":
                if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) Engine.Wait(seconds);
                else error = "usage: wait SECONDS";
                break;
            case "pause":
            case "resume":
                Engine.ApplicationPause(words[0] == "pause");
                break;
            default:
                error = $"unknown command: {words[0]}";
                break;
        }
        if (error != null) return error + "\n";
        Engine.Frame();
        return Screen();
    }

    // Pointer down on the object, moves over several frames, release: the events go to the
    // nearest handler in the object or its parents, as the event system sends them.
    void Drag(Transform target, float dy)
    {
        Vector2 start = target.position;
        var pointer = new PointerEventData { position = start };
        Engine.MovePointer(start);
        Engine.Run(() => target.GetComponentInParent<IPointerDownHandler>()?.OnPointerDown(pointer));
        const int steps = 10;
        for (int i = 1; i <= steps; i++)
        {
            Engine.Frame();
            pointer.position = new Vector2(start.x, start.y + dy * i / steps);
            Engine.MovePointer(pointer.position);
            Engine.Run(() => target.GetComponentInParent<IDragHandler>()?.OnDrag(pointer));
        }
        Engine.Frame();
        Engine.Run(() => target.GetComponentInParent<IPointerUpHandler>()?.OnPointerUp(pointer));
    }

    /// <summary>
    /// The one visible object whose path ends with PATH; a number in PATH stands for the N-th
    /// visible child.
    /// </summary>
    public GameObject Find(string path, out string error)
    {
        string[] parts = path.Split('/');
        bool EndsWith((string name, string index, string shown)[] steps)
        {
            int skip = steps.Length - parts.Length;
            return skip >= 0 && parts.Select((part, i) => steps[skip + i].name == part || steps[skip + i].index == part).All(match => match);
        }
        var found = Visible().Where(v => EndsWith(v.path)).ToList();
        error = found.Count == 1 ? null : found.Count == 0 ? $"nothing visible matches {path}" : $"{found.Count} objects match {path}";
        return found.Count == 1 ? found[0].go : null;
    }

    /// <summary>The panel that shows, then every visible text, field, button and image, then the clipboard.</summary>
    public string Screen()
    {
        var screen = new StringBuilder();
        var panels = UIManager.Instance.registeredPanels.Where(p => p.panelObject.activeInHierarchy).Select(p => p.panelType);
        screen.AppendLine($"== {string.Join(", ", panels)} ==");
        foreach (var (go, path) in Visible())
        {
            var parts = new List<string>();
            if (go.GetComponent<Text>() is Text text) parts.Add(Quote(text.text));
            if (go.GetComponent<TMP_Text>() is TMP_Text tmp) parts.Add("TMP " + Quote(tmp.text));
            if (go.GetComponent<InputField>() is InputField field) parts.Add("input " + Quote(field.text));
            if (go.GetComponent<Button>() is Button button) parts.Add(button.interactable ? "button" : "button (not interactable)");
            if (go.GetComponent<Image>() is Image image)
                parts.Add("image" + (image.sprite != null ? " " + image.sprite.name : "")
                    + (image.color.a < 1 ? " alpha " + image.color.a.ToString("0.##", CultureInfo.InvariantCulture) : ""));
            if (parts.Count > 0)
                screen.AppendLine($"{string.Join("/", path.Select(seg => seg.shown))}: {string.Join(", ", parts)}");
        }
        if (!string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
            screen.AppendLine("clipboard:").AppendLine(GUIUtility.systemCopyBuffer);
        return screen.ToString();
    }

    static string Quote(string text) => "\"" + text.Replace("\n", "\\n") + "\"";

    // Each visible object under the canvas with its path: every step has its name, its index
    // among the visible children, and what the screen shows (the name, or the index where
    // visible siblings share the name).
    List<(GameObject go, (string name, string index, string shown)[] path)> Visible()
    {
        var all = new List<(GameObject, (string, string, string)[])>();
        void Walk(Transform parent, (string, string, string)[] path)
        {
            var children = parent.Cast<Transform>().Where(c => c.gameObject.activeSelf).ToList();
            for (int i = 0; i < children.Count; i++)
            {
                string name = children[i].gameObject.name, index = i.ToString();
                bool shared = children.Count(c => c.gameObject.name == name) > 1;
                var step = path.Append((name, index, shared ? index : name)).ToArray();
                all.Add((children[i].gameObject, step));
                Walk(children[i], step);
            }
        }
        Walk(scene.canvas.transform, new (string, string, string)[0]);
        return all;
    }
}
