/*
 * Shows or hides a serialized GameObject and reports its world-space Euler rotation in degrees.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject _targetTransform;

    public Vector3 Rotation => _targetTransform.transform.eulerAngles;
    private void Awake()
    {
        
    }

    /// <summary>
    /// Deactivating the object also hides all of its children.
    /// </summary>
    public void Show(bool state) => _targetTransform.SetActive(state);
}
