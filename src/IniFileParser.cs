/*
 * Parses INI text into a map from section name to key/value pairs. Header lines select the current
 * section, and a repeated header reuses the same dictionary. Later duplicate keys overwrite
 * earlier ones. Lines before the first header, and lines without '=', are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElraLor.LiveSync.Revit
{
    public class IniFileParser
    {
        public Dictionary<string, Dictionary<string, string>> ReadIniFile(Stream stream)
        {
            // Disposing the reader also closes the stream passed in.
            using var reader = new StreamReader(stream);
            var result = new Dictionary<string, Dictionary<string, string>>();

            Dictionary<string, string>? currentSection = null;

            while (reader.ReadLine() is { } line)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var sectionName = line[1..^1];
                    if (!result.TryGetValue(sectionName, out currentSection))
                    {
                        currentSection = new();
                        result[sectionName] = currentSection;
                    }
                }
                else if (currentSection is not null)
                {
                    // Only the first '=' splits, so "a=b=c" gives key "a" and value "b=c"; neither
                    // part is trimmed.
                    var parts = line.Split(["="], 2, StringSplitOptions.None);
                    if (parts.Length == 2)
                    {
                        currentSection[parts[0]] = parts[1];
                    }
                }
            }

            return result;
        }
    }
}
