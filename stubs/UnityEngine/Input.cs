// Stand-in for Unity's UnityEngine.Input: one mouse/touch pointer driven by the host (EngineHost.SetMouse), device orientation.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DeviceOrientation
    {
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    public static class Input
    {
        struct Sample
        {
            public Vector3 position;
            public bool held;
        }

        static readonly List<Sample> pending = new List<Sample>();
        static bool held, down, up;

        public static Vector3 mousePosition { get; private set; }

        public static DeviceOrientation deviceOrientation => EngineHost.Orientation;

        /// <summary>
        /// Only button 0 is modelled in this stub, so other buttons always read false, unlike
        /// Unity, which reports right and middle buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && held;
        }

        // Changes of the held state queue up so a press and release between two frames still give one Down frame and one Up frame.
        internal static void Set(Vector3 position, bool isHeld)
        {
            Sample s = new Sample { position = position, held = isHeld };
            if (pending.Count == 0 && isHeld == held)
            {
                mousePosition = position;
            }
            else if (pending.Count > 0 && pending[pending.Count - 1].held == isHeld)
            {
                pending[pending.Count - 1] = s;
            }
            else
            {
                pending.Add(s);
            }
        }

        internal static void BeginFrame()
        {
            down = up = false;
            if (pending.Count == 0)
            {
                return;
            }
            Sample s = pending[0];
            pending.RemoveAt(0);
            mousePosition = s.position;
            down = s.held && !held;
            up = !s.held && held;
            held = s.held;
        }

        internal static void Clear()
        {
            pending.Clear();
            held = down = up = false;
            mousePosition = Vector3.zero;
        }
    }
}
