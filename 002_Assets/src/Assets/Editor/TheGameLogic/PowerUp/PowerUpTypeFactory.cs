/*
 * Maps a conversion key to the PowerUp component type that handles it, returning null for any key
 * not listed.
 */
using UnityEngine;
using System;

public static class PowerUpTypeFactory
{
    public static Type GetComponentType(ConversionKey conversionKey)
    {
        switch (conversionKey)
        {
            case ConversionKey.MaxHP: return typeof(MaxHP);
            case ConversionKey.Potion: return typeof(Potion);
            case ConversionKey.Revive: return typeof(Revive);
            case ConversionKey.AntiMiss: return typeof(AntiMiss);
            case ConversionKey.AutoMarvelous: return typeof(AutoMarvelous);
            case ConversionKey.AutoPerfect: return typeof(AutoPerfect);
        }
        return null;
    }
}
