/*
 * Calls OnResetGame on every registered resettable object, in registration order, when the Reset
 * button is pressed. Objects add and remove themselves through the static methods, so the list
 * works before this component's instance is set. OnSilentlyResetGame runs the same reset with
 * mSilentReset raised for its duration.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResetManager : MonoBehaviour
{
    public static ResetManager instance;
    private bool mSilentReset;
    
    static List<ResetableObject> sResetableObjects = new List<ResetableObject>();

    public static void AddResetObject(ResetableObject obj)
    {
        sResetableObjects.Add(obj);
    }

    public static void RemoveResetObject(ResetableObject obj)
    {
        sResetableObjects.Remove(obj);
    }

    // Start is called before the first frame update
    void Start()
    {
        mSilentReset = false;
        instance = this;
    }


    // Update is called once per frame
    void Update()
    {
        if(InputManager.GetButtonDown("Reset"))
        {
            OnResetGame();
        }
    }

    public void ResetRequired()
    {
    }

    public void OnResetGame()
    {
        foreach(var resetObject in sResetableObjects)
        {
            resetObject.OnResetGame();
        }
    }

    public void OnSilentlyResetGame()
    {
        mSilentReset = true;
        OnResetGame();
        mSilentReset = false;
    }
}
