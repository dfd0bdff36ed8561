/*
 * Handles the dialog's buttons, bound in Awake to the GuardiansDialog on the same GameObject. Mode
 * switches go through ChangeState followed by RefreshUI(false), so the chosen state survives the
 * refresh. Confirms and cancels end with RefreshUI(true), which recomputes the initial state from
 * whether the theme is owned. Summon and egg confirms call GuardianServerAPI and refresh only on
 * success, while slot assignment writes straight to GuardianOrderCache.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

[ExecuteInEditMode]
public class GuardiansDialogButtonCommands : MonoBehaviour
{
    public GuardiansDialog guardiansDialog;

    void Awake()
    {
        // Requires a GuardiansDialog component on this same GameObject.
        guardiansDialog = gameObject.GetComponent<GuardiansDialog>();
    }

    void CloseDialog()
    {
        guardiansDialog.Close();
    }

    void Use()
    {
        guardiansDialog.UseTheme();
    }

    public void Purchase()
    {
        guardiansDialog.BuyTheme();
    }

    [ObsoleteAttribute]
    void Band_Edit()
    {
        guardiansDialog.RefreshUI(false);
    }

    /// <summary>
    /// When the selected theme has no free guardian instance slot, this shows a notice and returns
    /// true; dismissing the notice switches the dialog to Editing.
    /// </summary>
    bool CheckGuardianInstanceSlotFull()
    {
        if (Theme.Get(guardiansDialog.SelectedTheme).IsGuardianInstanceSlotsFull)
        {
            MsgBox.OK("Guardian Summon", "Guardians slot full, release other ones first", () =>
            {
                guardiansDialog.ChangeState(GuardiansDialogState.Editing);
                guardiansDialog.RefreshUI(false);
            }, true, null, null, TextAlignment.Center, ThapsterAtlasId.Menu);
            return true;
        }
        return false;
    }

    public void Band_Summon()
    {
        // Summon and egg selection are both blocked while the slots are full.
        if (CheckGuardianInstanceSlotFull())
        {
            return;
        }

        guardiansDialog.ChangeState(GuardiansDialogState.SelectGacha);
        guardiansDialog.RefreshUI(false);
    }

    public void SelectEgg()
    {
        if (CheckGuardianInstanceSlotFull())
        {
            return;
        }

        guardiansDialog.ChangeState(GuardiansDialogState.SelectEgg);
        guardiansDialog.RefreshUI(false);
    }

    void SelectEgg_Confirm()
    {
        if (guardiansDialog.selectEgg.SelectedItem == null)
        {
            return;
        }

        // The egg's instrument must accept the theme; if it does not, the alert names the
        // instrument's minimum guardian rarity and no request is sent.
        if (guardiansDialog.selectEgg.SelectedItem.GuardianEggInstrument.IsCompatibleWith(guardiansDialog.SelectedTheme) == false)
        {
            MeldaniaAnalyticsTagManager.TrackEventTheme("summon egg not compatible", guardiansDialog.SelectedTheme);
            MsgBox.OK(Locale.Strings.GuardianDialog_egg_header,
                Locale.Strings.GuardianDialog_egg_alertMinRare.Replace("XXXXX", guardiansDialog.selectEgg.SelectedItem.GuardianEggInstrument.MinGuardianRarity.ToString()),
                null, false, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
            return;
        }

        var accountId = AccountPortal.CurrentAccountID;
        var themeId = guardiansDialog.SelectedTheme;
        var guardianEgg = guardiansDialog.selectEgg.SelectedItem.GuardianEgg;
        // A failed response does nothing. On success RefreshUI(true) alone returns the dialog to
        // its initial state, so no ChangeState is needed.
        GuardianServerAPI.ReIncubate(accountId, themeId, guardianEgg.conversionAttribute.AttributeString, (GuardianReIncubateResponse r) =>
        {
            if (r.ok)
            {
                MeldaniaAnalyticsTagManager.TrackEventTheme("confirm summon egg", guardiansDialog.SelectedTheme);
                guardiansDialog.RefreshUI(true);
            }
        });
    }

    void SelectEgg_Cancel()
    {
        MeldaniaAnalyticsTagManager.TrackEventTheme("cancel summon egg", guardiansDialog.SelectedTheme);
        guardiansDialog.ChangeState(GuardiansDialogState.Default_Own);
        guardiansDialog.RefreshUI(true);
    }

    void SelectGacha_Confirm()
    {
        if (guardiansDialog.selectGacha.SelectedItem == null)
        {
            return;
        }

        GuardianServerAPI.Summon(AccountPortal.CurrentAccountID, guardiansDialog.SelectedTheme, guardiansDialog.selectGacha.SelectedItem.GuardianGacha.ConversionAttribute.AttributeString, (GuardianSummonResponse r) =>
        {
            if (r.ok)
            {
                MeldaniaAnalyticsTagManager.TrackEventTheme("summon guardian", guardiansDialog.SelectedTheme);
                // The new instance id is appended to the theme's cached guardian order before the
                // refresh redraws the slots.
                GuardianOrderCache.Append(r.themeId, r.guardianInstanceId);
                guardiansDialog.ChangeState(GuardiansDialogState.Default_Own);
                guardiansDialog.RefreshUI(true);
            }
        });
    }

    void SelectGacha_Cancel()
    {
        guardiansDialog.ChangeState(GuardiansDialogState.Default_Own);
        guardiansDialog.RefreshUI(true);
    }

    [ObsoleteAttribute]
    void SummonCooldown_Eliminate()
    {
        guardiansDialog.RefreshUI(true);
    }

    void EditingPreview_Cancel()
    {
        guardiansDialog.RefreshUI(true);
    }

    void EditingPreview_AutoAssign()
    {
        // Replaces the theme's whole cached order with the automatic arrangement.
        var autoSetupIds = GuardianOrderCache.AutoSetupBand(guardiansDialog.SelectedTheme);
        GuardianOrderCache.Set(guardiansDialog.SelectedTheme, autoSetupIds);

        guardiansDialog.RefreshUI(true);
    }

    void Editing_Cancel()
    {
        // Assigns through the property so that the button check runs before the refresh.
        guardiansDialog.selectedSlot = null;
        guardiansDialog.RefreshUI(true);
    }

    void Editing_Assign()
    {
        if (guardiansDialog.selectGuardian.SelectedItem == null)
        {
            return;
        }

        if (guardiansDialog.selectedSlot == null)
        {
            return;
        }

        var guardianInstanceId = guardiansDialog.selectGuardian.SelectedItem.GuardianInstance.Id;
        var slotState = guardiansDialog.selectedSlot.State;
        var slotIndex = guardiansDialog.selectedSlot.SlotIndex;

        // A guardian already in the theme's order cannot be placed in a second slot; this check is
        // skipped when the chosen slot is a DisabledSlot.
        if (slotState != GuardiansDialogGuardianItemState.DisabledSlot)
        {
            var currentOrder = GuardianOrderCache.Get(guardiansDialog.SelectedTheme, true);
            if (Array.Exists(currentOrder, s => s == guardianInstanceId))
            {
                MsgBox.OK(Locale.Strings.GuardianDialog_guardian_header, Locale.Strings.GuardianDialog_guardian_dupplicateSlot, () =>
                {
                    return;
                }, true, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
                return;
            }
        }

        GuardianOrderCache.Set(guardiansDialog.SelectedTheme, slotIndex, guardianInstanceId);

        // Keeps the slot item, because clearing selectedSlot drops the dialog's reference to it.
        // Its renderer plays the happy animation and the sound after the refresh.
        var lastSlot = guardiansDialog.selectedSlot;
        guardiansDialog.selectedSlot = null;
        guardiansDialog.RefreshUI();

        lastSlot.guardianRenderer.AnimateHappy(false, 0);
        lastSlot.guardianRenderer.PlaySound();
    }

    public string GetSelectedTheme()
    {
        return guardiansDialog.SelectedTheme;
    }
}
