/*
 * Holds a level's two parallel slot lists, with each empty slot matched by index to its filled
 * counterpart.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProfessionalHelpLevel : MonoBehaviour
{
    public List<UISprite> emptyItems;
    public List<UISprite> filledItems;
}
