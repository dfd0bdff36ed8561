using System.Collections.Generic;

// What a song is played with: its files, the items bought for it, those its skin gives, and set notes to try.
public class GamePlayParameters {
	public ILevelAssets assets;
	public PreGameItemMeta[] useItems;
	public PreGameItemMeta[] freeItems;
	public List<int> overrideSetNotes;

	public void Dispose() {
		if (assets != null) {
			assets.Dispose();
			assets = null;
		}
	}
}
