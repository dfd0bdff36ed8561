using System.Text.RegularExpressions;

// Turns the rich-text colours of the locale texts (<color=#RRGGBB>..</color>) into NGUI's colour codes ([RRGGBB]..[-]).
public static class TextColor
{
    static readonly Regex OpenTag = new Regex("<color=#?([0-9A-Fa-f]{6})[0-9A-Fa-f]{0,2}>");

    public static string Replace(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return OpenTag.Replace(text, "[$1]").Replace("</color>", "[-]");
    }
}
