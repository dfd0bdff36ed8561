// A list of strings kept in one text value (a game var, a request parameter): items joined by commas.
public static class StringList {
    const char Separator = ',';

    public static string[] Decode(string encoded) {
        return string.IsNullOrEmpty(encoded) ? new string[0] : encoded.Split(Separator);
    }

    public static string Encode(string[] items) {
        return items == null ? string.Empty : string.Join(Separator.ToString(), items);
    }
}
