using System;
using System.IO;
using System.Diagnostics;
using Xunit;
using Xunit.Abstractions;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
public class OfflineScratch
{
    readonly ITestOutputHelper o;
    public OfflineScratch(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Explore()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), "prefs" + Guid.NewGuid() + ".json"));
        Program.Register();
        var sw = new StringWriter(); var old = Console.Out; Console.SetOut(sw);
        var err = new StringWriter(); var olde = Console.Error; Console.SetError(err);
        var st = Stopwatch.StartNew();
        Program.Run(new StringReader("tap Training1\nwait 300\nscreen\n"), false);
        Console.SetOut(old); Console.SetError(olde);
        o.WriteLine(st.Elapsed.ToString());
        o.WriteLine(sw.ToString());
        var e = err.ToString(); o.WriteLine(e.Length > 5000 ? e.Substring(0, 5000) : e);
    }
}
