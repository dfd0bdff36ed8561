/*
 * Shows a guardian's icon texture. It shows black while the guardian's asset bundle loads
 * asynchronously, then loads the texture named ico_guardian_<id> from it, and falls back to black
 * if that texture is absent.
 */
using UnityEngine;
using Facebook.Unity;

public class GuardianIcon : MonoBehaviour {
	public UITexture icon;

	public Texture2D iconTexture { get; private set; }
	public string GuardianId { get; private set; }
	public string AssetName { get { return "ico_guardian_" + GuardianId ; } }

	public void SetGuardianId(string guardianId) {
		GuardianId = guardianId;
		// An empty id only records the id and leaves the current texture in place.
		if (string.IsNullOrEmpty(guardianId)) {
			return;
		}
		icon.mainTexture = Texture2D.blackTexture;
		GuardianAssetHelper.GetGuardianAssetBundle(guardianId, (result) => {
			if (result != null) {
				LoadIcon(result);
			}
		});
	}

	void LoadIcon (AssetBundle guardianBundle) {
		iconTexture = guardianBundle.LoadAsset<Texture2D>(AssetName);

		if (iconTexture != null) {
			icon.mainTexture = iconTexture;
		}
		else
		{
			icon.mainTexture = Texture2D.blackTexture;
		}
	}
}
