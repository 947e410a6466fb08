/*
 * Tests drive the player harness through console-style commands: one checks a spinning object's
 * yaw and the scene and quit commands, the other presses an indexed row among same-named clones.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void DecorativeSpinTurnsItsObjectFrameByFrame()
    {
        Harness.Load();
        var go = Scenes.Obj("Spinner", null, "AutoRotation");
        Harness.Frames(1);
        float before = go.transform.eulerAngles.y;
        Harness.Frames(10);
        // The expected turn is 45 degrees per step over 10 steps, within 10%. For example, a step
        // of 0.02 s gives 9 degrees, accepted from 8.1 to 9.9.
        Assert.InRange(Mathf.DeltaAngle(before, go.transform.eulerAngles.y), 45 * 10 * Time.fixedDeltaTime * 0.9f, 45 * 10 * Time.fixedDeltaTime * 1.1f);
        StringAssert(Harness.Do("scene Spinner"), "Spinner");
        Assert.StartsWith("Search Button ", Harness.Do("scene \"Canvas/Menu/Search Button\""));
        Harness.Do("quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void PressReachesTheNthOfSameNamedRows()
    {
        Harness.Load();
        Harness.Do("press \"Menu/Play Button\"");
        var output = new System.IO.StringWriter();
        var old = System.Console.Out;
        System.Console.SetOut(output);
        // The console is swapped out so the OpenURL line is captured. The finally block restores
        // it even if the assert fails.
        try { Assert.Equal("", Harness.Do("press Content/Item(Clone)[5]")); } finally { System.Console.SetOut(old); }
        Assert.Contains("OpenURL: http://" + Scenes.Server + "/dashboard/1", output.ToString());
        Assert.StartsWith("nothing to press", Harness.Do("press Content/Item(Clone)[6]"));
    }

    static void StringAssert(string text, string part) { Assert.Contains(part, text); }
}
