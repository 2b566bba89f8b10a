/*
 * Exposes the NGUI drag state and cancels any drag when the application pauses or resumes.
 */
using UnityEngine;

public class UIDragDropItemWithPause : UIDragDropItem
{
    public bool IsDragging
    {
        get { return mDragging; }
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        StopDragging(null);
    }
}
