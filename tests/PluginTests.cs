/*
 * Drives the CustomHotbarColors plug-in end to end against the stubs: each test gets its own
 * temporary config folder, loads the plug-in through Chainloader, builds hotbars with Hud and runs
 * frames with Engine. Settings change through HotbarConfig entries; each change is saved to the
 * .cfg at once, and the plug-in picks it up at its next refresh, so a test sets values and then
 * calls Refresh before reading. Cells are read back by child index, and colors are compared as
 * RRGGBBAA strings made by the stub's TomlTypeConverter. Dispose destroys the plug-in, which also
 * removes its patch, so the next test starts unpatched.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CustomHotbarColors;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The stand-ins' scene, the frame loop and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomHotbarColors.Tests
{
    /// <summary>
    /// Each test joins the plug-in as the game does: the chainloader loads it, the game makes its
    /// hotbar, frames run, and the test reads the cells.
    /// </summary>
    public sealed class PluginTests : IDisposable
    {
        private const string Gold = "FFD700FF";
        private const string Game = "98D0FFFF";
        private const string Green = "00FF00FF";

        /// <summary>
        /// Each test instance gets a fresh folder, so a .cfg left by one test is never read by the
        /// next; Dispose deletes it recursively.
        /// </summary>
        private readonly string _configFolder = Directory.CreateTempSubdirectory().FullName;
        private BaseUnityPlugin _plugin;
        private HotkeyBar _bar;

        public PluginTests()
        {
            // Set before any Load, so the plug-in's ConfigFile is created in this test's folder.
            Paths.ConfigPath = _configFolder;
        }

        public void Dispose()
        {
            // Destroying the plug-in is what unpatches it; UnloadRemovesTheStylersAndThePatch
            // shows that a bar made afterwards stays unstyled.
            Object.Destroy(_plugin);
            // Unity's bool conversion on Object: false when no bar was made or it was already
            // destroyed, so a test that failed early still cleans up.
            if (_bar)
            {
                Object.Destroy(_bar.gameObject);
            }

            Directory.Delete(_configFolder, true);
        }

        [Fact]
        public void LoadLogsBindsTheSettingsAndStylesTheBarAlreadyUp()
        {
            _bar = Hud.MakeHotbar(4, 2);
            // The plug-in's log reaches the console, so Console.Out is swapped for a StringWriter
            // during Load and restored in finally, even if Load throws.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Load();
            }
            finally
            {
                Console.SetOut(console);
            }

            // The bar was made before Load, so these checks show that the plug-in styles a hotbar
            // already in the scene, not only ones created after it loads.
            Assert.Contains("[Info   :CustomHotbarColors] CustomHotbarColors has landed", log.ToString());
            string[] file = File.ReadAllLines(Path.Combine(_configFolder, "solrorio.CustomHotbarColors.cfg"));
            Assert.Equal(new[] { "[1 - General]", "[2 - Backgrounds]", "[3 - Numbers]", "[4 - Border]", "[5 - Bar]" }, file.Where(line => line.StartsWith("[")));
            // 23 "Key = value" lines spread over the five sections; a new or removed setting
            // changes this count.
            Assert.Equal(23, file.Count(line => line.Contains(" = ")));
            Assert.Equal(Gold, Number(2));
            // Slot 2 is the equipped one after MakeHotbar(4, 2); slot 1 keeps the unstyled color.
            Assert.Equal(Game, Number(1));
        }

        [Fact]
        public void PatchStylesTheHotKeyBarWhenEnabledAndLeavesOtherBarsAlone()
        {
            Load();
            HotkeyBar other = Hud.MakeHotbar(4, 2, "OtherBar");
            _bar = Hud.MakeHotbar(4, 2);

            // GetChild(1) is slot 2 of the other bar: equipped, yet it keeps Game, because the
            // patch only styles the bar it targets.
            Assert.Equal(Game, Hex(other.transform.GetChild(1).Find("binding").GetComponent<TMP_Text>().color));
            Assert.Equal(Gold, Number(2));

            // Hidden, the bar's refresh stops; shown again, the patch styles it at once.
            _bar.gameObject.SetActive(false);
            // The slot is equipped while hidden, so only the styling done on re-activation can
            // turn slot 3 gold without any frames run.
            Hud.Equip(_bar, 3);
            _bar.gameObject.SetActive(true);
            Assert.Equal(Gold, Number(3));
            Object.Destroy(other.gameObject);
        }

        [Fact]
        public void NumbersFollowTheAllCellsAndEquippedColors()
        {
            Load();
            // All-cells colors every number green, but the equipped color still wins on slot 2.
            HotbarConfig.EnableAllCellsNumberColor.Value = true;
            HotbarConfig.AllCellsNumberColor.Value = Parse(Green);
            _bar = Hud.MakeHotbar(4, 2);
            Assert.Equal(Green, Number(1));
            Assert.Equal(Gold, Number(2));

            // With the equipped color off, slot 2 falls back to the all-cells green after one
            // refresh.
            HotbarConfig.EnableEquippedNumberColor.Value = false;
            Refresh();
            Assert.Equal(Green, Number(2));

            HotbarConfig.EnableEquippedNumberColor.Value = true;
            // With only the equipped color on, the old slot 2 returns to Game and the new slot 3
            // turns gold.
            HotbarConfig.EnableAllCellsNumberColor.Value = false;
            Hud.Equip(_bar, 3);
            Refresh();
            Assert.Equal(Game, Number(2));
            Assert.Equal(Gold, Number(3));
        }

        [Fact]
        public void BackgroundsGoUnderEveryCellAndOnTheEquippedMarker()
        {
            Load();
            HotbarConfig.EnableAllCellsBackground.Value = true;
            HotbarConfig.EnableEquippedBackground.Value = true;
            _bar = Hud.MakeHotbar(4, 2);

            for (int slot = 1; slot <= 4; slot++)
            {
                Image overlay = Cell(slot).GetChild(0).GetComponent<Image>();
                Assert.Equal("CustomHotbarColorsBackground", overlay.name);
                // The overlay's name, color and raycastTarget false are checked on all four cells,
                // not only the equipped one.
                Assert.Equal("00000059", Hex(overlay.color));
                Assert.False(overlay.raycastTarget);
            }

            // The equipped background recolors the cell's own "equiped" Image instead of adding
            // another object.
            Assert.Equal("FF000059", Hex(Marker(2).color));

            // Where the marker has no Image, the overlay carries the equipped color instead.
            Object.Destroy(Marker(3));
            Hud.Equip(_bar, 3);
            Refresh();
            Assert.Equal("FF000059", Hex(Cell(3).GetChild(0).GetComponent<Image>().color));
            // Slot 2 goes back to the all-cells color, so the equipped color moves with the
            // equipment instead of piling up.
            Assert.Equal("00000059", Hex(Cell(2).GetChild(0).GetComponent<Image>().color));
        }

        [Fact]
        public void FrameSurroundsTheEquippedCellAndMovesWithIt()
        {
            Load();
            _bar = Hud.MakeHotbar(4, 2);

            // Outside the cell: offset -1 plus the thickness 3, grown by twice that.
            Assert.Equal("FFFF00BE", Hex(Edge(2, "top").GetComponent<Image>().color));
            // 2 * (-1 + 3) = 4 wide, 3 thick, set 2 units out from the top edge.
            Assert.Equal(new Vector2(4f, 3f), Edge(2, "top").sizeDelta);
            Assert.Equal(new Vector2(0f, 2f), Edge(2, "top").anchoredPosition);
            Assert.Equal(new Vector2(3f, 4f), Edge(2, "left").sizeDelta);
            // The left edge is the same geometry turned: 3 wide, 4 tall, 2 units to the left.
            Assert.Equal(new Vector2(-2f, 0f), Edge(2, "left").anchoredPosition);

            HotbarConfig.EquippedBorderOutsideCell.Value = false;
            HotbarConfig.EquippedBorderGrowsWithOffset.Value = false;
            Refresh();
            // Inside and without growth, the edge spans the cell width exactly; the top sits 1
            // below the top and the bottom 1 above the bottom, pulled in by the -1 offset.
            Assert.Equal(new Vector2(0f, 3f), Edge(2, "top").sizeDelta);
            Assert.Equal(new Vector2(0f, -1f), Edge(2, "top").anchoredPosition);
            Assert.Equal(new Vector2(0f, 1f), Edge(2, "bottom").anchoredPosition);

            Hud.Equip(_bar, 3);
            Refresh();
            // Only one frame shows at a time: the old cell's frame is hidden, not destroyed, when
            // the equipment moves.
            Assert.False(Cell(2).Find(HotbarBorder.ObjectName).gameObject.activeSelf);
            Assert.True(Cell(3).Find(HotbarBorder.ObjectName).gameObject.activeSelf);
        }

        [Theory]
        [InlineData(HotbarBar.Side.Bottom, 0f, 0f, 1f, 0f, -30f, 3f, 2f, -7f)]
        [InlineData(HotbarBar.Side.Top, 0f, 1f, 1f, 1f, -30f, 3f, 2f, 7f)]
        [InlineData(HotbarBar.Side.Left, 0f, 0f, 0f, 1f, 3f, -30f, -7f, 2f)]
        [InlineData(HotbarBar.Side.Right, 1f, 0f, 1f, 1f, 3f, -30f, 7f, 2f)]
        internal void BarSitsOnTheChosenSideOfTheEquippedCell(HotbarBar.Side side, float minX, float minY, float maxX, float maxY, float sizeX, float sizeY, float x, float y)
        {
            Load();
            HotbarConfig.EnableEquippedBar.Value = true;
            HotbarConfig.EquippedBarSide.Value = side;
            HotbarConfig.EquippedBarWidth.Value = 40f;
            HotbarConfig.EquippedBarOffsetAlong.Value = 2f;
            _bar = Hud.MakeHotbar(4, 2);

            RectTransform bar = (RectTransform)Cell(2).Find(HotbarBar.ObjectName).Find("bar");
            Assert.Equal(new Vector2(minX, minY), bar.anchorMin);
            Assert.Equal(new Vector2(maxX, maxY), bar.anchorMax);
            // A 40-unit bar on a 70-unit side; the offset 7 pushes it outward, along 2 slides it.
            Assert.Equal(new Vector2(sizeX, sizeY), bar.sizeDelta);
            Assert.Equal(new Vector2(x, y), bar.anchoredPosition);

            // Width 0 spans the whole side.
            HotbarConfig.EquippedBarWidth.Value = 0f;
            Refresh();
            // Only the negative, shortening axis drops to 0; the positive thickness of 3 stays.
            // For Bottom, (-30, 3) becomes (0, 3).
            Assert.Equal(new Vector2(sizeX < 0f ? 0f : sizeX, sizeY < 0f ? 0f : sizeY), bar.sizeDelta);
        }

        [Fact]
        public void MasterSwitchRestoresThePrefabColorsAndStylesAgain()
        {
            Load();
            HotbarConfig.EnableAllCellsBackground.Value = true;
            HotbarConfig.EnableEquippedBackground.Value = true;
            HotbarConfig.EnableEquippedBar.Value = true;
            _bar = Hud.MakeHotbar(4, 2);

            HotbarConfig.Enabled.Value = false;
            Refresh();
            Assert.Equal(Game, Number(2));
            // Turning off restores the marker to Hud.MarkerColor, and the added objects are hidden
            // rather than destroyed, so turning on can show them again.
            Assert.Equal(Hex(Hud.MarkerColor), Hex(Marker(2).color));
            Assert.False(Cell(2).Find("CustomHotbarColorsBackground").gameObject.activeSelf);
            Assert.False(Cell(2).Find(HotbarBorder.ObjectName).gameObject.activeSelf);
            Assert.False(Cell(2).Find(HotbarBar.ObjectName).gameObject.activeSelf);

            HotbarConfig.Enabled.Value = true;
            Refresh();
            Assert.Equal(Gold, Number(2));
            Assert.Equal("FF000059", Hex(Marker(2).color));
            Assert.True(Cell(2).Find("CustomHotbarColorsBackground").gameObject.activeSelf);
            Assert.True(Cell(2).Find(HotbarBorder.ObjectName).gameObject.activeSelf);
            Assert.True(Cell(2).Find(HotbarBar.ObjectName).gameObject.activeSelf);
        }

        [Fact]
        public void RefreshWaitsRefreshFramesEvenAtZeroAndTakesInNewCells()
        {
            Load();
            _bar = Hud.MakeHotbar(4, 2);
            Hud.Equip(_bar, 3);
            // One frame before the refresh, slot 3 is equipped but still unstyled; the next frame
            // styles it.
            Frames(HotbarConfig.RefreshFrames.Value - 1);
            Assert.Equal(Game, Number(3));
            Frames(1);
            Assert.Equal(Gold, Number(3));

            // 0 is read at the next refresh and from then on counts as one frame.
            HotbarConfig.RefreshFrames.Value = 0;
            HotbarConfig.EnableAllCellsNumberColor.Value = true;
            HotbarConfig.AllCellsNumberColor.Value = Parse(Green);
            // These frames are enough for the refresh still pending under the old count to pass
            // and read 0.
            Frames(15);
            Hud.AddCell(_bar);
            // The fifth cell, added after the last refresh, is styled after a single frame, so 0
            // runs as a one-frame wait.
            Frames(1);
            Assert.Equal(Green, Number(5));
        }

        [Fact]
        public void UnloadRemovesTheStylersAndThePatch()
        {
            Load();
            HotkeyBar first = Hud.MakeHotbar(4, 2);
            Object.Destroy(_plugin);

            // After unload no stylers run, so slot 3 keeps Game however many frames pass.
            Hud.Equip(first, 3);
            Frames(HotbarConfig.RefreshFrames.Value);
            Assert.Equal(Game, Hex(first.transform.GetChild(2).Find("binding").GetComponent<TMP_Text>().color));
            Object.Destroy(first.gameObject);

            _bar = Hud.MakeHotbar(4, 2);
            // A bar made after unload is not styled even on its equipped slot, so the patch is
            // gone as well.
            Assert.Equal(Game, Number(2));
        }

        [Fact]
        public void SettingsSavedInTheFileAreReadAtLoad()
        {
            // Lines are joined with "\n" only; the stub ConfigFile trims each line and keeps the
            // last section header for the keys below it.
            File.WriteAllText(Path.Combine(_configFolder, "solrorio.CustomHotbarColors.cfg"), string.Join("\n",
                "[3 - Numbers]",
                "EquippedNumberColor = " + Green,
                "[4 - Border]",
                "EquippedBorderThickness = 0",
                "[5 - Bar]",
                "EnableEquippedBar = true",
                "EquippedBarSide = Left"));
            Load();
            _bar = Hud.MakeHotbar(4, 2);

            Assert.Equal(Green, Number(2));
            // A saved thickness of 0 still gives a top edge 1 unit tall.
            Assert.Equal(1f, Edge(2, "top").sizeDelta.y);
            // anchorMax (0, 1) is the Left row of the bar theory, so the enum was read from its
            // member name.
            Assert.Equal(new Vector2(0f, 1f), ((RectTransform)Cell(2).Find(HotbarBar.ObjectName).Find("bar")).anchorMax);
        }

        /// <summary>
        /// Single() fails the test unless the assembly yields exactly one plug-in.
        /// </summary>
        private void Load() => _plugin = Chainloader.LoadPlugins(typeof(HotbarConfig).Assembly).Single();

        /// <summary>
        /// Runs the frames up to the next refresh, when the last one ran at a multiple of RefreshFrames.
        /// </summary>
        private static void Refresh() => Frames(HotbarConfig.RefreshFrames.Value);

        private static void Frames(int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                Engine.RunFrame();
            }
        }

        /// <summary>
        /// Slots are 1-based, children 0-based: slot 2 is child 1.
        /// </summary>
        private Transform Cell(int slot) => _bar.transform.GetChild(slot - 1);

        private string Number(int slot) => Hex(Cell(slot).Find("binding").GetComponent<TMP_Text>().color);

        private Image Marker(int slot) => Cell(slot).Find("equiped").GetComponent<Image>();

        private RectTransform Edge(int slot, string edge) => (RectTransform)Cell(slot).Find(HotbarBorder.ObjectName).Find(edge);

        /// <summary>
        /// Rounds each channel to 0–255 and prints uppercase hex, so it matches the constants above
        /// only when the colors are exact.
        /// </summary>
        private static string Hex(Color color) => TomlTypeConverter.ConvertToString(color, typeof(Color));

        /// <summary>
        /// Throws FormatException unless the string is exactly eight hex digits.
        /// </summary>
        private static Color Parse(string hex) => (Color)TomlTypeConverter.ConvertToValue(hex, typeof(Color));
    }
}
