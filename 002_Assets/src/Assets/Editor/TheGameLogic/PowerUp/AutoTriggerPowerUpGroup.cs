/*
 * Holds a set of automatically triggering power-ups and uses them to upgrade hit judgements during
 * play. The constructor sorts the list by priority and then by trigger count, and spreads the
 * entries into queues by kind. TryProtect spends only from the head of the matching queue and
 * drops an entry once it has no triggers left. An AntiMiss rescue can chain into a second upgrade
 * through a recursive TryProtect call, and each spend is reported through Triggered. The count
 * methods total triggers across entries that share a conversion key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AutoTriggerPowerUpGroup
{
    /// <summary>
    /// Holds the same list object passed to the constructor, so the sort in Initialize also
    /// reorders the caller's list.
    /// </summary>
    public List<AutoTriggerPowerUp> allPowerUps;
    /// <summary>
    /// Each queue holds one kind of power-up in sorted order; only its head is ever tried, and the
    /// head is dequeued when its triggers run out.
    /// </summary>
    Queue<AutoPerfect> prioritizedAutoPerfect;
    Queue<AutoMarvelous> prioritizedAutoMarvelous;
    Queue<AntiMiss> prioritizedAntiMiss;

    /// <summary>
    /// Arguments are the power-up spent, the judge before and after, and whether the spend came
    /// from an AntiMiss chain.
    /// </summary>
    public event Action<PowerUp, EvalJudge, EvalJudge, bool> Triggered;
    public event Action<AutoTriggerPowerUpGroup> Initialized;

    public AutoTriggerPowerUpGroup(List<AutoTriggerPowerUp> autoTriggerPowerUps)
    {
        this.allPowerUps = autoTriggerPowerUps;
        prioritizedAutoPerfect = new Queue<AutoPerfect>();
        prioritizedAutoMarvelous = new Queue<AutoMarvelous>();
        prioritizedAntiMiss = new Queue<AntiMiss>();
        Initialize();
    }

    /// <summary>
    /// Builds a use conversion for each power-up whose auto trigger is switched off and whose buy
    /// conversion has a real input key; if none match, the array is empty.
    /// </summary>
    public Conversion[] GenerateUseConversionsFromDisabledAutoTriggers()
    {
        var conversions = new List<Conversion>();
        foreach (var powerUp in allPowerUps)
        {
            if (!powerUp.AutoTriggerEnabled && powerUp.buyConversion.Input.conversionKey != ConversionKey.None)
                conversions.Add(powerUp.buyConversion.GenerateUseOutputConversion());
        }
        return conversions.ToArray();
    }

    public void EnableAllAutoTriggers()
    {
        foreach (var autoPow in allPowerUps)
        {
            autoPow.AutoTriggerEnabled = true;
        }
    }

    /// <summary>
    /// Afterwards the list and every queue are empty, so TryProtect returns false for any input and
    /// every count returns 0.
    /// </summary>
    public void PermanentClearAllAutoTriggers()
    {
        foreach (var autoPow in allPowerUps)
        {
            autoPow.AutoTriggerEnabled = false;
        }
        allPowerUps.Clear();
        prioritizedAutoPerfect.Clear();
        prioritizedAutoMarvelous.Clear();
        prioritizedAntiMiss.Clear();
    }

    void OnTriggered(PowerUp powerUp, EvalJudge originalJudge, EvalJudge transformedJudge, bool isChainEffect = false)
    {
        if (Triggered != null)
            Triggered(powerUp, originalJudge, transformedJudge, isChainEffect);
    }

    /// <summary>
    /// Consumes a consumable power up(depleting a trigger) that gives judge adjustments.
    /// </summary>
    public bool TryProtect(bool isThapsterMode, EvalJudge originalJudge, out EvalJudge transformedJudge, bool isChainEffect = false)
    {
        // Marvelous in thapster mode, or Perfect outside it, is already the judge this mode
        // upgrades to, so nothing is spent.
        if (isThapsterMode && originalJudge == EvalJudge.Marvelous)
        {
            transformedJudge = originalJudge;
            return false;
        }
        if (!isThapsterMode && originalJudge == EvalJudge.Perfect)
        {
            transformedJudge = originalJudge;
            return false;
        }

        // in thapster mode, turns any hit other than a miss into marvelous.
        if (isThapsterMode && prioritizedAutoMarvelous.Count > 0
            && originalJudge != EvalJudge.Marvelous && originalJudge != EvalJudge.Miss)
        {
            var autoMarv = prioritizedAutoMarvelous.Peek();
            // If the head refuses to trigger, no later entry in this queue is tried, and a Bad can
            // still fall through to the AntiMiss check.
            if (autoMarv.TryTrigger())
            {
                transformedJudge = EvalJudge.Marvelous;
                // Dequeuing only when spent out keeps a multi-trigger power-up at the head across
                // calls.
                if (autoMarv.TriggerLeft == 0)
                {
                    prioritizedAutoMarvelous.Dequeue();   
                }
                OnTriggered(autoMarv, originalJudge, transformedJudge, isChainEffect);
                return true;
            }
        }

        // outside thapster mode, turns any hit other than a miss into perfect.
        if (!isThapsterMode && prioritizedAutoPerfect.Count > 0
            && originalJudge != EvalJudge.Perfect && originalJudge != EvalJudge.Miss)
        {
            var autoPerfect = prioritizedAutoPerfect.Peek();
            if (autoPerfect.TryTrigger())
            {
                transformedJudge = EvalJudge.Perfect;
                if (autoPerfect.TriggerLeft == 0)
                    prioritizedAutoPerfect.Dequeue();
                OnTriggered(autoPerfect, originalJudge, transformedJudge, isChainEffect);
                return true;
            }
        }

        // turning misses and bads into cool
        if (prioritizedAntiMiss.Count > 0) {
            // Because the upgrade branches run first, a Bad only reaches this point when no
            // upgrade could be spent on it.
            if (originalJudge == EvalJudge.Miss || originalJudge == EvalJudge.Bad)
            {
                AntiMiss antiMiss = prioritizedAntiMiss.Peek();
                if (antiMiss.TryTrigger())
                {
                    transformedJudge = EvalJudge.Cool;
                    if (antiMiss.TriggerLeft == 0)
                        prioritizedAntiMiss.Dequeue();
                    // Raised without the chain flag; only the follow-up upgrade below is marked as
                    // a chain effect.
                    OnTriggered(antiMiss, originalJudge, transformedJudge);
                    
                    // chain up into the other protections
                    EvalJudge afterChainJudge;
                    // Re-enters with Cool, which is neither Miss nor Bad, so the recursion can
                    // only try the upgrade branches and goes one level deep. Example: outside
                    // thapster mode with AntiMiss and AutoPerfect both stocked, a Miss becomes
                    // Cool, then Perfect, spending one trigger of each and raising Triggered
                    // twice. If nothing chains, the judge stays Cool and the call still returns
                    // true.
                    if (TryProtect(isThapsterMode, transformedJudge, out afterChainJudge, true))
                        transformedJudge = afterChainJudge;
                    return true;
                }
            }
        }

        // Reached when there is no stock, the judge is not eligible, or a head refused to trigger;
        // the judge passes through unchanged.
        transformedJudge = originalJudge;
        return false;
    }


    /// <summary>
    /// Sums MaxTriggerCount over every entry with the base power-up's conversion key, including the
    /// base itself if it is listed; two AutoPerfect entries of 3 and 5 give 8.
    /// </summary>
    public int CountTotalMaxTriggers(AutoTriggerPowerUp basePowerUp)
    {
        int count = 0;
        foreach (var autoPow in allPowerUps)
        {
            if (autoPow.ConversionKey == basePowerUp.ConversionKey)
                count += autoPow.MaxTriggerCount;
        }
        return count;
    }

    public int CountTotalTriggersLeft(AutoTriggerPowerUp basePowerUp)
    {
        int count = 0;
        foreach (var autoPow in allPowerUps)
        {
            if (autoPow.ConversionKey == basePowerUp.ConversionKey)
                count += autoPow.TriggerLeft;
        }
        return count;
    }

    /// <summary>
    /// Same key matching as the two methods above, summing TriggerSpent.
    /// </summary>
    public int CountTotalTriggersSpent(AutoTriggerPowerUp basePowerUp)
    {
        int count = 0;
        foreach (var autoPow in allPowerUps)
        {
            if (autoPow.ConversionKey == basePowerUp.ConversionKey)
                count += autoPow.TriggerSpent;
        }

        return count;
    }

    void Initialize()
    {
        // Sorting before enqueueing fixes the order in which each queue hands out triggers.
        allPowerUps.Sort(ComparePowerUp);
        foreach (var autoPow in allPowerUps)
        {
            autoPow.parent = this;
            if (autoPow is AutoPerfect)
            {
                prioritizedAutoPerfect.Enqueue(autoPow as AutoPerfect);
            }
            // Entries that are none of the three kinds remain only in allPowerUps.
            if (autoPow is AutoMarvelous)
                prioritizedAutoMarvelous.Enqueue(autoPow as AutoMarvelous);
            else if (autoPow is AntiMiss)
                prioritizedAntiMiss.Enqueue(autoPow as AntiMiss);
        }

        if (Initialized != null)
            Initialized(this);
    }

    /// <summary>
    /// Orders ascending by TriggerPriority, with ties going to the smaller MaxTriggerCount.
    /// Example: equal priorities with 5 and 3 triggers return 2, so the 3-trigger entry sorts first
    /// and is spent first.
    /// </summary>
    int ComparePowerUp(AutoTriggerPowerUp a, AutoTriggerPowerUp b)
    {
        if (a.TriggerPriority != b.TriggerPriority)
        {
            return a.TriggerPriority - b.TriggerPriority;
        }
        else
        {
            return a.MaxTriggerCount - b.MaxTriggerCount;
        }
    }
}
