using System;
using System.Collections.Generic;

// What to load: a file of the cache (relativeCachePath), else a download (absoluteUri) that is then cached there.
public class IOInstruction
{
    public string absoluteUri;
    public string relativeCachePath;
    public Dictionary<string, string> wwwHeaders;
    public Dictionary<string, string> wwwBody;
    public Action<IOJob> callback;
    public object Tag;
}
