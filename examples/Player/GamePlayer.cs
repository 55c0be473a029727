/*
 * Drives a scripted run of the game. The constructor resets the host, clears IAPManager's static
 * fields, sets the data folder, seed and playlist file, and registers each scene builder by name.
 * Execute strips comments, echoes the line, starts "Splash" on the first command that is not a
 * setting, and hands the words to Run; most commands change input or host state and then advance
 * frames through EngineHost.Step or Run. Resolve turns slash paths into objects, and Show walks
 * the active tree to print panels, texts, controls, tile art and lines in screen points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Does the engine player's part: registers the scene builders, runs frames and carries out the script
    /// commands. A path is "Root/Child/..." from a scene root; "Name[i]" picks the i-th sibling of that name
    /// (from 0), as Show prints them.
    /// </summary>
    public class GamePlayer
    {
        /// <summary>
        /// Numbers parse the same way under any system locale, so "0.5" is always one half.
        /// </summary>
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        // Commands that may come before the first scene starts (the others start "Splash" first).
        static readonly string[] Settings = { "online", "offline", "screen", "rotate", "push", "link", "score", "skipad", "prefs" };
        /// <summary>
        /// Set by Start; until then, any command outside Settings first starts "Splash".
        /// </summary>
        bool started;

        public GamePlayer(string dataFolder, int seed = 0, string playlists = null)
        {
            EngineHost.Reset();
            // A new launch: the store connection IAPManager keeps in static fields is gone, as in a new process.
            foreach (System.Reflection.FieldInfo field in typeof(IAPManager).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
            {
                // Const fields are skipped because a literal can't be set; value-type fields given
                // null take their default value.
                if (!field.IsLiteral)
                {
                    field.SetValue(null, null);
                }
            }
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(dataFolder);
            EngineHost.DataFolder = dataFolder;
            EngineHost.Seed(seed);
            YouTubeDataApi.YouTubeDataApiServer.PlaylistFile = playlists;
            // These names are what Start and the "scene" command load.
            EngineHost.RegisterScene("Splash", SplashScene.Build);
            EngineHost.RegisterScene(Constants.Scenes.MAIN_MENU, MainMenuScene.Build);
            EngineHost.RegisterScene(Constants.Scenes.UNLOCK_THE_LOCK, UnlockTheLockScene.Build);
            EngineHost.RegisterScene(Constants.Scenes.CLOSE_THE_CIRCUIT, CloseTheCircuitScene.Build);
        }

        public void Start(string scene = "Splash")
        {
            // Set before loading, so a later command never starts "Splash" over a scene that was
            // asked for, even if the load fails.
            started = true;
            SceneManager.LoadScene(scene);
            // One frame runs at once, so the next command meets the loaded scene rather than an
            // empty one.
            EngineHost.Step();
        }

        public void Execute(string commandLine)
        {
            string line = commandLine;
            // A line starting with "#" is all comment; elsewhere a comment needs a space before
            // "#", so "a#b" stays whole. Example: "wait 2 # settle" becomes "wait 2".
            int comment = line.StartsWith("#") ? 0 : line.IndexOf(" #", StringComparison.Ordinal);
            line = (comment >= 0 ? line.Substring(0, comment) : line).Trim();
            if (line.Length == 0)
            {
                return;
            }
            Console.WriteLine("> " + line);
            // A null separator splits on any whitespace, and empty entries drop out; the trimmed
            // line is non-empty, so words[0] exists.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Everything after the command word, inner spaces kept, for paths and payloads that
            // contain spaces.
            string rest = line.Substring(words[0].Length).Trim();
            try
            {
                // "scene" skips the automatic start and loads its scene even when one is already
                // running.
                if (words[0] == "scene")
                {
                    Start(rest);
                    return;
                }
                if (!started && Array.IndexOf(Settings, words[0]) < 0)
                {
                    Start();
                }
                Run(words, rest);
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        void Run(string[] w, string rest)
        {
            switch (w[0])
            {
                // A missing argument, as in a bare "wait", throws IndexOutOfRangeException, which
                // Execute prints.
                case "wait": Wait(Number(w[1])); break;
                case "click": Click(rest); break;
                case "tap": Tap(Number(w[1]), Number(w[2])); break;
                case "drag": Drag(Number(w[1]), Number(w[2]), Number(w[3]), Number(w[4])); break;
                case "online": EngineHost.Online = true; break;
                case "offline": EngineHost.Online = false; break;
                // The cast truncates, so "1080.9" gives 1080.
                case "screen": EngineHost.SetScreen((int)Number(w[1]), (int)Number(w[2])); break;
                case "rotate": Rotate(w[1]); break;
                case "scroll": Scroll(w[1], Number(w[2])); break;
                case "pause": EngineHost.SendApplicationPause(true); break;
                case "resume": EngineHost.SendApplicationPause(false); break;
                case "push": Firebase.Messaging.FirebaseMessaging.Deliver(rest); break;
                case "link": Firebase.DynamicLinks.DynamicLinks.Deliver(rest); break;
                case "score":
                    // The two middle words are passed as they stand; the score is truncated to a
                    // whole number.
                    GooglePlayGames.LeaderboardStore.AddScore(GPGSIds.leaderboard_total_run_score, w[1], w[2], (long)Number(w[3]));
                    break;
                case "skipad": AppodealAds.Unity.Api.Appodeal.SkipNextAd(); break;
                case "show": Console.Write(Show()); break;
                case "prefs": Console.WriteLine(Prefs()); break;
                default: throw new InvalidOperationException("unknown command: " + w[0]);
            }
        }

        static float Number(string s)
        {
            // NumberStyles.Float accepts a sign, a decimal point and an exponent but no thousands
            // separators: "1e2" gives 100, "1,000" throws FormatException.
            return float.Parse(s, NumberStyles.Float, Invariant);
        }

        public void Wait(float seconds)
        {
            EngineHost.Run(seconds);
        }

        public void Click(string path)
        {
            GameObject go = Resolve(path);
            // The object and all its parents must be active. A Button is tried first; a Toggle on
            // the same object is used only when no usable Button is there.
            if (go != null && go.activeInHierarchy)
            {
                Button button = go.GetComponent<Button>();
                if (button != null && button.enabled && button.IsInteractable())
                {
                    // Listeners are called directly: no pointer events are sent, so only onClick
                    // handlers react.
                    button.onClick.Invoke();
                    EngineHost.Step();
                    return;
                }
                Toggle toggle = go.GetComponent<Toggle>();
                if (toggle != null && toggle.enabled && toggle.IsInteractable())
                {
                    // Flipping isOn fires the toggle's value-changed listeners, as a real tap
                    // would.
                    toggle.isOn = !toggle.isOn;
                    EngineHost.Step();
                    return;
                }
            }
            // Also reached for a missing path, an inactive object or one with neither control.
            throw new InvalidOperationException("no active interactable button at " + path);
        }

        public void Tap(float x, float y)
        {
            // Press in one frame and release in the next, both at the same point: two frames in
            // all.
            EngineHost.SetMouse(new Vector3(x, y, 0f), true);
            EngineHost.Step();
            EngineHost.SetMouse(new Vector3(x, y, 0f), false);
            EngineHost.Step();
        }

        public void Drag(float x1, float y1, float x2, float y2)
        {
            // Twelve frames in all: press at the start, ten held moves each a tenth of the way,
            // then release at the end. Example: drag 0 0 100 0 passes x = 10, 20, ..., 100.
            const int moves = 10;
            EngineHost.SetMouse(new Vector3(x1, y1, 0f), true);
            EngineHost.Step();
            for (int i = 1; i <= moves; i++)
            {
                float k = (float)i / moves;
                EngineHost.SetMouse(new Vector3(x1 + (x2 - x1) * k, y1 + (y2 - y1) * k, 0f), true);
                EngineHost.Step();
            }
            EngineHost.SetMouse(new Vector3(x2, y2, 0f), false);
            EngineHost.Step();
        }

        /// <summary>Sets the vertical position of the active ScrollRect at the path (1 top, 0 bottom, below 0 pulled past the end), as a finger's drag would.</summary>
        public void Scroll(string path, float y)
        {
            GameObject go = Resolve(path);
            // The object is checked for null and activity before GetComponent; a missing path, an
            // inactive object and one without a ScrollRect all give the same error.
            ScrollRect scroll = go != null && go.activeInHierarchy ? go.GetComponent<ScrollRect>() : null;
            if (scroll == null)
            {
                throw new InvalidOperationException("no active scroll view at " + path);
            }
            scroll.verticalNormalizedPosition = y;
            EngineHost.Step();
        }

        /// <summary>Turns the device: "portrait" or "landscape".</summary>
        public void Rotate(string orientation)
        {
            // No frame is run; the new orientation shows at the next Step or wait.
            switch (orientation)
            {
                case "portrait": EngineHost.Orientation = DeviceOrientation.Portrait; break;
                case "landscape": EngineHost.Orientation = DeviceOrientation.LandscapeLeft; break;
                default: throw new InvalidOperationException("rotate portrait or rotate landscape");
            }
        }

        /// <summary>The scene name, then every active panel (a CanvasGroup, clones aside) as "[path]", every active Text as "path: text",
        /// every button or toggle as "path: (button)" or "path: (toggle, on)", and what the boards draw (see ShowDrawing).</summary>
        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("scene ").Append(SceneManager.GetActiveScene().name).Append('\n');
            foreach (GameObject root in EngineHost.Roots())
            {
                // Inactive roots are skipped whole; ShowTree also stops at inactive children, so
                // everything printed is active in the hierarchy.
                if (root.activeSelf)
                {
                    ShowTree(root.transform, root.name, sb);
                }
            }
            return sb.ToString();
        }

        static void ShowTree(Transform t, string path, StringBuilder sb)
        {
            // Roots are never listed as panels, and copies whose names end in "(Clone)", the
            // engine's suffix for instantiated objects, are left out.
            if (t.GetComponent<CanvasGroup>() != null && t.parent != null && !t.name.EndsWith("(Clone)"))
            {
                sb.Append('[').Append(path).Append("]\n");
            }
            Text text = t.GetComponent<Text>();
            // Disabled or empty texts are left out; newlines become spaces so each entry stays on
            // one line.
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                sb.Append(path).Append(": ").Append(text.text.Replace("\n", " ")).Append('\n');
            }
            // When an object has both, the Button is shown. Example lines:
            // "GameUI/pauseGroup/Quit: (button)", "x: (toggle, on, disabled)".
            Selectable control = t.GetComponent<Button>() ?? (Selectable)t.GetComponent<Toggle>();
            if (control != null && control.enabled)
            {
                sb.Append(path).Append(control is Toggle toggle ? toggle.isOn ? ": (toggle, on" : ": (toggle, off" : ": (button")
                    .Append(control.IsInteractable() ? ")\n" : ", disabled)\n");
            }
            ShowDrawing(t, path, sb);
            // Counts earlier siblings of the same name, inactive ones too, so the printed "[i]"
            // matches what Resolve counts. Example: children A, A (inactive), A print as "A" and
            // "A[2]".
            Dictionary<string, int> seen = new Dictionary<string, int>();
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                seen.TryGetValue(child.name, out int n);
                seen[child.name] = n + 1;
                if (child.gameObject.activeSelf)
                {
                    ShowTree(child, path + "/" + child.name + (n > 0 ? "[" + n + "]" : ""), sb);
                }
            }
        }

        /// <summary>
        /// What the screen draws at t, at screen points: a circuit tile's art or a sprite as "path: shape name at x,y"
        /// (the shape the art shows at its rotation: ─ │ ┐ ┌ └ ┘ ■ for tiles, else an arrow), a line as
        /// "path: line #colour x,y x,y ...".
        /// </summary>
        static void ShowDrawing(Transform t, string path, StringBuilder sb)
        {
            CircuitTile tile = t.GetComponent<CircuitTile>();
            SpriteRenderer renderer = t.GetComponent<SpriteRenderer>();
            // A circuit tile draws through its child "Image"; anything else only through an
            // enabled SpriteRenderer.
            Transform art = tile != null ? t.Find("Image") : t;
            Sprite sprite = tile != null ? art.GetComponent<Image>().sprite : renderer != null && renderer.enabled ? renderer.sprite : null;
            if (sprite != null)
            {
                float z = art.eulerAngles.z;
                // The z angle is rounded to a quarter turn and masked to 0..3, so 360 wraps to 0.
                // Example: z = 270 gives 3, drawn "│" for a straight and "┘" for a corner.
                int quarter = Mathf.RoundToInt(z / 90f) & 3;
                // The shape is picked by the sprite name's ending; other sprites get an arrow from
                // the angle in 45° steps, so z = 90 gives 6 & 7... no, 2, drawn "↑".
                string shape = sprite.name.EndsWith("straight") ? "─│"[quarter & 1].ToString()
                    : sprite.name.EndsWith("corner") ? "┐┌└┘"[quarter].ToString()
                    : sprite.name.EndsWith("blocker") ? "■" : "→↗↑↖←↙↓↘"[Mathf.RoundToInt(z / 45f) & 7].ToString();
                // The object's own position is printed, not that of its art child.
                sb.Append(path).Append(": ").Append(shape).Append(' ').Append(sprite.name).Append(" at ").Append(Point(t.position)).Append('\n');
            }
            LineRenderer line = t.GetComponent<LineRenderer>();
            if (line != null && line.enabled && line.positionCount > 0)
            {
                Color c = line.startColor;
                sb.Append(path).Append(": line #");
                // Only the start colour is shown; the alpha byte is added only when below 1, so
                // cyan prints "#00FFFF".
                foreach (float channel in c.a < 1f ? new[] { c.r, c.g, c.b, c.a } : new[] { c.r, c.g, c.b })
                {
                    sb.Append(Mathf.RoundToInt(channel * 255f).ToString("X2"));
                }
                for (int i = 0; i < line.positionCount; i++)
                {
                    sb.Append(' ').Append(Point(line.GetPosition(i)));
                }
                sb.Append('\n');
            }
        }

        static string Point(Vector3 world)
        {
            // Rounded to whole pixels; example: world (-77, 77) at the default screen prints
            // "250,1250".
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            return Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(p.y);
        }

        /// <summary>The object at a path, inactive ones included; "Name[i]" is the i-th sibling of that name.</summary>
        public static GameObject Resolve(string path)
        {
            string[] parts = path.Split('/');
            Transform current = null;
            foreach (string part in parts)
            {
                string name = part;
                int index = 0;
                int open = part.LastIndexOf('[');
                // "[i]" counts only when "[" is not the first character and the bracket holds an
                // integer; otherwise the whole part, as in "Name[a]", is the name.
                if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
                {
                    name = part.Substring(0, open);
                }
                Transform next = null;
                IEnumerable<Transform> candidates = current == null ? RootTransforms() : Children(current);
                foreach (Transform c in candidates)
                {
                    // The && means index drops only on a name match, so "Tile[2]" picks the third
                    // Tile among its siblings, inactive ones included.
                    if (c.name == name && index-- == 0)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    // The first segment that matches nothing makes the whole path null.
                    return null;
                }
                current = next;
            }
            return current != null ? current.gameObject : null;
        }

        static IEnumerable<Transform> RootTransforms()
        {
            foreach (GameObject root in EngineHost.Roots())
            {
                yield return root.transform;
            }
        }

        static IEnumerable<Transform> Children(Transform t)
        {
            // Children are read by index as the loop goes, in sibling order.
            for (int i = 0; i < t.childCount; i++)
            {
                yield return t.GetChild(i);
            }
        }

        /// <summary>The PlayerPrefs file as stored.</summary>
        public string Prefs()
        {
            // Saved first, so values set since the last save are in the file; "{}" is returned
            // when prefs.json doesn't exist.
            PlayerPrefs.Save();
            string file = Path.Combine(EngineHost.DataFolder, "prefs.json");
            return File.Exists(file) ? File.ReadAllText(file) : "{}";
        }
    }
}
