using UnityEngine;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The UnlockTheLock scene (the SOLDEREX game): a closed layout line, the marker running on it
    /// and a pool of targets, in world units of an orthographic camera of size 8 at the origin.
    /// On the default 1080x1920 screen a world point (x, y) is at screen (540 + 120x, 960 + 120y)
    /// (Camera.main.WorldToScreenPoint). A tap only has to be timed: any tap below the top 20% of the
    /// screen (y &lt; 1536) while the marker is over a waiting target clears it, else it is a miss.
    /// Tree: Main Camera, SOLDEREXGame (SOLDEREXGame, MiniGameScoring), Layout, Marker,
    /// Targets/Target0..7, GameUI (see GameUIBuilder).
    /// </summary>
    public static class UnlockTheLockScene
    {
        const int TargetCount = 8;

        public static void Build()
        {
            Managers.Build();
            MainCamera(8f);

            // Created before the layout so its Start (which loads the layout) runs first.
            GameObject gameObject = new GameObject("SOLDEREXGame");
            SOLDEREXGame game = gameObject.AddComponent<SOLDEREXGame>();
            MiniGameScoring scoring = gameObject.AddComponent<MiniGameScoring>();

            GameObject layoutObject = new GameObject("Layout");
            LineRenderer line = layoutObject.AddComponent<LineRenderer>();
            line.startColor = line.endColor = Color.white;
            SOLDEREXLayout layout = layoutObject.AddComponent<SOLDEREXLayout>();
            layout.lr = line;
            layout.bounds = new Vector2(4f, 4.5f);
            layout.passColor = Color.green;
            layout.failColor = Color.red;

            GameObject markerObject = new GameObject("Marker");
            markerObject.AddComponent<SpriteRenderer>().sprite = Blank("Marker");
            markerObject.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            SOLDEREXMarker marker = markerObject.AddComponent<SOLDEREXMarker>();

            Material normal = new Material(Shader.Find("Sprites/Default"));
            Material reversal = new Material(Shader.Find("Sprites/Default"));
            Transform targetRoot = new GameObject("Targets").transform;
            SOLDEREXTarget[] targets = new SOLDEREXTarget[TargetCount];
            for (int i = 0; i < TargetCount; i++)
            {
                GameObject targetObject = new GameObject("Target" + i);
                targetObject.transform.SetParent(targetRoot, false);
                targetObject.AddComponent<LineRenderer>();
                SOLDEREXTarget target = targetObject.AddComponent<SOLDEREXTarget>();
                Set(target, "normalColor", Color.red);
                Set(target, "movingColor", Color.magenta);
                Set(target, "scalingColor", Color.yellow);
                Set(target, "triggeredColor", Color.green);
                Set(target, "reversalColor", new Color(1f, 0.5f, 0f));
                Set(target, "normalMaterial", normal);
                Set(target, "reversalMaterial", reversal);
                targets[i] = target;
            }

            GameUI ui = GameUIBuilder.Build(scoring);

            Set(game, "maxDifficultyLevel", 20);
            Set(game, "minMaxMinTargetSize", new Vector2(0.6f, 1.2f));
            Set(game, "maxTargetSize", 1.8f);
            Set(game, "minMaxMarkerSpeed", new Vector2(4f, 8f));
            Set(game, "minMaxTargetSpeed", new Vector2(1f, 3f));
            Set(game, "targetSpeedVariance", 0.5f);
            Set(game, "minMaxTimeAllocated", new Vector2(20f, 12f));
            Set(game, "layout", layout);
            Set(game, "marker", marker);
            Set(game, "targets", targets);
            Set(game, "scoring", scoring);
            Set(game, "gameUI", ui);

            // The first entry is the tutorial layout (a square: the marker starts on segment 0-1,
            // the tutorial target sits on segment 2-3); the rest are the levels' layouts.
            SOLDEREX.LayoutData[] layouts = Data.Load<SOLDEREX.LayoutData[]>("layouts.json");
            Set(game, "tutorialLayout", layouts[0]);
            Set(game, "layouts", layouts[1..]);
        }

        /// <summary>An orthographic camera tagged MainCamera at (0, 0, -10).</summary>
        public static Camera MainCamera(float size)
        {
            GameObject go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = size;
            return camera;
        }
    }
}
