/*
 * Restyles the vanilla hotbar's cells from config values: the key-binding number, the equipped
 * marker image, a background overlay, a border and a bar. Ensure attaches or reuses the component
 * on the bar and restarts a coroutine that calls Refresh and then waits a configured number of
 * frames. Refresh caches per-cell child references and rebuilds them when the bar's children
 * change. It reads the prefab's original colors once, then applies every cell. After the feature
 * is disabled, it keeps restoring originals on each pass until a pass changes nothing, and then
 * goes idle until enabled again.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CustomHotbarColors
{
    internal sealed class HotbarStyler : MonoBehaviour
    {
        private const string BindingName = "binding";
        private const string EquipedName = "equiped";
        private const string VanillaBarName = "HotKeyBar";
        private const string OverlayName = "CustomHotbarColorsBackground";

        private static Sprite _whiteSprite;
        private readonly List<CellState> _cells = new List<CellState>();

        private HotkeyBar _bar;
        private Coroutine _refresh;
        private Color _originalBindingColor = Color.white;
        private Color _originalEquipedColor = Color.white;
        /// <summary>
        /// Latch that keeps Refresh working after the feature is disabled, so the vanilla colors
        /// get written back before it goes idle.
        /// </summary>
        private bool _styled;
        /// <summary>
        /// Stays false while the element prefab is missing, so the read is retried on every refresh
        /// and the originals keep their white defaults.
        /// </summary>
        private bool _originalsRead;

        internal static void Ensure(HotkeyBar bar)
        {
            // Null bars and any bar not named HotKeyBar are ignored. Repeated calls reuse the
            // existing component instead of adding another.
            if (!bar || bar.name != VanillaBarName)
            {
                return;
            }

            HotbarStyler styler = bar.GetComponent<HotbarStyler>();
            if (styler == null)
            {
                styler = bar.gameObject.AddComponent<HotbarStyler>();
            }

            styler.StartRefresh(bar);
        }

        private void StartRefresh(HotkeyBar bar)
        {
            _bar = bar;
            // The previous loop is stopped first, so repeated Ensure calls leave only one
            // coroutine running per bar.
            if (_refresh != null)
            {
                StopCoroutine(_refresh);
            }

            _refresh = StartCoroutine(RefreshLoop());
        }

        private IEnumerator RefreshLoop()
        {
            while (true)
            {
                Refresh();

                // Clamping to at least one frame guarantees the loop yields back to the engine.
                // For example, a setting of 0 still waits 1 frame, and a setting of 3 refreshes
                // every third frame.
                int frames = Mathf.Max(1, HotbarConfig.RefreshFrames.Value);
                for (int frame = 0; frame < frames; frame++)
                {
                    yield return null;
                }
            }
        }

        private void Refresh()
        {
            bool enabled = HotbarConfig.Enabled.Value;
            // With the feature disabled and nothing left to restore, the whole pass is skipped.
            if (!enabled && !_styled)
            {
                return;
            }

            if (!_bar)
            {
                // The bar object has been destroyed, so the cached references are dropped and
                // nothing remains to restore.
                _cells.Clear();
                _styled = false;
                return;
            }

            Transform root = _bar.transform;
            if (!CacheMatches(root))
            {
                RebuildCache(root);
            }

            if (!_originalsRead)
            {
                ReadOriginals(_bar);
            }

            bool changed = false;
            for (int i = 0; i < _cells.Count; i++)
            {
                changed |= Apply(_cells[i], enabled);
            }

            // While enabled, the latch is set, so a later disable triggers at least one restoring
            // pass.
            if (enabled)
            {
                _styled = true;
                return;
            }

            // Only clear the restore latch once the vanilla colors are in place.
            if (!changed)
            {
                _styled = false;
            }
        }

        /// <summary>
        /// The cache is valid only if the child count matches and every index holds the same
        /// Transform. Any added, removed or reordered child forces a rebuild.
        /// </summary>
        private bool CacheMatches(Transform root)
        {
            if (_cells.Count != root.childCount)
            {
                return false;
            }

            for (int i = 0; i < _cells.Count; i++)
            {
                if (_cells[i].Cell != root.GetChild(i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each cell's children are looked up by fixed names. An overlay left over from an earlier
        /// pass is picked up again rather than duplicated.
        /// </summary>
        private void RebuildCache(Transform root)
        {
            _cells.Clear();
            for (int i = 0; i < root.childCount; i++)
            {
                Transform cell = root.GetChild(i);
                CellState state = new CellState { Cell = cell };

                Transform binding = cell.Find(BindingName);
                if (binding != null)
                {
                    state.Binding = binding.GetComponent<TMP_Text>();
                }

                Transform marker = cell.Find(EquipedName);
                if (marker != null)
                {
                    state.Marker = marker;
                    state.MarkerImage = GetImage(marker);
                }

                Transform overlay = cell.Find(OverlayName);
                if (overlay != null)
                {
                    state.Overlay = overlay.GetComponent<Image>();
                }

                Transform border = cell.Find(HotbarBorder.ObjectName);
                if (border != null)
                {
                    state.Border = border.GetComponent<HotbarBorder>();
                    if (state.Border == null)
                    {
                        // An object with the border name but without its component is destroyed,
                        // so a proper border can be created later.
                        Object.Destroy(border.gameObject);
                    }
                }

                Transform bar = cell.Find(HotbarBar.ObjectName);
                if (bar != null)
                {
                    state.Bar = bar.GetComponent<HotbarBar>();
                    if (state.Bar == null)
                    {
                        // The same rule applies to a bar-named object that lacks the HotbarBar
                        // component.
                        Object.Destroy(bar.gameObject);
                    }
                }

                _cells.Add(state);
            }
        }

        private void ReadOriginals(HotkeyBar bar)
        {
            // The originals come from the element prefab rather than from live cells, which may
            // already carry styled colors.
            GameObject prefab = bar.m_elementPrefab;
            if (!prefab)
            {
                return;
            }

            Transform binding = prefab.transform.Find(BindingName);
            TMP_Text bindingText = binding == null ? null : binding.GetComponent<TMP_Text>();
            if (bindingText != null)
            {
                _originalBindingColor = bindingText.color;
            }

            Image marker = GetImage(prefab.transform.Find(EquipedName));
            if (marker != null)
            {
                _originalEquipedColor = marker.color;
            }

            _originalsRead = true;
        }

        private bool Apply(CellState cell, bool enabled)
        {
            // Cells with no binding text are skipped completely, so none of their parts are styled
            // or restored.
            if (cell.Binding == null)
            {
                return false;
            }

            bool changed = false;
            // A cell counts as equipped only while its marker object is itself active.
            bool equipped = cell.Marker != null && cell.Marker.gameObject.activeSelf;

            Color? numberColor = null;
            // The equipped number color takes priority over the all-cells color. When neither
            // option applies, numberColor stays null.
            if (enabled && equipped && HotbarConfig.EnableEquippedNumberColor.Value)
            {
                numberColor = HotbarConfig.EquippedNumberColor.Value;
            }
            else if (enabled && HotbarConfig.EnableAllCellsNumberColor.Value)
            {
                numberColor = HotbarConfig.AllCellsNumberColor.Value;
            }

            if (numberColor.HasValue)
            {
                changed |= Write(cell.Binding, numberColor.Value);
                cell.BindingStyled = true;
            }
            else if (cell.BindingStyled)
            {
                changed |= Write(cell.Binding, _originalBindingColor);
                cell.BindingStyled = false;
            }

            bool hasMarkerImage = cell.MarkerImage != null;
            if (hasMarkerImage)
            {
                if (enabled && equipped && HotbarConfig.EnableEquippedBackground.Value)
                {
                    changed |= Write(cell.MarkerImage, HotbarConfig.EquippedBackgroundColor.Value);
                    cell.MarkerStyled = true;
                }
                else if (cell.MarkerStyled)
                {
                    changed |= Write(cell.MarkerImage, _originalEquipedColor);
                    cell.MarkerStyled = false;
                }
            }

            // Without a marker Image, the overlay serves as the equipped background.
            bool useEquippedOverlay = !hasMarkerImage
                && enabled && equipped && HotbarConfig.EnableEquippedBackground.Value;
            bool wantOverlay = useEquippedOverlay
                || (enabled && HotbarConfig.EnableAllCellsBackground.Value);

            // The overlay is created lazily, only once it is actually wanted. An existing overlay
            // is simply toggled active or inactive.
            if (cell.Overlay == null && wantOverlay)
            {
                cell.Overlay = CreateOverlay(cell.Cell);
            }

            if (cell.Overlay != null)
            {
                if (cell.Overlay.gameObject.activeSelf != wantOverlay)
                {
                    cell.Overlay.gameObject.SetActive(wantOverlay);
                    changed = true;
                }

                if (wantOverlay)
                {
                    Color color = useEquippedOverlay
                        ? HotbarConfig.EquippedBackgroundColor.Value
                        : HotbarConfig.AllCellsBackgroundColor.Value;
                    // The sprite is refilled if it became null, because an Image with no sprite
                    // would not render as the plain tinted rectangle the color relies on.
                    if (cell.Overlay.sprite == null)
                    {
                        cell.Overlay.sprite = WhiteSprite;
                    }
                    changed |= Write(cell.Overlay, color);
                }
            }

            bool wantBorder = enabled && equipped && HotbarConfig.EnableEquippedBorderColor.Value;
            // The border and the bar are created only when wanted. Once they exist, Apply is
            // always called and receives the want flag, so it can hide them again.
            if (cell.Border == null && wantBorder)
            {
                cell.Border = HotbarBorder.Create(cell.Cell);
            }

            if (cell.Border != null)
            {
                bool outside = HotbarConfig.EquippedBorderOutsideCell.Value;
                float thickness = HotbarConfig.EquippedBorderThickness.Value;
                float offset = HotbarConfig.EquippedBorderOffset.Value;
                // An outside border is pushed out by its own thickness and is always allowed to
                // grow. For example, thickness 2 and offset 1 give an offset of 3.
                changed |= cell.Border.Apply(
                    wantBorder,
                    HotbarConfig.EquippedBorderColor.Value,
                    thickness,
                    outside ? thickness + offset : offset,
                    outside || HotbarConfig.EquippedBorderGrowsWithOffset.Value);
            }

            bool wantBar = enabled && equipped && HotbarConfig.EnableEquippedBar.Value;
            if (cell.Bar == null && wantBar)
            {
                cell.Bar = HotbarBar.Create(cell.Cell);
            }

            if (cell.Bar != null)
            {
                changed |= cell.Bar.Apply(
                    wantBar,
                    HotbarConfig.EquippedBarColor.Value,
                    HotbarConfig.EquippedBarThickness.Value,
                    HotbarConfig.EquippedBarWidth.Value,
                    HotbarConfig.EquippedBarOffset.Value,
                    HotbarConfig.EquippedBarOffsetAlong.Value,
                    HotbarConfig.EquippedBarSide.Value);
            }

            // Reports whether any visible property changed in this pass; Refresh uses this to
            // decide when restoring is finished.
            return changed;
        }

        /// <summary>
        /// The color is assigned only when it differs beyond the tolerance, and the return value
        /// tells callers whether a write happened.
        /// </summary>
        private static bool Write(Graphic graphic, Color color)
        {
            if (SameColor(graphic.color, color))
            {
                return false;
            }

            graphic.color = color;
            return true;
        }

        internal static bool SameColor(Color a, Color b)
        {
            // Each channel, on a 0 to 1 scale, may differ by less than 0.002. For example, 1.0 and
            // 0.999 count as the same color.
            return Mathf.Abs(a.r - b.r) < 0.002f
                && Mathf.Abs(a.g - b.g) < 0.002f
                && Mathf.Abs(a.b - b.b) < 0.002f
                && Mathf.Abs(a.a - b.a) < 0.002f;
        }

        private static Image GetImage(Transform transform)
        {
            if (transform == null)
            {
                return null;
            }

            Image self = transform.GetComponent<Image>();
            // The marker's own Image is preferred. Otherwise the first Image among its children is
            // used, inactive ones included.
            return self != null ? self : transform.GetComponentInChildren<Image>(true);
        }

        private static Image CreateOverlay(Transform cell)
        {
            GameObject go = new GameObject(OverlayName, typeof(RectTransform));
            go.transform.SetParent(cell, false);
            // Sibling index 0 makes the overlay draw behind the cell's other children. The anchors
            // and offsets then stretch it over the whole cell.
            go.transform.SetSiblingIndex(0);

            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            Image image = go.AddComponent<Image>();
            image.sprite = WhiteSprite;
            image.type = Image.Type.Simple;
            // The overlay does not receive raycasts, so it never blocks clicks on the cell.
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// A single 1x1 white sprite is created lazily and shared by every styler. Each Image tints
        /// it to its own color.
        /// </summary>
        internal static Sprite WhiteSprite
        {
            get
            {
                if (_whiteSprite != null)
                {
                    return _whiteSprite;
                }

                Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                texture.filterMode = FilterMode.Point;
                texture.SetPixel(0, 0, Color.white);
                texture.Apply();

                _whiteSprite = Sprite.Create(
                    texture,
                    new Rect(0f, 0f, 1f, 1f),
                    new Vector2(0.5f, 0.5f),
                    100f);
                return _whiteSprite;
            }
        }

        /// <summary>
        /// Holds the cached references for one cell. The two Styled flags record which colors this
        /// code has overwritten and must later restore.
        /// </summary>
        private sealed class CellState
        {
            internal Transform Cell;
            internal TMP_Text Binding;
            internal Transform Marker;
            internal Image MarkerImage;
            internal Image Overlay;
            internal HotbarBorder Border;
            internal HotbarBar Bar;
            internal bool BindingStyled;
            internal bool MarkerStyled;
        }
    }
}
