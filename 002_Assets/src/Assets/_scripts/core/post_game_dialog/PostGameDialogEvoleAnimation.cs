/*
 * Plays queued hatch reveals one at a time. Each queued result first shows its egg, then after
 * three seconds the guardian of its first guardian instance, then shrinks away. Add makes the
 * object visible at zero scale and queues the result. Update takes the next result only after the
 * previous reveal has finished, scales it up over 0.2s and steps the state machine in Animation
 * each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Schema;

public class PostGameDialogEvoleAnimation : MonoBehaviour
{
    public GuardianEggWidget egg;
    public GuardianRenderer gRender;
    public GameObject eggRoot;
    public GameObject guardianRoot;
    private Queue<PostGameDialogResultMeta> queue;
    private PostGameDialogResultMeta current;
    private bool isPlaying = false;
    private bool isDone = true;
    private int state = 0;
    /// <summary>
    /// Starts below zero so the first egg phase lasts 3.2s, which covers the 0.2s scale-in. After a
    /// reset it restarts at 0, so later eggs show for 3s.
    /// </summary>
    private float totalTime = -0.2f;
    private int previousState = -1;

    private void Awake()
    {
        this.gameObject.SetActive(false); 
        eggRoot.SetActive(true);
        guardianRoot.SetActive(false);
    }
    

    public void Add(PostGameDialogResultMeta meta)
    {
        gameObject.transform.localScale = Vector3.zero;
        gameObject.SetActive(true);
        if (queue == null)
        {
            queue = new Queue<PostGameDialogResultMeta>();
        }
        queue.Enqueue(meta);
    }

    public void Update()
    {
        if (!isPlaying && isDone &&  queue != null && queue.Count > 0)
        {
            gameObject.transform.localScale = Vector3.zero;
            TweenScale ts = TweenScale.Begin(gameObject, 0.2f, Vector3.one);
            current = queue.Dequeue();
            isPlaying = true;
            isDone = false;
        }

        if (isPlaying)
        {
            Animation();
        }
    }

    private void StartPLay()
    {
        isPlaying = true;
        isDone = false;
        totalTime = 0;
    }

    private void Animation()
    {
        totalTime += Time.deltaTime;
        if (totalTime > 3.0f)
        {
            totalTime = 0;
            state++;
        }
        // previousState makes each state's setup run once, on the frame the state changes, rather
        // than on every frame.
        if (previousState != state)
        {
            switch (state)
            {
                case 0:
                    egg.Set(GuardianEgg.Get(current.egg.hatchingEggType));
                    eggRoot.SetActive(true);
                    guardianRoot.SetActive(false);
                    break;
                case 1:
                    gRender.SetGuardianId(current.guardianInstances[0].guardianId);
                    eggRoot.SetActive(false);
                    guardianRoot.SetActive(true);
                    break;
                case 2:
                    TweenScale ts = TweenScale.Begin(gameObject, 0.2f, Vector3.zero);
                    isDone = true;
                    isPlaying = false;
                    totalTime = 0;
                    // Clearing previousState and state lets the next queued result start again
                    // from the egg phase.
                    previousState = -1;

                    state = 0;
                    return;
            }
            previousState = state;
        }

    }
}
