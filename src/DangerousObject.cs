/*
 * Component holding one Inspector-assignable reference to a ProtectorObject.
 */
using UnityEngine;
using DG.Tweening;

public class DangerousObject : MonoBehaviour
{
    public ProtectorObject protector;
}
