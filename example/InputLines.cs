// Device input read as lines (blank lines and lines starting with # are skipped), fed to the engine frame by frame.
// Screen points are pixels of the 1080 x 1920 screen, origin bottom-left. After each line the frames run on for its
// effect (and, in the game, until input is no longer locked, at most 10 s more).
//   tap X Y               touch and left mouse button down and up at X Y (a tap in the game, a click in the editor)
//   drag X1 Y1 X2 Y2 [S]  touch drag from X1 Y1 to X2 Y2 over S seconds (default 0.3)
//   press NAME [N]        click the Nth (default 1st) active, interactable button on an object named NAME (or NAME(Clone))
//   back                  the device back key
//   wait S                run S seconds
//   rdrag X1 Y1 X2 Y2     right mouse button drag (editor: pan)
//   scroll D              mouse wheel by D (editor: zoom)
//   mclick                middle mouse button click (editor: reset view)
//   type NAME TEXT        set the text of the input field on object NAME (TEXT may hold spaces, or be empty)
//   slide NAME V          move the slider on object NAME to V
//   color R G B [A]       pick a colour (0..1) in the colour picker
//   handles               game: print the screen point of each handle a tap can trigger now
//   quit                  end the run
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class InputLines
{
    /// <summary>A line this reader cannot read (unknown words, missing or bad numbers, no such object).</summary>
    public sealed class BadLine : Exception
    {
        public BadLine(string message) : base(message) { }
    }

    /// <summary>Runs one line and the frames after it; false once the run should end (quit).</summary>
    public static bool Run(string line)
    {
        var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string A(int i) => i < w.Length ? w[i] : throw new BadLine("'" + w[0] + "' needs more words");
        float F(int i) => float.TryParse(A(i), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new BadLine("not a number: " + w[i]);
        Vector2 P(int i) => new Vector2(F(i), F(i + 1));
        switch (w[0])
        {
            case "tap":
                FakeInput.Tap(P(1));
                Settle(1.5f);
                break;
            case "drag":
                float seconds = w.Length > 5 ? F(5) : 0.3f;
                FakeInput.Drag(P(1), P(3), Mathf.Max(1, Mathf.RoundToInt(seconds / Host.FrameTime)));
                Settle(seconds + 1.2f);
                break;
            case "press":
                if (!Press(A(1), w.Length > 2 ? (int)F(2) : 1)) Console.WriteLine("[example] no active button '" + w[1] + "'");
                Settle(1.2f);
                break;
            case "back":
                FakeInput.Key(KeyCode.Escape);
                Settle(1.2f);
                break;
            case "wait":
                Host.RunSeconds(F(1));
                break;
            case "rdrag":
                FakeInput.MouseMove(P(1));
                FakeInput.MouseButton(1, true);
                for (int i = 1; i <= 10; i++) FakeInput.MouseMove(Vector2.Lerp(P(1), P(3), i / 10f));
                FakeInput.MouseButton(1, false);
                Settle(0.25f);
                break;
            case "scroll":
                FakeInput.Scroll(F(1));
                Settle(0.1f);
                break;
            case "mclick":
                FakeInput.MouseButton(2, true);
                FakeInput.MouseButton(2, false);
                Settle(0.1f);
                break;
            case "type":
                var text = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                Find<InputField>(A(1)).text = text.Length > 2 ? text[2] : "";
                Settle(0.1f);
                break;
            case "slide":
                Find<Slider>(A(1)).value = F(2);
                Settle(0.1f);
                break;
            case "color":
                var picker = Object.FindObjectOfType<uCPf.ColorPicker>() ?? throw new BadLine("no active colour picker");
                picker.color = new Color(F(1), F(2), F(3), w.Length > 4 ? F(4) : 1f);
                Settle(0.1f);
                break;
            case "handles":
                var camera = (Object.FindObjectOfType<GameManager>() ?? throw new BadLine("no game running")).MainCamera;
                foreach (var h in Object.FindObjectsOfType<AxisContainer>().Where(h => h.CanBeTriggered(h.transform)))
                {
                    var p = camera.WorldToScreenPoint(h.transform.position);
                    Console.WriteLine(FormattableString.Invariant($"handle {p.x:0} {p.y:0}"));
                }
                break;
            case "quit":
                return false;
            default:
                throw new BadLine("unknown input line");
        }
        return !Host.QuitRequested;
    }

    /// <summary>Runs the line's frames, then (in the game) until input is unlocked, at most 10 s more.</summary>
    static void Settle(float seconds)
    {
        Host.RunSeconds(seconds);
        if (Object.FindObjectOfType<GameManager>() != null) Host.RunUntil(() => !GameManager.InputLocked, 10f);
    }

    static bool Press(string name, int nth)
    {
        var button = Object.FindObjectsOfType<Button>()
            .Where(b => (b.gameObject.name == name || b.gameObject.name == name + "(Clone)") && b.IsActive() && b.IsInteractable())
            .Skip(nth - 1).FirstOrDefault();
        return button != null && Ui.PressButton(button);
    }

    static T Find<T>(string name) where T : Component =>
        Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.name == name)
        ?? throw new BadLine("no active " + typeof(T).Name + " on an object named '" + name + "'");
}
