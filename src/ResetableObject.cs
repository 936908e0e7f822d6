/*
 * Registers with ResetManager on Start and unregisters on destroy.
 */
using UnityEngine;

public abstract class ResetableObject : MonoBehaviour
{
    public abstract void OnResetGame();

    protected virtual void Start()
    {
        ResetManager.AddResetObject(this);
    }

    private void OnDestroy()
    {
        ResetManager.RemoveResetObject(this);
    }
}
