using System;

/// <summary>
/// MidiImporter contains all logic to import an Midi-file.
/// </summary>
public class MidiImporter
{
    public static void Import(string filePath, Action callback = null)
    {
        MidiComposer.filePathToImport = filePath;
        MidiComposer.filePathToImportCallback = callback;
    }

    public static void ImportNow(string filePath)
    {
        var url = ClientSettings.CreateFileUrl(filePath);
    }

}
