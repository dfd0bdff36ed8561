/*
 * Holds the data for one song's trophy entry and drives the widget that shows it. Set copies a
 * TrophySetMeta into the widget and fills in the name, mode, difficulty, icon, rank and the
 * all-combo, all-perfect and all-Thapster badges. OnClick then uses the stored meta to check that
 * the chart exists and is unlocked, writes the choice into TheGame and opens the pre-game dialog.
 */
using UnityEngine;

public struct TrophySetMeta
{
	public string name;
	public string lastUpdate;
	public GamePlayMode mode;
	public string productId;
	public Lane lanes;
	public Difficulty difficulty;
	public Rank rank;
	public bool cleared;
	
	public bool allCombo;
	public bool allPerfect;
	public bool allThapter;
	
	public bool claimedReward;

	public string accountAchievemntID; //201801-가공전의 원 데이터
	public string achievemntID; //201801-가공후의 키값 스트링
	public string starAmount; //201810-ThapsterJPN의 쉬워서추가된 정보로 별 획득 데이터 이후 sort시 활용 인자

	public string tagForSort; //210105

	public bool isThapsterMode {
		get {
			return mode == GamePlayMode.Thapster;
		}
	}
	
	/// <summary>
	/// Replaces null strings with empty ones; the Recent sort calls CompareTo on lastUpdate, which
	/// would throw on a null string.
	/// </summary>
	public void Validate()
	{
		if(productId == null) productId = string.Empty;
		if(name == null) name = string.Empty;
		if(lastUpdate == null) lastUpdate = string.Empty;
			
	}
}

public class ProfileTrophiesSet : MonoBehaviour
{
	public UILabel nameLabel;
	public GameObject trophy1root;
	public GameObject trophy2root;
	public GameObject trophy3root;
	public UIDragCamera dragCamera;
	public ModeLabel modeLabel;
	public DifficultyLabel difficultyLabel;
	public TrophyWidget trophy1;
	public TrophyWidget trophy2;
	public TrophyWidget trophy3;
	/// <summary>
	/// Kept out of Unity serialization and filled only through Set.
	/// </summary>
	[System.NonSerialized]
	public TrophySetMeta meta;
	
	public ProductIcon productIcon;
	public RankSprite rankSprite;
	
	
	public GameObject allCombo;
	public GameObject allPerfect;
	public GameObject allThapster;
	
	public void Set(TrophySetMeta meta)
	{
		this.meta = meta;
		
		nameLabel.text = ProductsTable.Instance.GetDisplayName(meta.productId);
		
		modeLabel.Set(meta.isThapsterMode, true); // 201801-false true

		difficultyLabel.Set(meta.difficulty, true); // 201801-false true

		productIcon.Set(meta.productId);

		// The rank sprite is shown only for cleared entries, so an uncleared entry never displays
		// a rank.
		rankSprite.gameObject.SetActive(meta.cleared);
		if(meta.cleared) rankSprite.SetRank(meta.rank);
		
		
		allCombo.SetActive(meta.allCombo);
		allPerfect.SetActive(meta.allPerfect);
		allThapster.SetActive(meta.allThapter);
	}
	
	void OnClick()
	{
		if(string.IsNullOrEmpty(meta.productId)) return;

		// Stops when the product has no sequence attribute for this lane and difficulty pair, so
		// no game starts for a chart that is not there.
		if(ProductsTable.Instance.HasAttribute(meta.productId, GameModeKeys.GetSequenceFileKey(meta.lanes, meta.difficulty)) == false) return;


		if(ProductLocker.IsLockedSong(meta.productId, meta.lanes, meta.difficulty) == true)
		{
			ProductLocker.ShowDialog(meta.productId, meta.lanes, meta.difficulty);
			return;
		}
		
		// Hides the whole list while the dialog is open; the delegate handed to PreGameDialog
		// turns the list back on.
		transform.parent.gameObject.SetActive(false);
		
		TheGame.LevelId = meta.productId;
		TheGame.Mode = meta.lanes;
		TheGame.Difficulty = meta.difficulty;
		TheGame.IsThapsterMode = (DerpBool)meta.isThapsterMode;

		// 201811-xmas update 상점 전용 버튼 추가 그러면서 게임 시작/ 상점 이동으로 나뉘었는데
		// 여기서는 게임시작만 처리하니까 아래 두 인자를 false와 null로
		// 게임시작하는 프로필 페이지에서만 진행됨.
		
		PreGameDialog.Show(meta.productId, meta.isThapsterMode,
		delegate{
			transform.parent.gameObject.SetActive(true);
		},false,null,null);
	}
}
