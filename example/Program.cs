// The host's part, played with the stand-ins in stubs/: BepInEx loads the plug-in at game start,
// then the game makes its 8-slot hotbar and runs frames; last, one line a slot tells its colors.
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CustomHotbarColors;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

int equipped = args.Length > 0 ? int.Parse(args[0]) : 1;
Chainloader.LoadPlugins(Assembly.Load("CustomHotbarColors"));
HotkeyBar bar = Hud.MakeHotbar(8, equipped);

// More than RefreshFrames frames, so at least one refresh after the first runs.
for (int frame = 0; frame <= Mathf.Max(1, HotbarConfig.RefreshFrames.Value); frame++)
{
    Engine.RunFrame();
}

for (int i = 0; i < bar.transform.childCount; i++)
{
    Transform cell = bar.transform.GetChild(i);
    Image marker = cell.Find("equiped").GetComponent<Image>();
    string line = $"slot {i + 1}: number {Hex(cell.Find("binding").GetComponent<TMP_Text>().color)}"
        + $", equiped {(marker.gameObject.activeSelf ? "shown" : "hidden")} {Hex(marker.color)}";
    RectTransform overlay = Shown(cell, "CustomHotbarColorsBackground", null);
    if (overlay != null)
    {
        line += $", background {Hex(overlay.GetComponent<Image>().color)}";
    }

    RectTransform top = Shown(cell, HotbarBorder.ObjectName, "top");
    if (top != null)
    {
        line += $", frame {Hex(top.GetComponent<Image>().color)} top sizeDelta {top.sizeDelta} anchoredPosition {top.anchoredPosition}";
    }

    RectTransform edge = Shown(cell, HotbarBar.ObjectName, "bar");
    if (edge != null)
    {
        line += $", bar {Hex(edge.GetComponent<Image>().color)} anchors {edge.anchorMin}-{edge.anchorMax} sizeDelta {edge.sizeDelta} anchoredPosition {edge.anchoredPosition}";
    }

    Console.WriteLine(line);
}

static string Hex(Color color) => TomlTypeConverter.ConvertToString(color, typeof(Color));

// The object under the cell with that name, or its child, where it shows.
static RectTransform Shown(Transform cell, string name, string child)
{
    Transform found = cell.Find(name);
    if (found == null || !found.gameObject.activeSelf)
    {
        return null;
    }

    return (RectTransform)(child == null ? found : found.Find(child));
}
