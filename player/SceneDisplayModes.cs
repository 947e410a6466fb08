// Scene part: display (vision) modes of the main viewer (the mode base's materials, scales, bar skin, legend and
// area-of-effect renderer, the vision-mode panel of the side menu).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>A horizontal gradient through the colours, low on the left.</summary>
    static Texture2D DmScale(string name, params Color[] stops)
    {
        var t = new Texture2D(64, 1) { name = name, wrapMode = TextureWrapMode.Clamp };
        for (int x = 0; x < 64; x++)
        {
            float f = x / 63f * (stops.Length - 1);
            int i = Mathf.Min((int)f, stops.Length - 2);
            t.SetPixel(x, 0, Color.Lerp(stops[i], stops[i + 1], f - i));
        }
        t.Apply();
        return t;
    }

    static Material DmMat(string name, string shader, Color colour)
    {
        var m = new Material(Shader.Find(shader)) { name = name, color = colour };
        return m;
    }

    /// <summary>The mode base's inspector values: materials, scales, the bar skin, the legend and the area-of-effect renderer.</summary>
    static DisplayModeBase DmBase(GameObject core, GameObject canvas, int assetLayer)
    {
        var scale = DmScale("Scale", Color.blue, Color.green, Color.red);
        var diff = DmScale("Differential Scale", Color.blue, Color.white, Color.red);
        // Clipping swaps to a shader that washes out values beyond the range (_Saturation).
        var clip = Shader.Find("Custom/Variable Clip");
        if (!clip.properties.Contains("_Saturation")) clip.properties.Add("_Saturation");
        var variable = DmMat("Variable", "Custom/Variable", Color.white);
        variable.SetFloat("_Level", 0);
        variable.SetTexture("_Response", scale);
        var discrete = DmMat("Discrete", "Custom/Discrete", Color.white);
        discrete.SetColor("_Tint", Color.white);
        var legend = UI("Legend", canvas, "Image");
        Place(legend, 560, 200, 140, 200);
        var row = UI("Template", legend, "Image");
        Text(row, "Text", "");
        row.SetActive(false);
        Add(legend, "DisplayModeLegend", "Template", row);
        legend.SetActive(false);
        var aoe = (Behaviour)Add(core, "AOEEngine");
        aoe.enabled = false;
        var builder = Player.Find("Builder");
        if (builder != null) Set(builder.GetComponent<OptimisedEnvBuild>(), "ScaleZeroBased", scale, "ScaleDifferential", diff);
        return (DisplayModeBase)Add(core, "DisplayModeBase", "DefaultVariableMaterial", variable, "DefaultDiscreteMaterial", discrete,
            "DefaultVariableFlowMaterial", DmMat("Variable Flow", "Custom/Variable", Color.white), "OtherMaterial", DmMat("Other", "Custom/Faded", Color.grey),
            "DefaultScale", scale, "DefaultDiffScale", diff, "Black", DmScale("Black", Color.black, Color.black), "RangeStart", DmScale("Range Start", Color.white, Color.white),
            "FlareTexture", DmScale("Flare", Color.white, Color.white), "ClipShaders", new List<ClipShaderSub> { new ClipShaderSub { Conventional = Shader.Find("Custom/Variable"), Clip = clip } },
            "Skin", TourSkin("Modes", "ViewName", "ViewDetail", "ResetButton", "LockButton", "LockButtonActive", "ClipButton", "ClipButtonActive"),
            "DisplayModes", new DisplayModeInfo[0], "Legend", legend.GetComponent<DisplayModeLegend>(), "AOERenderer", aoe, "OnlyVoxelAssetsOn", (LayerMask)(1 << assetLayer), "ShowMax", true);
    }

    static partial void DisplayModes(Viewer v)
    {
        DmBase(v.Core, v.Canvas, 9);
        // The vision-mode panel of the side menu: a list of mode buttons (template and the fixed Overview) and a style segment.
        var menu = v.Canvas.transform.Find("Menu").GetComponent<ToggleSet>();
        var panel = UI("Display Mode", menu.gameObject, "Animator");
        Place(panel, 160, 0, 240, 400);
        var vm = (VisionModeUI)Add(panel, "VisionModeUI");
        var modesTab = ArgButton("Modes Tab", panel, vm, "ChangeMode", "modes");
        var buttonsTab = ArgButton("Buttons Tab", panel, vm, "ChangeMode", "buttons");
        var list = UI("Modes", panel, "ScrollRect");
        var content = UI("Content", list);
        var template = UI("VMButton", content, "Image", "Button");
        Place(template, 0, -35, 200, 30);
        Text(template, "Text", "");
        Wire(template.GetComponent<Button>().onClick, Add(template, "UIVMButton", "VMUI", vm), "Activate");
        template.SetActive(false);
        var overview = UI("Overview", content, "Image", "Button");
        Place(overview, 0, 0, 200, 30);
        Text(overview, "Text", "Overview");
        Wire(overview.GetComponent<Button>().onClick, Add(overview, "UIVMButton", "VMUI", vm, "VMName", "Overview"), "Activate");
        var buttons = UI("Buttons", panel);
        buttons.SetActive(false);
        var builder = Player.Find("Builder");
        var popup = v.Canvas.transform.Find("Popup Menu");
        Set(vm, "VMButton", template, "StyleSegment", UI("Style", panel), "ModeList", list, "ButtonList", buttons,
            "ModeButton", modesTab.GetComponent<Image>(), "ButtonButton", buttonsTab.GetComponent<Image>(),
            "Builder", builder != null ? builder.GetComponent<OptimisedEnvBuild>() : null, "PopupUI", popup != null ? popup.GetComponent<PopupListMenu>() : null);
        MenuPanel(menu, "Display Mode", vm, -205);
    }
}
