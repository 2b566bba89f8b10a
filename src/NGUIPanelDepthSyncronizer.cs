/*
 * Keeps a target NGUI panel's depth equal to a source panel's depth plus a fixed offset. It syncs
 * once at Start, then polls each frame and writes only when the source depth has changed since the
 * last sync.
 */
using UnityEngine;


public class NGUIPanelDepthSyncronizer : MonoBehaviour
{

    [SerializeField]
    private UIPanel _sourcePanel;
    [SerializeField]
    private UIPanel _targetPanel;

    [SerializeField]
    private int _offset;

    /// <summary>
    /// Holds the source depth seen at the last sync, not the target's depth.
    /// </summary>
    private int _lastDepath;

    private void Start()
    {
        Sync();
    }

    private void Sync()
    {
        _targetPanel.depth = _sourcePanel.depth + _offset;
        _lastDepath = _sourcePanel.depth;
    }

    private void Update()
    {
        if (_lastDepath != _sourcePanel.depth)
        {
            Sync();
        }
    }
    
}
