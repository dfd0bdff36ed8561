/*
 * Sends a finished play's score to the server once and tracks progress in State. SubmitScore
 * builds the request from the game session, the current account and the hit record. The response
 * callback clears the pending transaction, then either sets Success and calls onSuccess or handles
 * the error. errorCount persists across calls, so the first two errors resubmit silently and later
 * ones show a Retry/Cancel box whose Retry calls SubmitScore again.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

public class GamePlayScreenScoreSubmit
{
	private DatabaseHubTransaction submitTransaction;
	private int errorCount;

	public enum GamePlayScreenScoreSubmitState
	{
		Idle,
		Processing,
		Error,
		Success
	}

	public GamePlayScreenScoreSubmitState State
	{
		get;
		private set;
	}

	public void SubmitScore (HitEval hitEval, Action<ScoreSubmitResponse> onSuccess, Action onFail)
	{
		if (hitEval.IsSuspectedHack) {
			State = GamePlayScreenScoreSubmitState.Error;
			MsgBox.OK (Locale.Strings.error, Locale.Strings.unableToSubmitScoreHacked, () => {
				if (onFail != null)
					onFail ();
			});
			return;
		}
		// A call made while a request is pending, or after a success, goes straight to onFail, so
		// only one request is ever in flight.
		if (State == GamePlayScreenScoreSubmitState.Success || submitTransaction != null) {
			if (onFail != null)
				onFail ();
			return;
		}

		State = GamePlayScreenScoreSubmitState.Processing;
		// In Thapster mode the marvelous count is sent where the perfect count otherwise goes;
		// score, combo and counts are truncated to int.
		submitTransaction = ScoreSubmit.Submit (TheGame.IsThapsterMode, AccountPortal.CurrentAccountID, AccountPortal.CurrentAccountConnectedFacebookID, TheGame.LevelId, TheGame.PlayRequestId, TheGame.Mode, TheGame.Difficulty, (int)hitEval.record.score, (int)hitEval.record.maxcombo, TheGame.IsThapsterMode ? (int)hitEval.record.marvelous : (int)hitEval.record.perfect, hitEval.record.ComputeAccuracy (TheGame.IsThapsterMode), hitEval.IsDead, r => {
			// Cleared before anything else so the recursive SubmitScore calls below get past the
			// pending-request check.
			submitTransaction = null;
			if (r.ok) {
				State = GamePlayScreenScoreSubmitState.Success;
				if (onSuccess != null)
					onSuccess (r);
			} else {
				if (r.error) {
					State = GamePlayScreenScoreSubmitState.Error;
					errorCount++;
					// errorCount is never reset, so errors one and two retry silently, the third
					// shows the box, and every error after that shows it too.
					if (errorCount <= 2) { // try 3 times
						SubmitScore (hitEval, onSuccess, onFail);
						return;
					}

					int code = r.errorcode;
					string msg = string.Empty;
					string title = string.Empty;
					// An error code of zero is shown as code 301 with the connection-failed text.
					// Any other code replaces XXXXX in the server-error text.
					if (code == 0) {
						code = 301;
						title = Locale.Strings.connectionFailed;
						msg = Locale.Strings.connectionFailed_msg;
					} else {
						title = Locale.Strings.serverError;
						msg = Locale.Strings.serverError_unableToSubmitScore;
						msg = msg.Replace ("XXXXX", code.ToString ());
					}
					msg = msg + "\n" + ClientSettings.SupportMessage;

					MsgBox.RetryCancel ("[" + code + "] " + title, msg, () => {
						SubmitScore (hitEval, onSuccess, onFail);
					}, () => {
						if (onFail != null)
							onFail ();
					});
				}
			}
		});
	}
}
