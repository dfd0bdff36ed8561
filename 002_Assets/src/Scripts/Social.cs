/// <summary>
/// Supplies the fan page Open Graph id for the active region and language.
/// </summary>
public class Social
{
	public static string FanpageOpenGraphId
	{
		get
		{
			return AppRegionMeta.Active.GetFanpageOpenGraphId(LocaleSetting.ActiveLanguage.ToString());
		}
	}
}
