/*
 * Hooks popup open and close animations to completion callbacks. AnimationFinishCallback adds an
 * event at the end of each clip of the given Animator's controller, tagged with this component's
 * name field, and stores the callbacks. When a clip ends, Unity calls PopupAnimationOpenDone or
 * PopupAnimationCloseDone, which run the stored callback only if the event's tag matches.
 */
using UnityEngine;
using System;


public class PopupController : MonoBehaviour
{
    public string name;

    public Action openFinishCallback;
    Action closeFinishCallback;

    public void AnimationFinishCallback(Animator anim, Action openCallback = null, Action closeCallback = null)
    {
        foreach (AnimationClip clip in anim.runtimeAnimatorController.animationClips)
        {
            bool isMatch = false;
            // A clip that already has an event tagged with this name is skipped, so repeated calls
            // do not stack duplicate end events.
            foreach (AnimationEvent aEvent in clip.events)
            {
                if (string.Compare(aEvent.stringParameter, this.name) == 0)
                {
                    isMatch = true;
                    break;
                }
            }
            if (!isMatch)
            {
                AnimationEvent aEvent = new AnimationEvent();
                if (string.Compare(clip.name, "Popup_Open") == 0) aEvent.functionName = "PopupAnimationOpenDone";
                else if (string.Compare(clip.name, "Popup_Close") == 0) aEvent.functionName = "PopupAnimationCloseDone";
                aEvent.time = clip.length;
                aEvent.stringParameter = this.name;
                clip.AddEvent(aEvent);
            }


        }
        openFinishCallback = openCallback;
        closeFinishCallback = closeCallback;
    }


    public void PopupAnimationOpenDone(AnimationEvent animationEvent)
    {
        // Because of the tag check, several popups can share the same clips while each one answers
        // only to its own events.
        if (string.Compare(animationEvent.stringParameter, this.name) == 0)
        {
            if (openFinishCallback != null) openFinishCallback();
        }
    }

    public void PopupAnimationCloseDone(AnimationEvent animationEvent)
    {
        if (string.Compare(animationEvent.stringParameter, this.name) == 0)
        {
            if (closeFinishCallback != null) closeFinishCallback();
        }

    }



}
