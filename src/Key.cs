/*
 * Writes the inspector-set Number into its label once, at Start.
 */
using UnityEngine;

public class Key : MonoBehaviour
{
    public int Number;
    public UILabel _label;

    public void Start()
    {
        _label.text = Number.ToString();
    }
}
