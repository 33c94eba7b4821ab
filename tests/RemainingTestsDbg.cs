using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class RemainingTestsDbg
{
    ITestOutputHelper o; public RemainingTestsDbg(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Dbg()
    {
        EngineLoop.Reset();
        Screen.width = 2400; Screen.height = 1080;
        var f = typeof(ResolutionManager).GetField("self", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        o.WriteLine("self before: " + (f.GetValue(null) == null) + " " + ((ResolutionManager)f.GetValue(null) == null));
        var old = Console.Out; var sw = new System.IO.StringWriter(); Console.SetOut(sw);
        new GameObject("rm").AddComponent<ResolutionManager>();
        Console.SetOut(old);
        o.WriteLine("log: " + sw);
        o.WriteLine($"screen {Screen.width}x{Screen.height} self set: {((ResolutionManager)f.GetValue(null) != null)}");
    }
}
