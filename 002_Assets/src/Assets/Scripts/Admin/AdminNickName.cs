/*
 * A Unity component whose constructor, Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdminNickName : MonoBehaviour
{
    public AdminNickName()
    {
    }

    void Start()
    {
    }
    
    void Update()
    {
    }
}
