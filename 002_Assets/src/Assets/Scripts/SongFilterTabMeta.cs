/// <summary>
/// Region-supplied settings for one custom tag tab and its matching tags.
/// </summary>
public class SongFilterTabMeta
{
    public string filterName;
    public string name;
    public string description;
    public bool filterColumnEnabled;
    public bool discoverRowEnabled;
    public string[] filterTags;
}
