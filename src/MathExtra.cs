using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class StringNumberPair
{
    public string sourceString = "";
    public int intValue;
}

public static class MathExtra
{
    /// <summary>
    /// Whole seconds as m:ss, so 2.5 gives "0:02" and 75 gives "1:15".
    /// </summary>
    public static string TimeInMinutesAndSeconds(float seconds)
    {
        int totalSeconds = Mathf.FloorToInt(seconds);
        return (totalSeconds / 60) + ":" + (totalSeconds % 60).ToString("00");
    }

    /// <summary>
    /// Whole seconds as h:mm:ss, so 3725 gives "1:02:05".
    /// </summary>
    public static string TimeInHoursMinutesAndSeconds(float seconds)
    {
        int totalSeconds = Mathf.FloorToInt(seconds);
        return (totalSeconds / 3600) + ":" + (totalSeconds / 60 % 60).ToString("00") + ":" + (totalSeconds % 60).ToString("00");
    }

    /// <summary>
    /// The numbers 0 to count - 1 in a random order.
    /// </summary>
    public static List<int> ShuffledIndexList(int count)
    {
        List<int> indexes = new List<int>();
        for (int i = 0; i < count; i++)
        {
            indexes.Insert(UnityEngine.Random.Range(0, indexes.Count + 1), i);
        }
        return indexes;
    }

    /// <summary>
    /// Counts non-overlapping occurrences, ignoring case. An empty substring is never found.
    /// </summary>
    public static int NumberOfInstancesOfSubstring(string source, string substring)
    {
        if (string.IsNullOrEmpty(substring))
        {
            return 0;
        }
        int count = 0;
        int index = source.IndexOf(substring, StringComparison.OrdinalIgnoreCase);
        while (index >= 0)
        {
            count++;
            index = source.IndexOf(substring, index + substring.Length, StringComparison.OrdinalIgnoreCase);
        }
        return count;
    }

    /// <summary>
    /// Every decimal number in the text, in order; a leading minus sign is kept, so "-7" gives -7.
    /// </summary>
    public static List<int> GetDecimalIntegersInString(string source)
    {
        List<int> numbers = new List<int>();
        foreach (Match match in Regex.Matches(source, "-?[0-9]+"))
        {
            int value;
            if (int.TryParse(match.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                numbers.Add(value);
            }
        }
        return numbers;
    }

    /// <summary>
    /// Every run of hex digits, in any case and also inside words, shortest first, and in text
    /// order among equal lengths.
    /// Values keep their low 28 bits, so the low 16 bits of a long token are exact.
    /// </summary>
    public static List<StringNumberPair> GetHexIntegersInString(string source)
    {
        List<StringNumberPair> pairs = new List<StringNumberPair>();
        foreach (Match match in Regex.Matches(source, "[0-9A-Fa-f]+"))
        {
            int value = 0;
            foreach (char c in match.Value)
            {
                value = (value * 16 + Convert.ToInt32(c.ToString(), 16)) % 0x10000000;
            }
            pairs.Add(new StringNumberPair { sourceString = match.Value, intValue = value });
        }
        return pairs.OrderBy(pair => pair.sourceString.Length).ToList();
    }
}
