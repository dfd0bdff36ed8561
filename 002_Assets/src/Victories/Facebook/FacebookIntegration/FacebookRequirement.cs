// The Facebook gates of a song: sign in first, like a fan page (once asked, never again), review the app.
public static class FacebookRequirement
{
    const string HasTryReviewKey = "FacebookRequirement_HasTryReview";
    const string HasTryLikePageKey = "FacebookRequirement_HasTryLikePage_";

    public static bool HasTryReview
    {
        get { return PlayerPrefSettings.WrapGetBool(HasTryReviewKey, false); }
        set { PlayerPrefSettings.WrapSetBool(HasTryReviewKey, value); }
    }

    public static bool IsRequireFacebook(string productId)
    {
        return ProductsTable.Instance.IsRequireFacebook(productId);
    }

    // The page to like for the song (its own, else the game's fan page), and whether the player must still be asked.
    public static void CheckRequireLike(string productId, out bool requireLike, out string openGraphId)
    {
        openGraphId = null;
        if (ProductsTable.Instance.IsCustomRequireLike(productId))
            openGraphId = ProductsTable.Instance.CustomRequireLikeFacebookId(productId);
        else if (ProductsTable.Instance.IsRequireLike(productId))
            openGraphId = Social.FanpageOpenGraphId;
        requireLike = !string.IsNullOrEmpty(openGraphId) && !PlayerPrefSettings.WrapGetBool(HasTryLikePageKey + openGraphId, false);
    }

    public static void SetHasTryLikePage(string openGraphId, bool tried)
    {
        PlayerPrefSettings.WrapSetBool(HasTryLikePageKey + openGraphId, tried);
    }

    public static string CustomRequireLikeFacebookName(string productId)
    {
        return ProductsTable.Instance.CustomRequireLikeFacebookName(productId);
    }
}
