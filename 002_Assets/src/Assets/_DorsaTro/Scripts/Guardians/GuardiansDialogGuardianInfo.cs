/*
 * Shows one guardian's details and offers evolve and release actions for it. Set fills the labels,
 * stars, experience, icon, evolve cost and ability values from a GuardianInstance and keeps that
 * instance; when the instance is not valid it hides root instead. Evolve and Release act on the
 * kept instance. Each checks it locally, shows a MsgBox when a check fails or a confirmation is
 * needed, and calls GuardianServerAPI. On a successful response each asks the parent
 * GuardiansDialog to refresh its UI.
 */
using UnityEngine;

/// <summary>
/// 偽守護者詳情
/// </summary>
public class GuardiansDialogGuardianInfo : MonoBehaviour
{
    /// <summary>
    /// 根目錄物件
    /// </summary>
    public GameObject root;

    /// <summary>
    /// 名稱
    /// </summary>
    public UILabel nameLabel;

    /// <summary>
    /// 種類
    /// </summary>
    public UILabel typeLabel;

    /// <summary>
    /// 等級星星
    /// </summary>
    public RarityStarWidget rarityStarWidget;

    /// <summary>
    /// 等級
    /// </summary>
    public GuardianExpWidget guardianExpWidget;

    /// <summary>
    /// 守護者圖示
    /// </summary>
    public GuardianIcon guardianIcon;

    /// <summary>
    /// 進化按鈕
    /// </summary>
    public GameObject evolveButton;

    /// <summary>
    /// 釋放按鈕
    /// </summary>
    public GameObject releaseButton;

    /// <summary>
    /// 進化星塵註記
    /// </summary>
    public PriceWidget2 evolvePriceWidget;

    /// <summary>
    /// 進化星塵
    /// </summary>
    public CurrencyWidget evolveCurrencyWidget;

    /// <summary>
    /// 守護者能力清單
    /// </summary>
    public UIGrid abilitiesGrid;

    /// <summary>
    /// 自動極限技能
    /// </summary>
    public GameObject ability_autoPerfect;

    /// <summary>
    /// 減miss技能
    /// </summary>
    public GameObject ability_antiMiss;

    /// <summary>
    /// 改變上下限
    /// </summary>
    public GameObject ability_judge;

    /// <summary>
    /// 強化 Exp
    /// </summary>
    public GameObject ability_exp;

    /// <summary>
    /// 強化分數
    /// </summary>
    public GameObject ability_score;

    /// <summary>
    /// 自動極限技能的力量
    /// </summary>
    public UILabel ability_autoPerfect_label;

    /// <summary>
    /// 減少 Miss 的力量
    /// </summary>
    public UILabel ability_antiMiss_label;

    /// <summary>
    /// 增加判定的力量
    /// </summary>
    public UILabel ability_judge_label;

    /// <summary>
    /// exp 增強能力
    /// </summary>
    public UILabel ability_exp_label;

    /// <summary>
    /// 分數增強能力
    /// </summary>
    public UILabel ability_score_label;

    /// <summary>
    /// 父系
    /// </summary>
    private GuardiansDialog guardianDialog;

    /// <summary>
    /// 當前的守護者
    /// </summary>
    public GuardianInstance GuardianInstance
    {
        get;
        private set;
    }

	/// <summary>
	/// Awake
	/// </summary>
    private void Awake()
    {
        // The parent dialog is used only to refresh the UI after a successful evolve or release.
        guardianDialog = gameObject.GetComponentInParent<GuardiansDialog>();
        // The stardust balance widget is bound once here; Set updates only the evolve price and
        // leaves this widget alone.
        evolveCurrencyWidget.Set(ConversionKey.Stardust, null);
    }

    /// <summary>
    /// 設定為空白
    /// </summary>
    public void SetEmpty()
    {
        // Only the content is hidden; the stored GuardianInstance is kept.
        root.SetActive(false);
    }

    /// <summary>
    /// 設置守護者
    /// </summary>
    /// <param name="guardianInstance"></param>
    public void Set(GuardianInstance guardianInstance)
    {
        // On this path the previous GuardianInstance stays stored, so Evolve and Release still act
        // on the earlier guardian until a valid one is set.
        if (!guardianInstance.IsValid)
        {
            SetEmpty();
            return;
        }

        root.SetActive(true);

        GuardianInstance = guardianInstance;
        nameLabel.text = guardianInstance.Name;
        typeLabel.text = "Type : " + guardianInstance.Guardian.Instrument.Name;
        rarityStarWidget.Set(guardianInstance.Rarity);
        guardianExpWidget.Set(guardianInstance);
        guardianIcon.SetGuardianId(guardianInstance.GuardianId);

        // The button shows whenever a next evolution exists, whatever the level.
        evolveButton.SetActive(guardianInstance.HasNextEvolution);
        evolvePriceWidget.Setup(ConversionKey.Stardust, null, guardianInstance.Guardian.EvolveStardust);

        // Alpha is 1 when the level is maxed and 0.5 otherwise, so an evolve that is not yet ready
        // still shows but dimmed; tapping it makes Evolve explain the level requirement.
        NGUIHelper.SetColorAllChildrenWidgets(evolveButton, new Color(1f, 1f, 1f, guardianInstance.IsLevelMaxed ? 1.0f : 0.5f));

        SetAbilities(guardianInstance);
    }

    /// <summary>
    /// 設置技能說明
    /// </summary>
    /// <param name="guardianInstance"></param>
    private void SetAbilities(GuardianInstance guardianInstance)
    {
        // The ability list is built for the guardian id and then narrowed to the entries that
        // apply at the current level.
        GuardianAbilityDex guardianAbilityDex = GuardianAbilityDex.Generate(guardianInstance.GuardianId);
        GuardianAbilityDexItem[] AbilitieDexItems = guardianAbilityDex.GetAbilities(guardianInstance.Level);

        // Each ability type writes only its own label, so a label whose type is missing from the
        // list keeps the text from the guardian shown before. Flat values get only a plus sign and
        // boosts also get a percent sign: an AutoPerfect value of 2 shows +2, and a ScoreBoost
        // value of 5 shows +5%.
        foreach (GuardianAbilityDexItem item in AbilitieDexItems)
        {
            if (item.abilityType == GuardianAbilityType.AutoPerfect)
            {
                ability_autoPerfect_label.text = "+" + item.abilityValue;
            }
            else if (item.abilityType == GuardianAbilityType.AntiMiss)
            {
                ability_antiMiss_label.text = "+" + item.abilityValue;
            }
            else if (item.abilityType == GuardianAbilityType.EasyPerfectBoost)
            {
                ability_judge_label.text = "+" + item.abilityValue + "%";
            }
            else if (item.abilityType == GuardianAbilityType.ExpBoost)
            {
                ability_exp_label.text = "+" + item.abilityValue + "%";
            }
            else if (item.abilityType == GuardianAbilityType.ScoreBoost)
            {
                ability_score_label.text = "+" + item.abilityValue + "%";
            }
        }

        // Lays out the grid's children again after the labels change; the ability GameObjects are
        // not turned on or off here.
        abilitiesGrid.Reposition();
    }

    /// <summary>
    /// 進化守護者
    /// </summary>
    private void Evolve()
    {
        // Checks run in this order: validity, then level (only when a next evolution exists), then
        // stardust, then IsEligibleToEvolve. Only a guardian that passes all of them reaches the
        // server call.
        if (!GuardianInstance.IsValid)
        {
            return;
        }

        if (GuardianInstance.HasNextEvolution)
        {
            if (!GuardianInstance.IsLevelMaxed)
            {
                // The XXXXX placeholder in the message becomes the guardian's max level, so a
                // MaxLevel of 30 is shown as 30.
                MeldaniaAnalyticsTagManager.TrackEventGuardian("evolve failed level not max", GuardianInstance.Get(GuardianInstance.Id).Name);

                // need max LV
                MsgBox.OK(
                    Locale.Strings.GuardianDialog_evolve_header,
                    Locale.Strings.GuardianDialog_evolve_message_level.Replace("XXXXX", GuardianInstance.Guardian.MaxLevel.ToString()),
                    null,
                    true,
                    null,
                    guardianIcon.iconTexture,
                    TextAlignment.Left,
                    ThapsterAtlasId.Menu);

                return;
            }
        }

        // The stardust balance is read when Evolve runs and compared with the guardian's evolve
        // cost; a balance equal to the cost is enough.
        ConversionAttribute stardustAttribute = ConversionAttribute.From(ConversionKey.Stardust, null, null, null);

        if (stardustAttribute.CurrentAmount < GuardianInstance.Guardian.EvolveStardust)
        {
            MeldaniaAnalyticsTagManager.TrackEventGuardian("evolve failed not enough stardust", GuardianInstance.Get(GuardianInstance.Id).Name);

            // need more stardust
            MsgBox.OK(
                Locale.Strings.GuardianDialog_evolve_header,
                Locale.Strings.GuardianDialog_evolve_message_dust,
                null,
                true,
                null,
                guardianIcon.iconTexture,
                TextAlignment.Left,
                ThapsterAtlasId.Menu);

            return;
        }

        // If this last check fails, Evolve returns without showing any message.
        if (!GuardianInstance.IsEligibleToEvolve)
        {
            return;
        }

        GuardianServerAPI.Evolve(
            AccountPortal.CurrentAccountID,
            GuardianInstance.Id,
            (GuardianEvolveResponse r) =>
            {
                // A failed response does nothing here; on success the whole dialog is refreshed,
                // not just this panel.
                if (r.ok)
                {
                    MeldaniaAnalyticsTagManager.TrackEventGuardian("evolved", GuardianInstance.Get(GuardianInstance.Id).Name);

                    // evolved
                    guardianDialog.RefreshUI(false);
                }
            }
        );
    }


    /// <summary>
    /// 移動偽守護者
    /// </summary>
    private void Move()
    {
        MsgBox.OK("Move", "Not supported", null, true, null, guardianIcon.iconTexture, TextAlignment.Center, ThapsterAtlasId.Menu);
    }

    /// <summary>
    /// 偽守護者銷毀
    /// </summary>
    private void Release()
    {
        // Release needs a valid stored guardian. The name shown in the confirmation and sent to
        // analytics is looked up again by id through GuardianInstance.Get.
        if (!GuardianInstance.IsValid)
        {
            return;
        }

        MeldaniaAnalyticsTagManager.TrackEventGuardian("release show", GuardianInstance.Get(GuardianInstance.Id).Name);
        MsgBox.TwoOptions(
            GuardianInstance.Get(GuardianInstance.Id).Name,
            Locale.Strings.GuardianDialog_release_message,
            "Release",
            "Cancel",
            () =>
            {
                // The server call runs only from the Release option of the two-option box; the
                // Cancel option only logs.
                GuardianServerAPI.Release(
                    AccountPortal.CurrentAccountID,
                    GuardianInstance.Id,
                    (GuardianReleaseResponse r) =>
                    {
                        if (r.ok)
                        {
                            // The success message appears only when the response carries a
                            // balance, and its XXXXX becomes the amount followed by the currency
                            // display name, for example 30 and the name. The dialog refreshes on
                            // every ok response, whether or not the message appears.
                            if (r.balance.HasValue)
                            {
                                MeldaniaAnalyticsTagManager.TrackEventGuardian("release confirm", GuardianInstance.Get(GuardianInstance.Id).Name, (long)r.balanceReceived);

                                // released
                                MsgBox.OK(
                                    Locale.Strings.GuardianDialog_releaseSuccess_header,
                                    Locale.Strings.GuardianDialog_releaseSuccess_message.Replace("XXXXX", r.balanceReceived + " " + CurrencyHelper.GetDisplayName(r.balance.Value.ConversionAttribute, false, r.balanceReceived > 0)),
                                    null,
                                    true,
                                    null,
                                    null,
                                    TextAlignment.Left,
                                    ThapsterAtlasId.Menu
                                );
                            }

                            guardianDialog.RefreshUI(false);
                        }
                    }
                );
            },
            () =>
            {
                MeldaniaAnalyticsTagManager.TrackEventGuardian("release cancel", GuardianInstance.Get(GuardianInstance.Id).Name);
            },
            true,
            null,
            guardianIcon.iconTexture,
            TextAlignment.Left,
            ThapsterAtlasId.Menu);
    }
}
