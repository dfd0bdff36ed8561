using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
	private Dictionary<string, Sprite> spriteDict;

	// We'll create a dictionary version of this for performant lookup of sprites
	[SerializeField]
	private List<Sprite> currency = new List<Sprite>();

	// We'll create a dictionary version of this for performant lookup of sprites
	[SerializeField]
	private List<Sprite> icon = new List<Sprite>();

	[SerializeField]
	private List<Sprite> conversion = new List<Sprite>();

	// We'll create a dictionary version of this for performant lookup of sprites
	[SerializeField]
	private List<Sprite> frame = new List<Sprite>();

	// We'll create a dictionary version of this for performant lookup of sprites
	[SerializeField]
	private List<Sprite> trophyType = new List<Sprite>();

	// We'll create a dictionary version of this for performant lookup of sprites
	[SerializeField]
	private List<Sprite> rank = new List<Sprite>();

	// We'll create a dictionary version of this for performant lookup of sprites
	[SerializeField]
	private List<Sprite> flag = new List<Sprite>();

	[SerializeField]
	private List<Sprite> other = new List<Sprite>();

	public Sprite GetSprite( string spriteName )
	{
		if( string.IsNullOrEmpty( spriteName ) )
		{
			return null;
		}

		// Builds the lookup on demand if this is called before Awake has run.
		if( spriteDict == null )
		{
			Init();
		}

		if( spriteDict.TryGetValue( spriteName , out var result ) )
		{
			return result;
		}

		return null;
	}

	private void Awake() { Init(); }

	private void Init()
	{
		// Only an initial capacity; the dictionary grows as the other lists are added.
		int dictSize = currency.Count;

		spriteDict = new Dictionary<string, Sprite>( dictSize );

		// The list label only appears in the empty-slot log message and is not part of any key.
		if( currency.Count > 0 ) addSpriteListToDict( currency , "currency" );
		if( icon.Count > 0 ) addSpriteListToDict( icon , "icon" );
		if( conversion.Count > 0 ) addSpriteListToDict( conversion , "conversion" );
		if( frame.Count > 0 ) addSpriteListToDict( frame , "fragmentFrame" );
		if( trophyType.Count > 0 ) addSpriteListToDict( trophyType , "trophyType" );
		if( rank.Count > 0 ) addSpriteListToDict( rank , "rank" );
		if( flag.Count > 0 ) addSpriteListToDict( flag , "flag" );
		if( other.Count > 0 ) addSpriteListToDict( other , "other" );
	}

	private void addSpriteListToDict( IList<Sprite> spriteList ,
		string listName )
	{
		for( int i = 0 ; i < spriteList.Count ; i++ )
		{
			var sprite = spriteList[i];

			// Unity's null check also treats missing or destroyed sprite references as empty.
			if( sprite == null )
			{
				Debug.Log( $"SpriteCollection.addSpriteListToDict: slot {i} empty in sprite list {listName}, continuing" );
				continue;
			}

			// Keys are bare sprite names, so on a duplicate the first sprite added is kept, and
			// lists are added in the order Init calls them.
			if( spriteDict.ContainsKey( sprite.name ) ) continue;

			spriteDict.Add( sprite.name ,
				sprite );
		}
	}
}
