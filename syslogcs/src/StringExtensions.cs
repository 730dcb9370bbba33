using System;


/// <summary>
/// Extension mathods for the string type
/// </summary>
internal static class StringExtensions
{
    /// <summary>
    /// Fixes the string so that it doesn't contain 0x00 bytes
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    internal static string EndOnNull(this string s)
    {
        // Null is returned unchanged.
        if (s != null)
        {
            // Trimming happens before the cut, so " ab \0x" gives "ab " with the inner space kept.
            s = s.Trim();
            int i = s.IndexOf("\0");     // IndexOf(Char) as IndexOf("\0")
            if (i >= 0)
            {
                s = s.Substring(0, i);
            }
        }

        return s;
    }

    /// <summary>
    /// Escape string json string of curly braces to prevent AF library interprit some characters in json string as placeholders.
    /// </summary>
    /// <param name="s">json</param>
    /// <returns></returns>
    internal static string StringFormatEscapeJsonCurlyBraces(this string s)
    {
        // Each brace is doubled, so "{a}" becomes "{{a}}". A null string throws when enumerated.
        string escaped = string.Empty;
        foreach(char c in s)
        {
            if (c == '{')                   // escape json left curly brace
                escaped += "{";
            else if (c == '}')              // escape json right curly brace
                escaped += "}";
            escaped += c.ToString();
        }
        return escaped;
    }
}
