/*
 * Keeps the level list and gathers the scene's KitchenItem components once, from the objects
 * nested under itemsContainer.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenLevelManager : MonoBehaviour
{
    public enum eHero
    {
        SASHA,
        MASHA,
        CAT
    }
    public List<KitchenLevelData> levels;
    public GameObject itemsContainer;
    public List<KitchenItem> kitchenItems;
    
    public List<KitchenItem> GetKitchenItems()
    {
        // The list is filled only while it is empty, so later calls return the same cached list.
        // The search goes exactly two levels deep: the container's children are slots and their
        // children are items. Children without a KitchenItem are skipped.
        if(kitchenItems.Count == 0)
        {
            foreach(Transform pos in itemsContainer.transform)
            {
                foreach(Transform item in pos)
                {
                    var component = item.GetComponent<KitchenItem>();
                    if(component != null)
                    {
                        kitchenItems.Add(component);
                    }
                }
            }
        }
        return kitchenItems;
    }
}
