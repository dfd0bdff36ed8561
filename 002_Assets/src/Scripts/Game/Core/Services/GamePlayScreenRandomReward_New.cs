/*
 * Runs the post-song reward spin against the server and feeds each result into the carousel. Show
 * starts the first spin. DoSpin sends a RandomReward.Spin request built from respinMeta and the
 * current game state, and its callback opens or refills the carousel and stores the next spin's
 * meta. The carousel's Respin event loops back into Spin. Its Closed event, a cancelled error
 * dialog or an unsuccessful reply that is not an error all end in OnFinish, which sets Finish,
 * unhooks the carousel and runs the caller's callback once. DoubleRewardResponse parses a currency
 * change and writes a positive balance into the local currency amount.
 */
using System;
using UnityEngine;

public class DoubleRewardResponse : ResponseBase
{
    public string modifyCurrencyType;
    public int modifyCurrencyValue;
    public int modifyCurrencyBalance;

    /// <summary>
    /// Reads the three fields from the reply; a balance of 0 or less, which is also the default
    /// when the field is missing, leaves the local amount unchanged.
    /// </summary>
    protected override void CustomParse()
    {
        this.modifyCurrencyType = ParseStringResult("modifyCurrencyType");
        this.modifyCurrencyValue = ParseIntResult("modifyCurrencyValue", 0);
        this.modifyCurrencyBalance = ParseIntResult("modifyCurrencyBalance", 0);
        if (this.modifyCurrencyBalance > 0)
        {
            CurrencyHelper.SetCurrentAmount(modifyCurrencyType, this.modifyCurrencyBalance);
        }
    }
}

public class GamePlayScreenRandomReward_New : MonoBehaviour
{
    /// <summary>
    /// Non-null while a spin request is in flight; Show treats that as busy and finishes straight
    /// away.
    /// </summary>
    private DatabaseHubTransaction randomRewardTransaction;
    private int errorCount = 0;
    private RandomRewardCarousel_New carousel;
    /// <summary>
    /// Meta for the next request; null means there is no further spin, and DoSpin then only returns
    /// to Idle.
    /// </summary>
    private RandomRewardSpinRequestMeta? respinMeta;
    private bool respin;
    private Action _onFinish;

    public enum GamePlayScreenRandomRewardState
    {
        Idle,
        Processing,
        Finish,
    }
    public GamePlayScreenRandomRewardState State { get; private set; }

    private string playRequestId = null;
    
    private void SendAnalytic(string action)
    {
        MeldaniaAnalyticsTagManager.TrackEventRandomRewardAction(action);
    }

    /// <summary>
    /// Unhooks the carousel handlers and clears _onFinish after calling it, so a second call does
    /// not run the callback again.
    /// </summary>
    private void OnFinish()
    {
        State = GamePlayScreenRandomRewardState.Finish;
        if (carousel != null)
        {
            carousel.Respin -= this.CarouselCallback_Respin;
            carousel.Closed -= this.CarouselCallback_Closed;
        }

        if (_onFinish != null)
        {
            _onFinish();
            _onFinish = null;
        }
    }

    private void CarouselCallback_Respin(RandomRewardCarousel_New c)
    {
        respin = true;
        Spin();
    }

    private void CarouselCallback_Closed(RandomRewardCarousel_New c)
    {
        SendAnalytic("NextClick");
        OnFinish();
    }

    public void Show(Action onFinish)
    {
        _onFinish = onFinish;
        // A finished or busy instance does not spin again; the new callback runs at once through
        // OnFinish.
        if (this.State == GamePlayScreenRandomRewardState.Finish || this.randomRewardTransaction != null)
        {
            OnFinish();
            return;
        }
        // Assigning default makes respinMeta non-null with spinIndex 0 and the default currency,
        // so the first DoSpin goes ahead.
        respinMeta = default(RandomRewardSpinRequestMeta);
        Spin();
    }

    private void Spin()
    {
        if (respin)
        {
            DoSpin();
        }
        else
        {
            DoSpin();
        }
    }

    private void DoSpin()
    {
        ConversionKey spinType = ConversionKey.None;
        int cost = 0;
        int spinIndex = 0;
        if (respinMeta.HasValue)
        {
            spinType = respinMeta.Value.currency;
            cost = (int)CurrencyHelper.GetCurrentAmount(respinMeta.Value.currency);
            spinIndex = respinMeta.Value.spinIndex;
        }
        else
        {
            State = GamePlayScreenRandomRewardState.Idle;
            return;
        }

        Debug.Log("\t\tTheGame.LevelId " + TheGame.LevelId);
        Debug.Log("\t\tTheGame.PlayRequestId " + TheGame.PlayRequestId);
        Debug.Log("\t\tTheGame.Mode " + TheGame.Mode);
        Debug.Log("\t\tTheGame.Difficulty " + TheGame.Difficulty);

        State = GamePlayScreenRandomRewardState.Processing;

        randomRewardTransaction = RandomReward.Spin(
            spinIndex,
            spinType,
            cost,
            TheGame.IsThapsterMode,
            AccountPortal.CurrentAccountID,
            AccountPortal.CurrentAccountConnectedFacebookID,
            TheGame.LevelId,
            TheGame.PlayRequestId,
            TheGame.Mode,
            TheGame.Difficulty,
            (r) =>
            {
                // Cleared before anything else so a later Show is not treated as busy, and before
                // a retry starts a new transaction.
                this.randomRewardTransaction = null;
                this.State = GamePlayScreenRandomRewardState.Idle;

                if (r.ok)
                {
                    var spin = respinMeta.HasValue ? respinMeta.Value.spinIndex : 0;
                    SendAnalytic("Spin " + (spin + 1));
                    if (carousel == null)
                    {
                        carousel = RandomRewardCarousel_New.Show(r.randomReward);
                        carousel.Respin += this.CarouselCallback_Respin;
                        carousel.Closed += this.CarouselCallback_Closed;
                    }
                    else
                    {
                        carousel.Set(r.randomReward);
                    }
                    // A null NextSpin here stops further spins, and the carousel hides its respin
                    // button in that case.
                    respinMeta = r.randomReward.NextSpin;
                }
                else if (r.error)
                {
                    errorCount++;
                    // The first two errors retry silently; from the third on, every error shows
                    // the dialog, because errorCount keeps growing: errors 1 and 2 call Spin,
                    // error 3 shows it.
                    if (errorCount <= 2)
                    {
                        Spin();
                        return;
                    }
					
					var code = r.errorcode;
                    string error;
                    string detail;
                    // An error code of 0 is shown as a connection failure under code 401.
                    if (code == 0)
                    {
                        code = 401;
                        error = Locale.Strings.connectionFailed;
                        detail = Locale.Strings.connectionFailed_msg;
                    }
                    else
                    {
                        error = Locale.Strings.serverError;
                        detail = Locale.Strings.serverError_msg_code;
                        detail = detail.Replace("XXXXX", code.ToString());
                    }
					
					
                    detail = detail + "\n" + ClientSettings.SupportMessage;
                    // Retry runs Spin again with the same respinMeta; Cancel ends the flow.
                    MsgBox.RetryCancel("["+code+"] "+error, detail, () =>
                    {
                        this.Spin();
                    }, () =>
                    {
                        this.OnFinish();
                    });
                }
                else
                {
                    this.OnFinish();
                }

            }
        );





    }


}
