/*
 * Adds decorations drawn above a hotbar cell's other children. A Harmony postfix on
 * HotkeyBar.OnEnable passes each enabled bar to HotbarStyler.Ensure. HotbarBorder and HotbarBar
 * are components placed under a cell: a static Create builds each one with its images, and Apply
 * then sets visibility, color and layout. Apply compares each argument with a cached copy from the
 * previous call and writes visibility, color or layout only when the matching value differs,
 * returning whether it wrote anything. Both lay their images out with anchors and pivots on the
 * cell's edges, so a single position value moves an image outward or inward.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CustomHotbarColors
{
    [HarmonyLib.HarmonyPatch(typeof(HotkeyBar), "OnEnable")]
    internal static class HotkeyBarOnEnablePatch
    {
        /// <summary>
        /// Harmony binds __instance by name to the HotkeyBar whose OnEnable has just run.
        /// </summary>
        private static void Postfix(HotkeyBar __instance)
        {
            HotbarStyler.Ensure(__instance);
        }
    }

    /// <summary>
    /// A single bar along one side of the equipped cell, built the same way as its frame.
    /// </summary>
    internal sealed class HotbarBar : MonoBehaviour
    {
        internal const string ObjectName = "CustomHotbarColorsBar";

        internal enum Side
        {
            Top,
            Bottom,
            Left,
            Right
        }

        /// <summary>
        /// Assigned only in Create. Apply and SetGeometry use it without a null check, so every
        /// HotbarBar needs to come from Create.
        /// </summary>
        private Image _image;

        /// <summary>
        /// This field and the ones after it cache what the last Apply wrote; a value equal to its
        /// cache is not written again.
        /// </summary>
        private bool _visible;

        private Color _color;

        private float _thickness;

        private float _width;

        private float _offset;

        private float _along;

        private Side _side;

        /// <returns>Whether the image (or its visibility) changed.</returns>
        internal bool Apply(bool visible, Color color, float thickness, float width, float offset, float along, Side side)
        {
            bool changed = false;
            if (_visible != visible)
            {
                _visible = visible;
                gameObject.SetActive(visible);
                changed = true;
            }
            if (!visible)
            {
                return changed;
            }

            // Puts the shared white sprite back if it was cleared after Create.
            if (_image.sprite == null)
            {
                _image.sprite = HotbarStyler.WhiteSprite;
            }

            if (!HotbarStyler.SameColor(_color, color))
            {
                _image.color = color;
                _color = color;
                changed = true;
            }

            // A change in any one layout argument recomputes the whole layout from the cell's
            // current size.
            if (!Mathf.Approximately(_thickness, thickness) || !Mathf.Approximately(_width, width) || !Mathf.Approximately(_offset, offset) || !Mathf.Approximately(_along, along) || _side != side)
            {
                SetGeometry(thickness, width, offset, along, side);
                _thickness = thickness;
                _width = width;
                _offset = offset;
                _along = along;
                _side = side;
                changed = true;
            }

            return changed;
        }

        internal static HotbarBar Create(Transform cell)
        {
            // The root is stretched over the whole cell with zero offsets, so its rect equals the
            // cell's and SetGeometry can read the cell size from it. As the last sibling it is
            // drawn after the cell's other children, above them.
            var root = new GameObject(ObjectName, typeof(RectTransform));
            root.transform.SetParent(cell, false);
            root.transform.SetAsLastSibling();

            var rect = (RectTransform)root.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            HotbarBar bar = root.AddComponent<HotbarBar>();
            bar._image = CreateImage(rect);
            // A new object starts active and white, so the cache starts visible and white. A first
            // Apply with visible false then really hides it, and any other color is written.
            bar._visible = true;
            bar._color = bar._image.color;

            return bar;
        }

        private static Image CreateImage(Transform parent)
        {
            var go = new GameObject("bar", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);

            var image = go.GetComponent<Image>();
            image.sprite = HotbarStyler.WhiteSprite;
            image.type = Image.Type.Simple;
            image.raycastTarget = false;

            return image;
        }

        /// <summary>
        /// Anchors the image along one edge of the root and pivots it on that edge, so the
        /// perpendicular part of the position moves it outward and the other part slides it along.
        /// Example: Bottom on a 70 by 70 cell with thickness 3, width 0, offset 7 and along 0 gives
        /// sizeDelta (0, 3), which spans the full 70, and the bar runs from 7 to 4 units below the
        /// cell.
        /// </summary>
        private void SetGeometry(float thickness, float width, float offset, float along, Side side)
        {
            Vector2 cell = ((RectTransform)transform).rect.size;
            Vector2 anchorMin;
            Vector2 anchorMax;
            Vector2 pivot;
            Vector2 size;
            Vector2 position;
            // Anchored to the cell as its parent rather than to a fixed point of the screen.
            switch (side)
            {
                case Side.Bottom:
                    anchorMin = new Vector2(0f, 0f);
                    anchorMax = new Vector2(1f, 0f);
                    pivot = new Vector2(0.5f, 0f);
                    size = new Vector2(Stretch(width, cell.x), thickness);
                    position = new Vector2(along, -offset);
                    break;
                case Side.Left:
                    anchorMin = new Vector2(0f, 0f);
                    anchorMax = new Vector2(0f, 1f);
                    pivot = new Vector2(0f, 0.5f);
                    size = new Vector2(thickness, Stretch(width, cell.y));
                    position = new Vector2(-offset, along);
                    break;
                case Side.Right:
                    anchorMin = new Vector2(1f, 0f);
                    anchorMax = new Vector2(1f, 1f);
                    pivot = new Vector2(1f, 0.5f);
                    size = new Vector2(thickness, Stretch(width, cell.y));
                    position = new Vector2(offset, along);
                    break;
                // Top is the default branch, so any Side value outside the four named ones is
                // drawn on top.
                default:
                    anchorMin = new Vector2(0f, 1f);
                    anchorMax = new Vector2(1f, 1f);
                    pivot = new Vector2(0.5f, 1f);
                    size = new Vector2(Stretch(width, cell.x), thickness);
                    position = new Vector2(along, offset);
                    break;
            }

            RectTransform target = _image.rectTransform;
            target.anchorMin = anchorMin;
            target.anchorMax = anchorMax;
            target.pivot = pivot;
            target.sizeDelta = size;
            target.anchoredPosition = position;
        }

        /// <summary>
        /// With anchors spread over the side, the image's length is the side length plus sizeDelta,
        /// so width minus side length yields a length of exactly width. Example: width 40 on a 70
        /// side returns -30, and 70 - 30 gives 40; width 0 or less returns 0, the full side.
        /// </summary>
        private static float Stretch(float width, float sideLength)
        {
            return width <= 0f ? 0f : width - sideLength;
        }
    }

    /// <summary>
    /// A plain colored frame around a hotbar cell, built from four edge images.
    /// </summary>
    internal sealed class HotbarBorder : MonoBehaviour
    {
        internal const string ObjectName = "CustomHotbarColorsBorder";

        /// <summary>
        /// Always four edges in the order top, bottom, left, right; SetGeometry picks each one by
        /// that index.
        /// </summary>
        private Image[] _edges;

        private bool _visible;

        private Color _color;

        private float _thickness;

        private float _offset;

        private bool _grow;

        /// <returns>Whether the frame (or its visibility) changed.</returns>
        internal bool Apply(bool visible, Color color, float thickness, float offset, bool grow)
        {
            bool changed = false;
            if (_visible != visible)
            {
                _visible = visible;
                gameObject.SetActive(visible);
                changed = true;
            }
            if (!visible)
            {
                return changed;
            }

            if (!HotbarStyler.SameColor(_color, color))
            {
                foreach (Image edge in _edges)
                {
                    edge.color = color;
                }
                _color = color;
                changed = true;
            }

            if (!Mathf.Approximately(_thickness, thickness) || !Mathf.Approximately(_offset, offset) || _grow != grow)
            {
                SetGeometry(thickness, offset, grow);
                _thickness = thickness;
                _offset = offset;
                _grow = grow;
                changed = true;
            }

            return changed;
        }

        internal static HotbarBorder Create(Transform cell)
        {
            var root = new GameObject(ObjectName, typeof(RectTransform));
            root.transform.SetParent(cell, false);
            root.transform.SetAsLastSibling();

            var rect = (RectTransform)root.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            HotbarBorder border = root.AddComponent<HotbarBorder>();
            border._edges = new[]
            {
                CreateEdge(rect, "top", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f)),
                CreateEdge(rect, "bottom", new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 0f)),
                CreateEdge(rect, "left", new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(0f, 0.5f)),
                CreateEdge(rect, "right", new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0.5f))
            };
            // Seeds the cache with a fresh object's state, visible and the edges' default color,
            // as HotbarBar.Create does.
            border._visible = true;
            border._color = border._edges[0].color;

            return border;
        }

        /// <summary>
        /// Top and bottom edges stretch across the width and left and right edges across the
        /// height, each pivoted on its own side, so SetGeometry only has to set sizes and
        /// positions.
        /// </summary>
        private static Image CreateEdge(RectTransform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.anchoredPosition = Vector2.zero;

            var image = go.GetComponent<Image>();
            image.sprite = HotbarStyler.WhiteSprite;
            image.type = Image.Type.Simple;

            // Clicks and taps must fall through to the cell below.
            image.raycastTarget = false;

            return image;
        }

        /// <summary>
        /// Each edge's length is the cell side plus growth, never below 0, and each edge moves
        /// outward by offset. Example: a 70 by 70 cell with thickness 3, offset 5 and grow on gives
        /// growth 10, so the edges are 80 long and the frame spans -5 to 75 on both axes with
        /// closed corners. With grow off the edges stay 70 long and the corners stay open.
        /// </summary>
        private void SetGeometry(float thickness, float offset, bool grow)
        {
            float growth = grow ? 2f * offset : 0f;
            Vector2 cell = ((RectTransform)_edges[0].transform.parent).rect.size;
            // Max keeps a length from going negative: a 10-unit cell with offset -20 and grow on
            // gives growth -40 and a length of 0, not -30.
            Vector2 horizontal = new Vector2(Mathf.Max(0f, cell.x + growth) - cell.x, thickness);
            Vector2 vertical = new Vector2(thickness, Mathf.Max(0f, cell.y + growth) - cell.y);

            _edges[0].rectTransform.sizeDelta = horizontal;
            _edges[1].rectTransform.sizeDelta = horizontal;
            _edges[2].rectTransform.sizeDelta = vertical;
            _edges[3].rectTransform.sizeDelta = vertical;
            _edges[0].rectTransform.anchoredPosition = new Vector2(0f, offset);
            _edges[1].rectTransform.anchoredPosition = new Vector2(0f, -offset);
            _edges[2].rectTransform.anchoredPosition = new Vector2(-offset, 0f);
            _edges[3].rectTransform.anchoredPosition = new Vector2(offset, 0f);
        }
    }
}
