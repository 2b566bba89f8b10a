/*
 * Tags a collider as a drop zone; IsKid picks character over trash handling.
 */
using UnityEngine;

public class DragArea : MonoBehaviour
{
    public bool IsKid;
}
