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
        Assert.InRange(Mathf.DeltaAngle(before, go.transform.eulerAngles.y), 45 * 10 * Time.fixedDeltaTime * 0.9f, 45 * 10 * Time.fixedDeltaTime * 1.1f);
        StringAssert(Harness.Do("scene Spinner"), "Spinner");
        Harness.Do("quit");
        Assert.True(Engine.QuitRequested);
    }

    static void StringAssert(string text, string part) { Assert.Contains(part, text); }
}
