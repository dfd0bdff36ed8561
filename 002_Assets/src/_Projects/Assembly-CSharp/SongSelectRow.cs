/*
 * Fills a row of song items gradually. SetUp queues product ids, and Update spawns one
 * LargeSongItem every 0.05 seconds, refreshing the overflow controller after the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class SongSelectRow : MonoBehaviour
{
    public Text title;
    public GameObject largeSongItem_Ori;
    public Transform contents;
    public SecondScrollRect secondSroll;
    public OverflowController overflowController;


    #region Data
    int itemCount;

    private Queue<string> itemQ = new Queue<string>();


    private float addDelay = 0.05f;

    #endregion data
    #region logic

    public void SetUp(string name, List<string> products)
    {
        title.text = name;
        itemQ.Clear();
        // The bound is checked before each enqueue, so at most 11 ids are queued: with 10 queued
        // one more is added, then the loop stops. Items already under contents are not removed.
        for (var i = 0; i < products.Count && itemQ.Count <= 10; i++)
        {
            itemQ.Enqueue(products[i]);
        }
        itemCount = itemQ.Count;
    }
    #endregion logic





    #region UI
    public void AddItem(string productId)
    {
        GameObject go = GameObject.Instantiate(largeSongItem_Ori) as GameObject;
        LargeSongItem item = go.GetComponent<LargeSongItem>();
        item.SetUp(productId);
        // worldPositionStays false keeps the prefab's local layout under contents.
        go.transform.SetParent(contents,false);


    }
    #endregion UI

    void Update()
    {
        if (itemQ.Count > 0)
        {
            addDelay -= Time.deltaTime;
            if (addDelay > 0)
            {
                return;
            }
            addDelay = 0.05f;

            string id = itemQ.Dequeue();
            AddItem(id);
           
            if (itemQ.Count == 0)
            {
                overflowController.Refresh();
            }

        }
    }

}
