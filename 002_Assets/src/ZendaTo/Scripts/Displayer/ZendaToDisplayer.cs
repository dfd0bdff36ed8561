/*
 * Turns ad sessions into player components and removes those players once they end.
 * RegisterToDisplay picks a player type from the creative format, creates a GameObject under the
 * session's object, starts playback, and queues the player. If the format has no player, the
 * session is ended instead. Each Update moves queued players into the active list, then destroys
 * the GameObjects of players that report they have ended.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
	
public class ZendaToDisplayer : MonoBehaviour
{
	/// <summary>
	/// Players registered since the last Update, which moves them to activePlayers; removingPlayers
	/// is a scratch queue reused by both passes of Update.
	/// </summary>
	List<ZendaToPlayer> pendingPlayers = new List<ZendaToPlayer> ();
	List<ZendaToPlayer> activePlayers = new List<ZendaToPlayer> ();
	Queue<ZendaToPlayer> removingPlayers = new Queue<ZendaToPlayer> ();

	public void RegisterToDisplay(ZendaToSession session)
	{
		ZendaToPlayer player = AttachPlayer (session);
		if (player == null) {
			// A format with no player type ends the session at once, and nothing is tracked.
			session.ForceEndSession ();
		} else {
			pendingPlayers.Add (player);
		}
	}

	// Attach a corresponding component to the to display given ad.
	// The ad will then be played automatically by the player
	ZendaToPlayer AttachPlayer (ZendaToSession session)
	{
		Type playerType = GetPlayerType (session.AdCreative.ServerTargeting.CreativeFormat);

		if (playerType == null) {
			return null;
		}

		var gameObject = new GameObject ();
		var player = gameObject.AddComponent (playerType) as ZendaToPlayer;
		gameObject.name = playerType.Name;
		// The player's object is parented under the session's object, and Update destroys it when
		// the player ends.
		gameObject.transform.SetParent (session.gameObject.transform);
		session.AdPlayer = player;
		// Playback starts here, before the player is added to pendingPlayers.
		player.Play (session);

		return player;
	}

	Type GetPlayerType (ZendaToCreativeFormat creativeFormat)
	{
		switch (creativeFormat) {
		case ZendaToCreativeFormat.InterstitialImage:
			return typeof(ZendaToImagePlayer);
		case ZendaToCreativeFormat.InterstitialVideo:
			return typeof(ZendaToVideoPlayer);
		}
		// Any other format returns null, which makes RegisterToDisplay force-end the session.
		return null;
	}

	void Update()
	{
		// Removals are buffered in the queue because changing a List while foreach enumerates it
		// throws.
		foreach (var pendingPlayer in pendingPlayers) {
			activePlayers.Add (pendingPlayer);
			removingPlayers.Enqueue (pendingPlayer);
		}
		while (removingPlayers.Count > 0) {
			pendingPlayers.Remove (removingPlayers.Dequeue ());
		}

		foreach (var playingPlayer in activePlayers) {
			if (playingPlayer.IsPlayerEnded) {
				removingPlayers.Enqueue (playingPlayer);
			}
		}

		while (removingPlayers.Count > 0) {
			var playerEnded = removingPlayers.Dequeue ();
			// Destroy is skipped if the object is already gone, but the player is still removed
			// from the list.
			if (!playerEnded.IsGameObjectDestroyed) {
				Destroy (playerEnded.gameObject);
			}
			activePlayers.Remove (playerEnded);
		}
	}
}
