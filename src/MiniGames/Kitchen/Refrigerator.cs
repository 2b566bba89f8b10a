/*
 * Manages the fridge's draggable items. Init rebuilds it from the first eight entries of an item
 * list, and Kill removes an eaten item and adds one refill, so the count stays the same. After
 * each table layout, UpdateRandom picks a visible quest item and publishes it through
 * RandomQuestItem. _lastKilledItem records eaten items so quest refills avoid repeats until each
 * quest item has been eaten. Init must come before Kill, because refills draw from the list that
 * Init stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.Kitchen
{
	public class Refrigerator : MonoBehaviour
	{
		/// <summary>
		/// Subscribers are told whenever the highlighted quest item changes.
		/// </summary>
		public ReactiveProperty<KitchenDragDropItem> RandomQuestItem = new ReactiveProperty<KitchenDragDropItem>();
		public int Capacity { get { return _capacity; } }
		
		[SerializeField]
		private GameObject      _prefab;
		[SerializeField]
		private KitchenUITable  _table;
		[SerializeField]
		private int             _capacity = 8;

		private IList<KitchenDragDropItem> _items = new List<KitchenDragDropItem>();
		private List<KitchenItem> _lastKilledItem = new List<KitchenItem>();

		private IList<KitchenItem> _allItems;
		
		private void Start()
		{
			// The handler is added here and removed in OnDestroy, so the table holds no callback
			// into a destroyed fridge.
			_table.onReposition += UpdateRandom;
		}
		
		private void OnDestroy()
		{
			_table.onReposition -= UpdateRandom;
		}

		/// <summary>
		/// Changes the highlighted quest item only when there is none or the current one became
		/// hidden or left the fridge; only items still in the fridge are picked.
		/// </summary>
		private void UpdateRandom()
		{
			var children = _table.GetChildList().Select(x => x.GetComponent<KitchenDragDropItem>()).Where(x => x.gameObject.activeInHierarchy && x.Item.IsQuest && _items.Contains(x));
            var questable = children.Random();
			if(questable != null)
			{
				if(RandomQuestItem.Value == null || !RandomQuestItem.Value.gameObject.activeInHierarchy || !_items.Contains(RandomQuestItem.Value))
				{
                    RandomQuestItem.Value = questable;
                }
			}
		}

		public void Clear()
		{
			_lastKilledItem.Clear();
			NGUITools.DestroyChildren(_table.transform);
			_items.Clear();
		}
		
		public void Init(IList<KitchenItem> allItems)
		{
			Clear();
			RandomQuestItem.Value = null;
			_allItems = allItems;
			// allItems needs at least eight entries. Order decides what is shown, so for a list
			// from KitchenLevelData.ActiveQuest, its chosen head fills the fridge.
			for(var i = 0; i < KitchenUITable.countVisible; i++)
			{
				var item = allItems[i];
				AddDraggable(item);
			}
			_table.repositionNow = true;
		}

		void AddDraggable(KitchenItem item)
		{
            var draggable = Instantiate(this._prefab);
			
			draggable.transform.SetParent(this._table.transform, false);
			
			var dragDropItem = draggable.GetComponent<KitchenDragDropItem>();
			
			dragDropItem.Item = item;
			dragDropItem.icon.depth = 6;
			dragDropItem.Table = this._table;
			
			this._items.Add(dragDropItem);
		}

		public KitchenDragDropItem ByItem(KitchenItem item)
		{
			// Returns null when no draggable in the fridge wraps the item.
			return this._items.FirstOrDefault(x => x.Item == item);
		}
		
		public void Kill(KitchenItem item)
		{
			var dragDropItem = ByItem(item);

			// An item not in the fridge is ignored, with no refill and no record.
			if(!dragDropItem)
			{
				return;
			}
			_items.Remove(dragDropItem);
			_lastKilledItem.Add(item);
			NGUITools.Destroy(dragDropItem.gameObject);
			
			this.CheckQuestItemAvalablity();
			// Setting repositionNow triggers a new layout, which raises onReposition and so
			// UpdateRandom.
			this._table.repositionNow = true;
		}

        private void CheckQuestItemAvalablity()
        {
			// While a quest item is still shown, the refill is a non-quest item not already in the
			// fridge, or, when every one is shown, a quest item not shown nor eaten yet.
			if(_items.Any(x => x.Item.IsQuest))
			{
                var notShown = _allItems.Except(_items.Select(x => x.Item));
                var newItem = notShown.Where(x => !x.IsQuest).Random() ?? notShown.Except(_lastKilledItem).Random();
				AddDraggable(newItem);
			}
			else
			{
				// No quest item is left in the fridge, so the refill is a quest item that has not
				// been eaten yet.
				var rest = this._allItems.Where(x => x.IsQuest).Except(_lastKilledItem).ToArray();
				if(!rest.Any())
				{
					// Once every quest item has been eaten, the cycle restarts and excludes only
					// the most recent one. For example, with quest items A and B eaten in that
					// order, the refill is A.
					rest = this._allItems.Where(x => x.IsQuest).Except(new []{_lastKilledItem.Last()}).ToArray();
					_lastKilledItem.Clear();
				}
				var newItem = rest.Random();
				AddDraggable(newItem);
			}
		}
	}
}
