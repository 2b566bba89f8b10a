/*
 * Reuses UnlockMinigamesWindow unchanged under its own type name.
 */
using UnityEngine;

public class BuyMinigamesWindow : UnlockMinigamesWindow
{
}
