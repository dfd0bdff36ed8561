using System;

public static class EnumParser {
    // The enum member named (or numbered) by value, else defaultValue.
    public static T Parse<T>(string value, T defaultValue) where T : struct {
        T result;
        return !string.IsNullOrEmpty(value) && Enum.TryParse(value, out result) ? result : defaultValue;
    }
}
