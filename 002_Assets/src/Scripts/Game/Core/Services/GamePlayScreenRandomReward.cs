/*
 * Runs the random reward spins shown on the gameplay screen. Show starts a first spin, each server
 * reply opens or refreshes a RandomRewardCarousel, and the carousel's Respin and Closed events
 * drive the next spin or the end. respinMeta carries the next spin's currency and index, taken
 * from each reply's NextSpin. Errors are retried silently, then offered to the player. OnFinish
 * unhooks the carousel and invokes the caller's action at most once.
 */
using Meldania.Engine;
using UnityEngine;

public class GamePlayScreenRandomReward
{
    DatabaseHubTransaction randomRewardTransaction;
    int errorCount;
    RandomRewardCarousel carousel;
    /// <summary>
    /// Null means no further spin is offered; Spin then only returns to Idle.
    /// </summary>
    RandomRewardSpinRequestMeta? respinMeta;

    System.Action _onFinish;

    public GamePlayScreenRandomReward()
    {
    }

    void SendAnalytic(string action)
    {
        MeldaniaAnalyticsTagManager.TrackEventRandomRewardAction(action);
    }

    public enum GamePlayScreenRandomRewardState
    {
        Idle,
        Processing,
        Finish,
    }

    public GamePlayScreenRandomRewardState State { get; private set; }

    /// <summary>
    /// Clearing _onFinish after the call keeps any later OnFinish from invoking it a second time.
    /// </summary>
    void OnFinish()
    {
        State = GamePlayScreenRandomRewardState.Finish;
        if (carousel != null)
        {
            carousel.Respin -= CarouselCallback_Respin;
            carousel.Closed -= CarouselCallback_Closed;
        }

        if (_onFinish != null)
        {
            _onFinish();
            _onFinish = null;
        }
    }

    void CarouselCallback_Respin(RandomRewardCarousel c)
    {
        Spin();
    }

    void CarouselCallback_Closed(RandomRewardCarousel c)
    {
        SendAnalytic("NextClick");
        OnFinish();
    }

    public void Show(System.Action onFinish)
    {
        _onFinish = onFinish;
        // A finished instance, or one with a request still pending, finishes at once, so the
        // caller's action runs right away instead of a spin.
        if (State == GamePlayScreenRandomRewardState.Finish || randomRewardTransaction != null)
        {
            OnFinish();
        }
        else
        {
            // A default meta starts the first spin with spinIndex 0.
            respinMeta = new RandomRewardSpinRequestMeta();
            Spin();
        }
    }

    void Spin()
    {
        var currencyType = ConversionKey.None;
        int currencyCurrentAmount = 0;
        int spinIndex = 0;
        if (respinMeta != null)
        {
            currencyType = respinMeta.Value.currency;
            currencyCurrentAmount = CurrencyHelper.GetCurrentAmount(respinMeta.Value.currency);

            // 0-based.
            spinIndex = respinMeta.Value.spinIndex;
        }
        else
        {
            State = GamePlayScreenRandomRewardState.Idle;
            return;
        }

        State = GamePlayScreenRandomRewardState.Processing;
        // If RandomReward already has a request pending, it calls back synchronously with error
        // set and returns null, so the retry branch below runs immediately.
        randomRewardTransaction = RandomReward.Spin(
            spinIndex,
            currencyType,
            currencyCurrentAmount,
            TheGame.IsThapsterMode,
            AccountPortal.CurrentAccountID,
            AccountPortal.CurrentAccountConnectedFacebookID,
            TheGame.LevelId,
            TheGame.PlayRequestId,
            TheGame.Mode,
            TheGame.Difficulty,
            (RandomRewardResponse r) =>
            {
                randomRewardTransaction = null;
                State = GamePlayScreenRandomRewardState.Idle;

                if (r.ok)
                {
                    // 0-based.
                    var currentSpinIndex = respinMeta != null ? respinMeta.Value.spinIndex : 0;
                    SendAnalytic("Spin " + (currentSpinIndex + 1));

                    if (carousel == null)
                    {
                        carousel = RandomRewardCarousel.Show(r.randomReward);
                        carousel.Respin += CarouselCallback_Respin;
                        carousel.Closed += CarouselCallback_Closed;
                    }
                    else
                    {
                        carousel.Set(r.randomReward, true);
                    }

                    // Next spin time.
                    respinMeta = r.randomReward.NextSpin;
                }
                else if (r.error)
                {
                    errorCount += 1;

                    // errorCount is never reset in this class: the first two errors of the
                    // instance's life retry silently, and every later error shows the dialog.
                    if (errorCount <= 2)
                    {
                        Spin();
                    }
                    else
                    {
                        int errorCode = r.errorcode;
                        string msg = string.Empty;
                        string title = string.Empty;

                        // Error code 0 is shown as 401 with the connection-failed text. Any other
                        // code replaces XXXXX in the message; for 503 the title reads "[503] "
                        // plus the server error title.
                        if (errorCode == 0)
                        {
                            errorCode = 401;
                            title = Locale.Strings.connectionFailed;
                            msg = Locale.Strings.connectionFailed_msg;
                        }
                        else
                        {
                            title = Locale.Strings.serverError;
                            msg = Locale.Strings.serverError_msg_code;
                            msg = msg.Replace("XXXXX", errorCode.ToString());
                        }

                        msg = msg + "\n" + ClientSettings.SupportMessage;

                        MsgBox.RetryCancel("[" + errorCode + "] " + title, msg, () =>
                        {
                            // Spin again.
                            Spin();
                        }, () =>
                        {
                            OnFinish();
                        }
                        );
                    }
                }
                else
                {
                    // A reply that is neither ok nor error ends the flow.
                    OnFinish();
                }
            });
    }
}
