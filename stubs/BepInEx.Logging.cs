// Stand-in for BepInEx's logging (BepInEx.Logging). Not BepInEx: each message is one line on the
// console.
using System;

namespace BepInEx.Logging;

public sealed class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data)
    {
        Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}
