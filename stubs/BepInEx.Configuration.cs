// Stand-in for BepInEx's settings (BepInEx.Configuration). Not BepInEx: a plain text file of
// "[Section]" headers and "Key = Value" lines. A value in the file wins over the default and is
// kept inside its range; keys missing from the file are written with their defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
    /// <summary>Each setting's text by section and key, in the file's order, then in binding order.</summary>
    private readonly Dictionary<(string Section, string Key), string> _values = new();
    private readonly Dictionary<(string Section, string Key), string> _descriptions = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath))
        {
            var section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }
        if (saveOnInit)
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }

    /// <summary>
    /// Binding the same section and key again makes a new entry here and overwrites the stored
    /// text, while BepInEx returns the entry already bound.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        var value = defaultValue;
        var inFile = _values.TryGetValue((section, key), out var text);
        if (inFile)
        {
            try
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException)
            {
                // An unreadable value falls back to the default.
            }
        }
        if (configDescription.AcceptableValues != null)
        {
            value = (T)configDescription.AcceptableValues.Clamp(value);
        }
        _values[(section, key)] = Convert.ToString(value, CultureInfo.InvariantCulture);
        _descriptions[(section, key)] = configDescription.Description;
        if (!inFile)
        {
            Save();
        }
        return new ConfigEntry<T> { Value = value };
    }

    private void Save()
    {
        var text = new StringBuilder();
        foreach (var section in _values.Keys.Select(k => k.Section).Distinct())
        {
            text.AppendLine("[" + section + "]").AppendLine();
            foreach (var setting in _values.Where(v => v.Key.Section == section))
            {
                if (_descriptions.TryGetValue(setting.Key, out var description))
                {
                    text.AppendLine("## " + description);
                }
                text.AppendLine(setting.Key.Key + " = " + setting.Value).AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

public sealed class ConfigEntry<T>
{
    /// <summary>
    /// Setting Value here only stores it, while in BepInEx the new value is kept in range, raises a
    /// change event and can be saved to the file.
    /// </summary>
    public T Value { get; set; }
}

public sealed class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// There is no check here that minValue is at most maxValue; BepInEx throws an
    /// ArgumentException when the maximum is below the minimum.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        var t = (T)value;
        return t.CompareTo(MinValue) < 0 ? MinValue : t.CompareTo(MaxValue) > 0 ? MaxValue : t;
    }
}
