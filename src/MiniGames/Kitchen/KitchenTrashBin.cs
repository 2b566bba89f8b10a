/*
 * Stores copies of dropped items in fixed slots. FreePosition picks the first empty slot, or a
 * random one when all are taken, and Clear empties every slot.
 */
using System.Linq;
using UnityEngine;

namespace MiniGames.Kitchen
{
	public class KitchenTrashBin : MonoBehaviour
	{
		[SerializeField]
		private Transform[] _possiblePositions;

        public void Add(KitchenDragDropItem dragDropItem, Transform target)
		{
			// Only a clone is placed here, so the dragged original is left untouched.
			var instance = Instantiate(dragDropItem);
			
			// Setting worldPositionStays to false and zeroing the local position centres the copy
			// on its slot.
			instance.transform.SetParent(target, false);
			instance.transform.localPosition = Vector3.zero;
		}

		public Transform FreePosition
		{
			get
			{
				var pos = this._possiblePositions.FirstOrDefault(x => x.childCount == 0);
				if(pos != null)
				{
					return pos;
				}
				// When every slot is occupied, a random one is reused, so copies can stack in one
				// slot.
				return this._possiblePositions.Random();
			}
		}

        public void Clear()
        {
            foreach(var item in _possiblePositions)
            {
                NGUITools.DestroyChildren(item);
            }
		}
	}
}
