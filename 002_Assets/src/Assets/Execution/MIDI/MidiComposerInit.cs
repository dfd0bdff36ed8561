/*
 * Runs once at startup. It creates MidiComposer from the prefab or reactivates the existing one,
 * adds a persistent MidiComposerAgent object when none is registered, and then destroys its own
 * GameObject.
 */
using UnityEngine;

public class MidiComposerInit : MonoBehaviour
{
    public GameObject midiComposerPrefab;

    private void Awake()
    {
        var instance = MidiComposer.instance;
        if (instance == null)
        {
            Instantiate(midiComposerPrefab);
        }
        else
        {
            instance.gameObject.SetActive(true);
        }

        if (MidiComposerAgent.instance == null)
        {
            var agentGameObject = new GameObject("MidiComposerAgent", typeof(MidiComposerAgent));
            DontDestroyOnLoad(agentGameObject);
        }

        Destroy(gameObject);
    }
}
