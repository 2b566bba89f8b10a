/*
 * A UITable variant that puts each child on a fixed anchor transform instead of a computed grid.
 * Only the first eight children are active, one per anchor. The rest of Reposition follows the
 * base flow: initialise, lay out, keep within the panel, then raise onReposition, which
 * Refrigerator uses to refresh its highlighted item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace MiniGames.Kitchen
{
	public class KitchenUITable : UITable
	{
		public const int countVisible = 8;
		public List<Transform> anchor;
		public Camera uiCamera;

		public override void Reposition ()
		{
			if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this)) Init();
			mReposition = false;
            
			if (this.transform.childCount > 0)
			{
				// A child without a KitchenDragDropItem yields null here. The loop below logs it
				// and stops laying out at that point.
				var children = this.transform.Cast<Transform>().Select(x => x.GetComponent<KitchenDragDropItem>()).ToList();
                RepositionVariableSize(children);
            }
			if (this.keepWithinPanel && this.mPanel != null)
			{
				this.mPanel.ConstrainTargetToBounds(this.transform, true);
				var sv = this.mPanel.GetComponent<UIScrollView>();
				if (sv != null) sv.UpdateScrollbars(true);
			}
			if (this.onReposition != null) this.onReposition();
		}

		protected void RepositionVariableSize(List<KitchenDragDropItem> children)
		{
			if(!children.Any()) return;
			
			// Layout is skipped when every anchor already has a child at exactly its world
			// position.
			if(this.anchor.All(position => children.Any(x => x.transform.position == position.position)))
				return;

			for (int i = 0, imax = children.Count; i < imax; ++i)
			{
				var item = children.ElementAtOrDefault(i);
				if(!item)
				{
					Debug.LogErrorFormat("Incorrect Item, no Item at: {0}", i);
					return;
				}

				// anchor must hold at least as many entries as there are visible children, up to
				// 8. SetSiblingIndex keeps transform order in line with the anchor order, and
				// AnchorNumber records the slot.
				if(i < countVisible)
				{
					item.gameObject.SetActive(true);
					item.transform.position = this.anchor[i].position;
					item.AnchorNumber = i;
					item.transform.SetSiblingIndex(i);
				}
				else 
				{
					item.gameObject.SetActive(false);
				}
			}
		}
	}
}
