/*
 * Base component for purchasable power-ups, built around one buy conversion: its output amount is
 * the stock owned and its input is the currency that pays for it. Use sends either a single use
 * conversion, when stock exists, or a buy-and-use pair through Generic_PowerUpCurrencyConversion.
 * A failed exchange pauses the game and shows a retry dialog. A retry re-runs the same conversions
 * behind a busy indicator and restarts the game countdown on success, while cancelling calls
 * onGivenUpRetry.
 */
using System;
using UnityEngine;

public abstract class PowerUp : MonoBehaviour
{
    public Conversion buyConversion;

    public int CurrentOwnedAmount { get { return buyConversion.OutputCurrentAmount; } }
    public ConversionKey ConversionKey { get { return buyConversion.Output.conversionKey; } }

    public bool HasSufficientItem
    {
        get {
            if (CurrentOwnedAmount > 0) 
                return true;
            return false;
        }
    }

    public bool HasSufficientCurrency
    {
        get {
            int currentAmount = buyConversion.InputCurrentAmount;

            if (currentAmount >= buyConversion.InputValue)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Combines the two checks above: either stock is owned, or there is enough input currency to
    /// buy one.
    /// </summary>
    public bool HasSufficientResource
    {
        get {
            if (CurrentOwnedAmount > 0)
                return true;

            int currentAmount = buyConversion.InputCurrentAmount;

            if (currentAmount >= buyConversion.InputValue)
                return true;
            return false;
        }
    }

    Conversion[] CreateUseItemConversions()
    {
        if (CurrentOwnedAmount > 0)
            return new Conversion[] {
                buyConversion.GenerateUseOutputConversion()
            };
       
        // With no stock, the array pairs the purchase with the use, purchase first.
        return new Conversion[] {
            buyConversion,
            buyConversion.GenerateUseOutputConversion()
        };

    }

    protected virtual void OnStart() { }

    /// <summary>
    /// Unity's Start forwards to the virtual OnStart, so subclasses can extend start-up by
    /// overriding it.
    /// </summary>
    void Start() {
        OnStart();
    }

    public void Use(Action onSuccess, Action onGivenUpRetry, Gameplay_Timer timer, LineGameVis gameVis, Action tryPause)
    {
        Generic_PowerUpCurrencyConversion(CreateUseItemConversions(), false, 
            onSuccess, 
            onGivenUpRetry,
            timer,
            gameVis,
            tryPause
        );
           
    }

    public static void Generic_PowerUpCurrencyConversion(Conversion[] conversions, bool isRetry, Action onSuccess, Action onGivenUpRetry, Gameplay_Timer timer, LineGameVis gameVis, Action tryPause)
    {
        // A retry shows a busy indicator, and the response handler hides it on every outcome.
        if (isRetry)
            ActivityView.Show("Connecting...");

        CurrencyExchange.Exchange(
            (response) =>
            {
                ActivityView.Hide();

                if (response.ok)
                {
                    if (onSuccess != null)
                        onSuccess();
                    // Only a retry restarts the countdown, because a retry comes after the pause
                    // made by the failure dialog.
                    if (isRetry)
                        gameVis.DoCountDown(false);
                }
                else
                {
                    // Retry re-enters with isRetry true and the same conversions, so repeated
                    // failures loop through the dialog until an exchange succeeds or the player
                    // cancels.
                    Dialog_OnInternetDown(
                           () => Generic_PowerUpCurrencyConversion(conversions, true, onSuccess, onGivenUpRetry, timer, gameVis, tryPause)
                        ,
                        onGivenUpRetry,
                        tryPause
                    );
                }

            },
            CurrencyExchange.GenerateTags(CurrencyExchange.ExchangeLocation.InGame, TheGame.GamePlayMode, TheGame.Difficulty),
            conversions
        );
    }

    static void Dialog_OnInternetDown(Action internetActivity, Action onGivenUpRetry, Action tryPause)
    {
        // Called without a null check, so every caller must supply tryPause.
        tryPause();
        MsgBox.RetryCancel(Locale.Strings.internetProblem, Locale.Strings.internetProblem_msg, 
            () => {
                if (internetActivity != null)
                    internetActivity();
            },
            () => {

                if (onGivenUpRetry != null)
                    onGivenUpRetry();
            });
    }
}
