// Stand-in for the Unity engine (headless, no device): Input, Touch, KeyCode, Gyroscope, SystemInfo, fed frame by frame
// by the host through UnityEngine.Headless.FakeInput. One finger; touches also drive mouse button 0, as on a device.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public partial struct Touch
    {
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public float deltaTime { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public partial class Gyroscope
    {
        public Quaternion attitude => Quaternion.identity;
    }

    public static partial class SystemInfo
    {
        public static bool supportsGyroscope => false;
    }

    public static partial class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        static KeyCode keyDown;
        static Vector2 mouseDelta;
        static float scroll;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => touches.Count;
        public static Gyroscope gyro { get; } = new Gyroscope();

        public static Touch GetTouch(int index) => touches[index];
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;

        // Mouse axes are the pixel movement times 0.1.
        public static float GetAxis(string axisName) => axisName switch
        {
            "Mouse X" => mouseDelta.x * 0.1f,
            "Mouse Y" => mouseDelta.y * 0.1f,
            "Mouse ScrollWheel" => scroll,
            _ => throw new ArgumentException("Input Axis " + axisName + " is not setup.")
        };

        public static void ResetInputAxes()
        {
            Array.Clear(held);
            Array.Clear(down);
            Array.Clear(up);
            keyDown = KeyCode.None;
            mouseDelta = Vector2.zero;
            scroll = 0f;
        }

        // Host only: called first in each frame; applies the next queued frame of input.
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void BeginFrame()
        {
            Array.Clear(down);
            Array.Clear(up);
            keyDown = KeyCode.None;
            mouseDelta = Vector2.zero;
            scroll = 0f;
            touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touches.Count; i++)
                touches[i] = new Touch { position = touches[i].position, deltaTime = Host.FrameTime, phase = TouchPhase.Stationary };
            if (FakeInput.frames.Count > 0) FakeInput.frames.Dequeue()();
        }

        internal static void SetTouch(TouchPhase phase, Vector2 position)
        {
            Vector2 last = touches.Count > 0 ? touches[0].position : position;
            touches.Clear();
            touches.Add(new Touch { position = position, deltaPosition = position - last, deltaTime = Host.FrameTime, phase = phase });
        }

        internal static void MoveMouse(Vector2 position)
        {
            mouseDelta += position - (Vector2)mousePosition;
            mousePosition = position;
        }

        internal static void SetButton(int button, bool isDown)
        {
            if (held[button] == isDown) return;
            held[button] = isDown;
            (isDown ? down : up)[button] = true;
        }

        internal static void PressKey(KeyCode key) => keyDown = key;
        internal static void AddScroll(float delta) => scroll += delta;
    }
}

namespace UnityEngine.Headless
{
    // Queues device input; each queued frame is applied by Input.BeginFrame at the start of one Host frame.
    public static class FakeInput
    {
        internal static readonly Queue<Action> frames = new Queue<Action>();

        // Frame 1: touch Began and mouse button 0 down at the point; frame 2: touch Ended and button up.
        public static void Tap(Vector2 screenPos)
        {
            frames.Enqueue(() => Finger(TouchPhase.Began, screenPos));
            frames.Enqueue(() => Finger(TouchPhase.Ended, screenPos));
        }

        // Began at from, then `frames` steps of equal movement: Moved, ..., the last one Ended at to.
        public static void Drag(Vector2 from, Vector2 to, int frames)
        {
            frames = Math.Max(1, frames);
            FakeInput.frames.Enqueue(() => Finger(TouchPhase.Began, from));
            for (int i = 1; i <= frames; i++)
            {
                Vector2 p = Vector2.Lerp(from, to, (float)i / frames);
                var phase = i == frames ? TouchPhase.Ended : TouchPhase.Moved;
                FakeInput.frames.Enqueue(() => Finger(phase, p));
            }
        }

        public static void Key(KeyCode key) => frames.Enqueue(() => Input.PressKey(key));
        public static void Scroll(float delta) => frames.Enqueue(() => Input.AddScroll(delta));
        public static void MouseButton(int button, bool down) => frames.Enqueue(() => Input.SetButton(button, down));
        public static void MouseMove(Vector2 screenPos) => frames.Enqueue(() => Input.MoveMouse(screenPos));

        static void Finger(TouchPhase phase, Vector2 p)
        {
            Input.SetTouch(phase, p);
            Input.MoveMouse(p);
            if (phase == TouchPhase.Began) Input.SetButton(0, true);
            if (phase == TouchPhase.Ended) Input.SetButton(0, false);
        }
    }
}
