// Stand-in for DOTween (Demigiant): the DO* shortcuts the game calls (ShortcutExtensions, ShortcutExtensions46),
// each a TweenerCore over the target's value; punch and shake oscillate around the start value and end on it;
// DOText types the text out (rich-text tags kept whole; scramble types plainly); DOKill/DOComplete by target.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return Float(target, () => target.volume, v => target.volume = v, endValue, duration);
        }

        public static Tweener DOPitch(this AudioSource target, float endValue, float duration)
        {
            return Float(target, () => target.pitch, v => target.pitch = v, endValue, duration);
        }

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Shake(target, target.transform, duration, strength, vibrato, randomness, fadeOut);
        }

        public static Tweener DOColor(this LineRenderer target, Color2 startValue, Color2 endValue, float duration)
        {
            return To(target, () => startValue, v =>
            {
                target.startColor = v.ca;
                target.endColor = v.cb;
            }, endValue, duration, (a, b, t) => new Color2(Lerp(a.ca, b.ca, t), Lerp(a.cb, b.cb, t)));
        }

        /// <summary>
        /// The snapping flag is ignored here, as in every shortcut in this stub that takes one,
        /// while DOTween rounds the tweened values to whole numbers when it is set.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Fast takes the shortest way to the end angles (so a whole turn does nothing); FastBeyond360 goes the
        // full way; WorldAxisAdd adds the angles.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return To(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Lerp, (s, e, relative) =>
            {
                if (relative || mode == RotateMode.WorldAxisAdd)
                {
                    return s + e;
                }
                return mode == RotateMode.FastBeyond360 ? e : new Vector3(s.x + Wrap(e.x - s.x), s.y + Wrap(e.y - s.y), s.z + Wrap(e.z - s.z));
            });
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, target, duration, strength, vibrato, randomness, fadeOut);
        }

        // Kills the target's tweens, completing them first when asked; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.ForTarget(target, t =>
            {
                t.Kill(complete);
                return true;
            });
        }

        // Sends the target's tweens to their end, firing OnComplete; returns how many.
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return TweenManager.ForTarget(target, t => t.Complete());
        }

        internal static Tweener To<T>(object target, Func<T> get, Action<T> set, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, bool, T> toEnd = null)
        {
            return new TweenerCore<T>(target, get, set, endValue, duration, lerp, toEnd);
        }

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float endValue, float duration)
        {
            return To(target, get, set, endValue, duration, (a, b, t) => a + (b - a) * t, (s, e, relative) => relative ? s + e : e);
        }

        internal static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            return To(target, get, set, endValue, duration, Lerp, (s, e, relative) => relative ? s + e : e);
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        static float Wrap(float delta)
        {
            delta %= 360f;
            return delta > 180f ? delta - 360f : delta < -180f ? delta + 360f : delta;
        }

        // Swings by punch vibrato/2 times, back-swings scaled by elasticity, fading out to the start value.
        static Tweener Punch(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            int swings = Math.Max(1, vibrato);
            Tweener tween = To(target, get, set, Vector3.zero, duration, (s, e, p) =>
            {
                float wave = (float)Math.Sin(p * swings * Math.PI);
                return s + punch * ((wave < 0f ? wave * elasticity : wave) * (1f - p));
            }, (s, e, relative) => s);
            tween.ease = Ease.Linear;
            return tween;
        }

        // Jumps between random points in the x/y plane (each turned about 180 degrees +- randomness from the last),
        // vibrato points a second, shrinking when fadeOut, ending on the start position.
        static Tweener Shake(object target, Transform transform, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)Math.Ceiling(vibrato * duration) + 1);
            Vector3[] points = new Vector3[n + 1];
            System.Random random = TweenManager.random;
            double angle = random.NextDouble() * 2.0 * Math.PI;
            for (int i = 1; i < n; i++)
            {
                float size = strength * (fadeOut ? 1f - (float)i / n : 1f);
                points[i] = new Vector3((float)Math.Cos(angle) * size, (float)Math.Sin(angle) * size, 0f);
                angle += Math.PI + (random.NextDouble() * 2.0 - 1.0) * randomness * Math.PI / 180.0;
            }
            Tweener tween = To(target, () => transform.localPosition, v => transform.localPosition = v, Vector3.zero, duration, (s, e, p) =>
            {
                float x = Math.Min(Math.Max(p, 0f), 1f) * n;
                int i = Math.Min((int)x, n - 1);
                return s + points[i] + (points[i + 1] - points[i]) * (x - i);
            }, (s, e, relative) => s);
            tween.ease = Ease.Linear;
            return tween;
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return ShortcutExtensions.To(target, () => target.color, v => target.color = v, endValue, duration, ShortcutExtensions.Lerp);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            }, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.fillAmount, v => target.fillAmount = v, Math.Min(Math.Max(endValue, 0f), 1f), duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration);
        }

        // Types endValue over the old text; with rich text, tags count as no characters and stay whole.
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return ShortcutExtensions.To(target, () => target.text, v => target.text = v, endValue ?? "", duration, (from, to, p) => Type(from ?? "", to, p, richTextEnabled));
        }

        static string Type(string from, string to, float p, bool rich)
        {
            if (p >= 1f)
            {
                return to;
            }
            p = Math.Max(p, 0f);
            int visible = rich ? Visible(to, int.MaxValue).Length : to.Length;
            int n = (int)Math.Round(visible * p);
            int keep = (int)Math.Round(from.Length * (1f - p));
            return (rich ? Visible(to, n) : to.Substring(0, n)) + (keep > n ? from.Substring(n, keep - n) : "");
        }

        // The first n visible characters of a rich text with the tags met on the way, open tags closed. With
        // n = int.MaxValue, the tag-free text (for its length).
        static string Visible(string s, int n)
        {
            bool all = n == int.MaxValue;
            StringBuilder sb = new StringBuilder();
            Stack<string> open = new Stack<string>();
            int count = 0;
            for (int i = 0; i < s.Length && count < n; i++)
            {
                int close = s[i] == '<' ? s.IndexOf('>', i) : -1;
                if (close > i)
                {
                    string tag = s.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("/"))
                    {
                        if (open.Count > 0)
                        {
                            open.Pop();
                        }
                    }
                    else
                    {
                        open.Push(tag.Split('=', ' ')[0]);
                    }
                    if (!all)
                    {
                        sb.Append(s, i, close - i + 1);
                    }
                    i = close;
                    continue;
                }
                sb.Append(s[i]);
                count++;
            }
            if (!all)
            {
                foreach (string name in open)
                {
                    sb.Append("</").Append(name).Append('>');
                }
            }
            return sb.ToString();
        }
    }
}
