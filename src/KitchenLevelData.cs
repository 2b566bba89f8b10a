/*
 * Holds one level's quest settings (hero, counts and which item categories count as quest items)
 * and builds the ordered item list for that level. ActiveQuest has two paths. When SpecificItems
 * is set, it puts those items first. Otherwise it flags each item's IsQuest by category, builds a
 * shuffled head of up to capacity items with a set share of quest items, and appends the rest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KitchenLevelData: MonoBehaviour
{
    public KitchenLevelManager.eHero hero;
    public bool orderIsImportent;
	public List<KitchenItem> SpecificItems = new List<KitchenItem>();
	public int edibleInQuest;
	public int noEdibleInQuest;
	public bool noEdibleQuest;
	public bool toyQuest;
	public bool productQuest;
	public bool fruitQuest;
    public bool vegetableQuest;
	public bool berryQuest;
	public bool drinkQuest;
	public bool sweetnessQuest;
	public bool meatQuest;
	public bool dairy;
    public string quest;

	/// <summary>
	/// The first capacity entries of the result form the shuffled selection and all later entries
	/// follow them. Every item in before appears in the result, minus duplicates, since Except
	/// drops those.
	/// </summary>
	public List<KitchenItem> ActiveQuest(List<KitchenItem> before, int capacity = 8)
	{
		if(SpecificItems.Any())
		{
            // This path returns without touching any IsQuest flag, so the flags keep whatever
            // values they had before the call. Specific items keep their listed order ahead of the
            // others.
            var others = before.Except(SpecificItems);
            return SpecificItems.Concat(others).ToList();
		}

		// Clearing every flag first means only the categories enabled on this level are marked,
		// not ones left from an earlier call.
		foreach(var item in before)
		{
			item.IsQuest = false;
		}

		foreach(var item in before)
		{
			// An item stays non-quest when its type's flag is off. The counts edibleInQuest and
			// noEdibleInQuest play no part in flagging.
			switch(item.type)
			{
                case KitchenItem.eType.BERRY:
                    if(berryQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.DRINK:
                    if(drinkQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.FRUIT:
                    if(fruitQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.MEAT:
                    if(meatQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.NO_EATABLE:
                    if(noEdibleQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.PRODUCT:
                    if(productQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.SWEETNESS:
                    if(sweetnessQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.TOY:
                    if(toyQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.VEGETABLE:
                    if(vegetableQuest)
                    {
                        item.IsQuest = true;
                    }
                    break;
                case KitchenItem.eType.DAIRY:
                    if(dairy)
                    {
                        item.IsQuest = true;
                    }
                    break;
            }
		}

        var questable = before.Where(x => x.IsQuest).Shuffle().ToArray();
        var another = before.Except(questable).Shuffle().ToArray();
        // The number of quest items in the head is half the combined count, rounded up and capped
        // by capacity. For example, edibleInQuest 3 and noEdibleInQuest 2 give ceil(5 / 2.0) = 3,
        // and min(3, 8) = 3.
        var questLength = Mathf.Min(Mathf.CeilToInt((this.edibleInQuest + this.noEdibleInQuest)/2.0f), capacity);
		
		var questables = questable.Take(questLength).ToArray();

        // When there are too few non-quest items to fill the slots, extra quest items fill the
        // gap, e.g. capacity 8 with 5 others takes 3 quest items; the other quest items follow.
        if(another.Length < capacity - questLength)
        {
			return another.Concat(questable.Take(capacity - another.Length)).Shuffle().Concat(questable.Skip(capacity - another.Length)).ToList();
        }
        // With enough non-quest items, the head is questLength quest items plus others up to
        // capacity, shuffled together. For example, 3 quest items plus 5 others fill 8 slots.
        var randomy = questables.Concat(another.Take(capacity - questables.Length)).Shuffle().ToArray();
		// Unchosen items, quest ones included, follow in their original order from before.
		var result = randomy.Concat(before.Except(randomy)).ToList();
        return result;
	}
}
