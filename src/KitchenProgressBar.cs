/*
 * Shows progress as a row of NGUI cells. SetAmount shows the first amount cells dimmed and resets
 * the count, each AddOne brightens the next cell, and Full turns true once the brightened count
 * reaches the amount.
 */
using UnityEngine;

public class KitchenProgressBar : MonoBehaviour
{
    public bool Full
    {
        get { return this._active >= this._amount;}
    }
    
    [SerializeField]
    private UITable    _table;
    [SerializeField]
    private UISprite   _left;
    [SerializeField]
    private UISprite   _right;

    private int         _active;
    private int         _amount;

    [SerializeField]
    private Color       _progressShine = new Color(1.0f,1.0f,1.0f,1.0f);
    [SerializeField]
    private Color       _progressDark = new Color(0.6f,0.6f,0.6f,1.0f);

    public void SetAmount(int amount)
    {
        if(this._table == null)
            return;
        
        // Every cell is dimmed, and only the first amount of them stay active.
        var childs = this._table.GetChildList();
        for (int i = 0; i < childs.Count; i++)
        {
            var child = childs[i];
            child.GetComponent<UISprite>().color = this._progressDark;
            
            if (i < amount)
            {
                child.gameObject.SetActive(true);
                
                // _right is moved onto each shown cell in turn, so it ends on the last one,
                // mirrored across x from _left's local position. When amount is 0 it is never
                // moved.
                this._right.transform.SetParent(child);
                var position = this._left.transform.localPosition;
                this._right.transform.localPosition = new Vector3(-position.x, position.y, position.z);
                continue;
            }
            child.gameObject.SetActive(false);
        }
        this._table.repositionNow = true;
        this._active = 0;
        this._amount = amount;
    }
    
    [ContextMenu("Execute")]
    public void Reposition()
    {
        // Menu helper that lays out 10 cells, for use from the inspector.
        SetAmount(10);
    }

    public void AddOne()
    {
        // Cells brighten in transform child order, indexed by the number of AddOne calls since the
        // last SetAmount.
        var cell = this._table.transform.GetChild(this._active).gameObject;
        cell.GetComponent<UISprite>().color = this._progressShine;
        this._active++;
    }
}
