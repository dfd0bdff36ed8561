/*
 * Coordinates a set of NGUIToggle items in single-selection or multiple-selection mode, with input
 * rate-limited by a cooldown. Toggles register through AddToggle from their Start. Clicks arrive
 * in SetToggleOn, which sets the chosen states and raises toggleChangedNoti. Selection requests
 * that arrive before any toggle has registered, or during the cooldown, are kept in forceSelectId
 * and retried from Update once the timer drops below zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class NGUIToggleGroup : MonoBehaviour
{
    public event EventHandler toggleChangedNoti;

    List<NGUIToggle> toggleList;

    private NGUIToggle selectingToggle;
    private NGUIToggle lastSelectedToggle;

    public bool allowMultipleSelection;

    public float inputCoolDown;
    /// <summary>
    /// Remaining cooldown in seconds; a positive value blocks input, and each accepted click resets
    /// it to inputCoolDown.
    /// </summary>
    private float time;



    private bool needSelectFirstItem = false;
    private string forceSelectId = null;

    void Update()
    {
        // A pending id is retried every frame while the timer is negative, so an id that matches
        // no toggle keeps being retried until it is cleared.
        if (time < 0)
        {
            if (!string.IsNullOrEmpty(forceSelectId))
            {
                SelectItem(forceSelectId);
                forceSelectId = null;
            }
        }
        else
        {
            time -= Time.deltaTime;
        }
    }

    public void AddToggle(NGUIToggle toggle)
    {

        if (toggleList == null)
        {
            toggleList = new List<NGUIToggle>();
        }
        toggleList.Add(toggle);
        // Completes a SelectFirstItem call that came before any toggle was registered.
        if (needSelectFirstItem)
        {
            SelectFirstItem();
        }

    }

    public void ClearList()
    {
        if (toggleList != null)
        {
            toggleList.Clear();
        }
        toggleList = null;
        needSelectFirstItem = false;
        forceSelectId = null;
    }
    public void SelectFirstItem()
    {
        // Setting time to -1 cancels any cooldown, so the first item is accepted immediately.
        time = -1;
        needSelectFirstItem = true;
        if (toggleList != null && toggleList.Count > 0)
        {
            toggleList[0].OnSelectToggle();
            needSelectFirstItem = false;
        }
    }

    public void SelectItem(string id)
    {
        needSelectFirstItem = false;
        if (toggleList == null)
        {
            forceSelectId = id;
            return;
        }

        if (selectingToggle != null && selectingToggle.id == id)
        {
            forceSelectId = null;
            return;
        }
        // An empty id clears the tracked selection but does not switch any toggle's visuals off.
        if (string.IsNullOrEmpty(id))
        {
            selectingToggle = null;
            lastSelectedToggle = null;
            forceSelectId = null;
            return;
        }

        // During the cooldown forceSelectId stays set, so Update repeats this call after the timer
        // runs out.
        if (time > 0)
        {
            return;
        }

        foreach (NGUIToggle toggle in toggleList)
        {
            if (toggle.id == id)
            {
                toggle.OnSelectToggle();
                forceSelectId = null;
                break;
            }
        }
    }

    public void SetToggleOn(NGUIToggle toggle)
    {
        // In multiple mode each click flips only the clicked toggle and leaves the others
        // unchanged.
        if (allowMultipleSelection)
        {
            if (time > 0)
            {
                return;
            }
            time = inputCoolDown;
            lastSelectedToggle = selectingToggle;
            selectingToggle = toggle;
            toggle.SetToggle(!toggle.isOn);

            if (toggleChangedNoti != null)
            {
                toggleChangedNoti(this, null);
            }

            return;
        }

        // Clicking the current single selection again is ignored and does not start a cooldown.
        if (lastSelectedToggle == toggle)
        {
            return;
        }

        if (time > 0)
        {
            return;
        }
        time = inputCoolDown;
        lastSelectedToggle = toggle;

        foreach (NGUIToggle t in toggleList)
        {
            if (t == toggle)
            {
                t.SetToggle(true);
                selectingToggle = t;
            }
            else
            {
                t.SetToggle(false);
            }
        }

        if (toggleChangedNoti != null)
        {
            toggleChangedNoti(this, null);
        }
    }

    public string GetSelectingToggleId()
    {
        if (selectingToggle != null)
        {
            return selectingToggle.id;
        }
        return null;
    }

    public GameObject GetSelectingGameObjectToggle()
    {
        if (selectingToggle != null)
        {
            return selectingToggle.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Returns false when no registered toggle has the given id.
    /// </summary>
    public bool isToggleOn(string id)
    {
        foreach (NGUIToggle t in toggleList)
        {
            if (id == t.id)
            {
                return t.isOn;
            }
        }
        return false;
    }
}
