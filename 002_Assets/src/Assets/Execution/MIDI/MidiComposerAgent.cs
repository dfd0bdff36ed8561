/*
 * Registers itself as the static instance on Awake, and has MidiComposer make a backup when the
 * application quits.
 */
using System;
using UnityEngine;

public class MidiComposerAgent : MonoBehaviour
{
    public static MidiComposerAgent instance;

    private void Awake()
    {
        instance = this;
    }

    #region Object
    private void OnApplicationQuit()
    {
        MidiComposer.instance.Backup();
    }
    #endregion
}
