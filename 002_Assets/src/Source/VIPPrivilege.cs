// What VIP membership unlocks: the HD YouTube qualities.
public static class VIPPrivilege
{
    public static bool IsYoutubeQualityEligible(YoutubeQualityPreset preset)
    {
        return !preset.isHd || VIPManagerInstance.Instance.IsActive();
    }

    // The preferred quality, or the nearest lower one the player may use.
    public static YoutubeQualityPreset GetEligibleYoutubeQuality(YoutubeQualityPreset preset)
    {
        while (!IsYoutubeQualityEligible(preset) && preset.fallbackPreset != null)
            preset = YoutubeQualityPreset.Get(preset.fallbackPreset);
        return preset;
    }
}
