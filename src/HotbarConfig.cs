/*
 * Declares each user setting as a static ConfigEntry and creates all of them in Bind against the
 * plugin's config file. Every field stays null until Bind runs, so Bind has to be called once
 * before anything reads a setting. Entries fall into five numbered sections. Each visual effect
 * pairs an on/off switch with a color, and the frame and the bar also get geometry values. Only
 * the float geometry entries carry an AcceptableValueRange; the switches, colors, RefreshFrames
 * and the side enum are stored as given.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace CustomHotbarColors
{
    /// <summary>
    /// The mod's settings, bound to the plugin's config file.
    /// </summary>
    internal static class HotbarConfig
    {
        /// <summary>
        /// The color the game uses on its own for the slot numbers: the three bytes of #98D0FF over an
        /// opaque alpha.
        /// </summary>
        internal static readonly Color GameNumberColor = new Color(0.59607846f, 0.8156863f, 1f, 1f);

        /// <summary>
        /// These strings are the section headers in the config file and half of each entry's key,
        /// so renaming one detaches values already saved under the old name from these entries.
        /// </summary>
        internal const string SectionGeneral = "1 - General";
        internal const string SectionBackgrounds = "2 - Backgrounds";
        internal const string SectionNumbers = "3 - Numbers";
        internal const string SectionBorder = "4 - Border";
        internal const string SectionBar = "5 - Bar";

        internal static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Has no range attached, so zero or negative values in the file reach readers of this
        /// entry unchanged.
        /// </summary>
        internal static ConfigEntry<int> RefreshFrames;

        internal static ConfigEntry<bool> EnableAllCellsBackground;
        internal static ConfigEntry<Color> AllCellsBackgroundColor;
        internal static ConfigEntry<bool> EnableEquippedBackground;
        internal static ConfigEntry<Color> EquippedBackgroundColor;

        internal static ConfigEntry<bool> EnableAllCellsNumberColor;
        internal static ConfigEntry<Color> AllCellsNumberColor;
        internal static ConfigEntry<bool> EnableEquippedNumberColor;
        internal static ConfigEntry<Color> EquippedNumberColor;

        internal static ConfigEntry<bool> EnableEquippedBorderColor;
        internal static ConfigEntry<Color> EquippedBorderColor;
        internal static ConfigEntry<float> EquippedBorderThickness;
        internal static ConfigEntry<float> EquippedBorderOffset;
        internal static ConfigEntry<bool> EquippedBorderGrowsWithOffset;
        internal static ConfigEntry<bool> EquippedBorderOutsideCell;

        internal static ConfigEntry<bool> EnableEquippedBar;
        internal static ConfigEntry<Color> EquippedBarColor;
        internal static ConfigEntry<float> EquippedBarThickness;
        internal static ConfigEntry<float> EquippedBarWidth;
        /// <summary>
        /// BepInEx writes an enum setting as its member name, so reordering HotbarBar.Side keeps
        /// saved choices while renaming a member does not.
        /// </summary>
        internal static ConfigEntry<HotbarBar.Side> EquippedBarSide;
        internal static ConfigEntry<float> EquippedBarOffset;
        internal static ConfigEntry<float> EquippedBarOffsetAlong;

        /// <summary>
        /// Each call looks up its section and key and uses the saved value when the file has one,
        /// otherwise the default given here. Keys come from nameof, so renaming a field changes its
        /// key in the file and leaves the value saved under the old key unused.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            Enabled = config.Bind(SectionGeneral, nameof(Enabled), true, "Master switch. While false the mod restores the hotbar to the colors the game draws on its own.");
            RefreshFrames = config.Bind(SectionGeneral, nameof(RefreshFrames), 15, "How many frames to wait between two passes over the hotbar (15 frames is about 0.25 s at 60 FPS). Higher means less work, slower reaction to changes. Below 1 is treated as 1.");

            // With these defaults, the equipped frame and the equipped number color are the only
            // effects that start on; both backgrounds, the all-cells number color and the bar
            // start off.
            EnableAllCellsBackground = config.Bind(SectionBackgrounds, nameof(EnableAllCellsBackground), false, "Whether a background is drawn under the content of every hotbar cell. While false the cells keep the background the game gives them.");
            // The default's alpha of 0.35 is part of the stored color, so opacity is chosen in the
            // file together with the color rather than by a separate setting.
            AllCellsBackgroundColor = config.Bind(SectionBackgrounds, nameof(AllCellsBackgroundColor), new Color(0f, 0f, 0f, 0.35f), "Background color of every hotbar cell. Pick a color with the swatch; the alpha channel sets the opacity. The default is a light black veil.");
            EnableEquippedBackground = config.Bind(SectionBackgrounds, nameof(EnableEquippedBackground), false, "Whether the background of the cell holding the equipped item is recolored. While false that cell keeps the background the game gives it.");
            EquippedBackgroundColor = config.Bind(SectionBackgrounds, nameof(EquippedBackgroundColor), new Color(1f, 0f, 0f, 0.35f), "Background color of the hotbar cell of the item you currently have equipped (weapon or shield). It wins over AllCellsBackgroundColor on that cell.");

            EnableAllCellsNumberColor = config.Bind(SectionNumbers, nameof(EnableAllCellsNumberColor), false, "Whether AllCellsNumberColor is used. While false every slot number keeps the color the game gives it.");
            // Defaults to GameNumberColor, so turning EnableAllCellsNumberColor on without editing
            // this color leaves the numbers looking as the game draws them.
            AllCellsNumberColor = config.Bind(SectionNumbers, nameof(AllCellsNumberColor), GameNumberColor, "Color of the slot number of every hotbar cell. The default #98D0FF is the color the game uses on its own.");
            EnableEquippedNumberColor = config.Bind(SectionNumbers, nameof(EnableEquippedNumberColor), true, "Whether EquippedNumberColor is used on the equipped cell. While false that number follows AllCellsNumberColor.");
            EquippedNumberColor = config.Bind(SectionNumbers, nameof(EquippedNumberColor), new Color(1f, 0.84313726f, 0f, 1f), "Color of the slot number of the item you currently have equipped (weapon or shield). It wins over AllCellsNumberColor on that cell.");

            EnableEquippedBorderColor = config.Bind(SectionBorder, nameof(EnableEquippedBorderColor), true, "Whether a frame is drawn around the cell holding the equipped item.");
            EquippedBorderColor = config.Bind(SectionBorder, nameof(EquippedBorderColor), new Color(1f, 1f, 0f, 0.745f), "Color of the frame drawn around the hotbar cell of the item you currently have equipped (weapon or shield).");
            // AcceptableValueRange makes BepInEx clamp this entry to 1–20 whether the value comes
            // from the file or is set at run time, so readers never see 0 or less.
            EquippedBorderThickness = config.Bind(SectionBorder, nameof(EquippedBorderThickness), 3f, new ConfigDescription("Width of the frame drawn around the equipped cell, in UI units (about one screen pixel at 1080p).", new AcceptableValueRange<float>(1f, 20f)));
            // In HotbarBorder.SetGeometry's terms each edge is pivoted on the cell edge and moved
            // outward by this value. With thickness 3, an offset of 3 places the frame flush
            // outside the cell. The default -1 pulls each edge one unit inward, so it covers 1 to
            // 4 units inside the cell.
            EquippedBorderOffset = config.Bind(SectionBorder, nameof(EquippedBorderOffset), -1f, new ConfigDescription("Where the frame sits relative to the edge of the equipped cell, in UI units. 0 draws it just inside the cell, a positive value pushes it outside (at +thickness it sits flush against the outside), a negative value pulls it further inside.", new AcceptableValueRange<float>(-20f, 20f)));
            EquippedBorderGrowsWithOffset = config.Bind(SectionBorder, nameof(EquippedBorderGrowsWithOffset), true, "Whether the frame grows with EquippedBorderOffset, so it still surrounds the whole cell and its four edges keep meeting at the corners. While false the edges only slide, which opens the corners as soon as the offset gets bigger than EquippedBorderThickness.");
            EquippedBorderOutsideCell = config.Bind(SectionBorder, nameof(EquippedBorderOutsideCell), true, "Draws the frame just outside the equipped cell, one thickness beyond its edge instead of over the edge. EquippedBorderOffset still applies on top of that, and EquippedBorderGrowsWithOffset is ignored so the corners stay closed.");

            EnableEquippedBar = config.Bind(SectionBar, nameof(EnableEquippedBar), false, "Whether a single bar is drawn along one side of the cell holding the equipped item. It is independent of the frame drawn by EnableEquippedBorderColor, and both can be on at the same time.");
            EquippedBarColor = config.Bind(SectionBar, nameof(EquippedBarColor), new Color(1f, 1f, 0f, 1f), "Color of the bar drawn on the equipped cell. The alpha channel sets the opacity.");
            EquippedBarThickness = config.Bind(SectionBar, nameof(EquippedBarThickness), 3f, new ConfigDescription("Thickness of the bar, its small dimension perpendicular to the side it sits on, in UI units (about one screen pixel at 1080p).", new AcceptableValueRange<float>(1f, 20f)));
            // HotbarBar.Stretch maps any value at or below 0 to the full side, so the negative
            // half of this range draws the same as 0.
            EquippedBarWidth = config.Bind(SectionBar, nameof(EquippedBarWidth), 0f, new ConfigDescription("Length of the bar along its side, in UI units. 0 draws it over the whole side; a shorter bar starts centered on that side, and EquippedBarOffsetAlong moves it along.", new AcceptableValueRange<float>(-100f, 100f)));
            EquippedBarSide = config.Bind(SectionBar, nameof(EquippedBarSide), HotbarBar.Side.Bottom, "Which side of the equipped cell the bar sits on: Top, Bottom, Left or Right.");
            // With the default thickness 3, an offset of 3 would sit flush outside, so the default
            // 7 leaves a 4-unit gap between the cell edge and the bar.
            EquippedBarOffset = config.Bind(SectionBar, nameof(EquippedBarOffset), 7f, new ConfigDescription("Where the bar sits relative to the cell edge it hangs on, in UI units. 0 puts it just inside the cell, a positive value pushes it outside (at +thickness it sits flush against the outside), a negative value pulls it further inside.", new AcceptableValueRange<float>(-20f, 20f)));
            EquippedBarOffsetAlong = config.Bind(SectionBar, nameof(EquippedBarOffsetAlong), 0f, new ConfigDescription("How far the bar slides along its side, in UI units: positive means right for the top and bottom sides, upward for the left and right sides. 0 keeps it centered.", new AcceptableValueRange<float>(-20f, 20f)));
        }
    }
}
