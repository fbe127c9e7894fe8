// Stand-in for the game, which can't run here: its HotkeyBar component and the part of its HUD code
// that makes the hotbar, one cell a slot, and marks the slot of the equipped item.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HotkeyBar : MonoBehaviour
{
    public GameObject m_elementPrefab;

    /// <summary>
    /// The game's own work on enabling the bar is not needed here; the plug-in's patch runs after
    /// this method.
    /// </summary>
    private void OnEnable()
    {
    }
}

/// <summary>
/// The game's HUD code for the hotbar.
/// </summary>
public static class Hud
{
    /// <summary>
    /// The game's own #98D0FF for the slot numbers.
    /// </summary>
    private static readonly Color NumberColor = new Color(0.59607846f, 0.8156863f, 1f, 1f);

    /// <summary>
    /// The game's own tint of the marker on the equipped cell.
    /// </summary>
    public static readonly Color MarkerColor = new Color(1f, 0.5f, 0f, 0.5f);

    /// <summary>
    /// Builds the bar and its cells while hidden, then shows it, as the game does with its HUD.
    /// </summary>
    public static HotkeyBar MakeHotbar(int slots, int equipped, string name = "HotKeyBar")
    {
        var root = new GameObject(name, typeof(RectTransform));
        root.SetActive(false);
        HotkeyBar bar = root.AddComponent<HotkeyBar>();
        // The prefab is an asset, never shown in the scene.
        bar.m_elementPrefab = MakeCell(null, "");
        bar.m_elementPrefab.SetActive(false);
        for (int slot = 1; slot <= slots; slot++)
        {
            AddCell(bar);
        }

        Equip(bar, equipped);
        root.SetActive(true);
        return bar;
    }

    /// <summary>
    /// Adds a cell at the end of the bar, numbered after the last one.
    /// </summary>
    public static void AddCell(HotkeyBar bar)
    {
        MakeCell(bar.transform, (bar.transform.childCount + 1).ToString());
    }

    /// <summary>
    /// Only the cell of the equipped slot shows its marker.
    /// </summary>
    public static void Equip(HotkeyBar bar, int slot)
    {
        for (int i = 0; i < bar.transform.childCount; i++)
        {
            bar.transform.GetChild(i).Find("equiped").gameObject.SetActive(i == slot - 1);
        }
    }

    private static GameObject MakeCell(Transform parent, string number)
    {
        var cell = new GameObject("element", typeof(RectTransform));
        cell.transform.SetParent(parent, false);
        ((RectTransform)cell.transform).sizeDelta = new Vector2(70f, 70f);

        var binding = new GameObject("binding", typeof(RectTransform), typeof(TMP_Text));
        binding.transform.SetParent(cell.transform, false);
        TMP_Text text = binding.GetComponent<TMP_Text>();
        text.text = number;
        text.color = NumberColor;

        var marker = new GameObject("equiped", typeof(RectTransform), typeof(Image));
        marker.transform.SetParent(cell.transform, false);
        marker.GetComponent<Image>().color = MarkerColor;
        marker.SetActive(false);
        return cell;
    }
}
