// Stand-in for Unity's Color, Gizmos, Debug, Input, KeyCode and Application (UnityEngine). Debug
// writes to the console; Input holds the keys that the host's part presses.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    /// <summary>Gizmos are drawn by the editor only; nothing draws them here.</summary>
    public static class Gizmos {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
    }

    public enum KeyCode { None = 0, X = 120 }

    public static class Input {
        static readonly Dictionary<KeyCode, int> pressFrame = new Dictionary<KeyCode, int>();

        /// <summary>The host's part: the key goes down in the next frame.</summary>
        public static void Press(KeyCode key) => pressFrame[key] = Time.frameCount + 1;

        public static bool GetKeyDown(KeyCode key) => pressFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }

    public static class Application {
        public static bool isEditor => false;
    }
}
