/*
 * Sets up and scores the profession-help mini game. OnStartGame loads the level prefab of the
 * round's profession and draws a random mix of this profession's items and other professions'
 * items. InitItemsList then spawns one drag item per name in the grid and shows as already filled
 * every slot whose item is not offered. Drag items call back ItemPlacedCorrect or ItemPlacedWrong.
 * A correct drop checks for a win, which comes once every empty slot is hidden; the profession
 * story then plays before the win screen. Hints take the first tray item that matches a still-open
 * slot and fly it there through DoHint.
 */
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace MiniGames.ProfessionalHelp
{
	public class ProfessionalHelpGame : MiniGame
	{
		/// <summary>
		/// Describes one profession: the prefab resource, the names, the story clip key, and two
		/// item lists read by the same index, so itemNames[i] pairs with itemNamesEng[i].
		/// </summary>
		[Serializable]
		public class LevelData
		{
			public string levelName;
			public string professionName;
			public string ProfessionStory;
			public List<string> itemNames;
			public List<string> itemNamesEng;
		}
	
		/// <summary>
		/// Configures one round: numProfessional indexes levelData, and the two counts set how many
		/// of that profession's items and how many foreign items are offered.
		/// </summary>
		[Serializable]
		public class LevelConfig
		{
			public int numProfessional;
			public int numCorrectItems;
			public int numWrongItems;
		}

		public UIGridWithFlexibleCellSize grid;
		public UIScrollView scrollView;
		public ProfessionalHelpDragDropItem dragDropItem;
		public List<LevelData> levelData;
		public Vector2 maxScrollItemSize = new Vector2(200, 200);
		public List<LevelConfig> levels;

		private List<ProfessionalHelpDragDropItem> itemsList;

		public ProfessionalHelpLevel Level { get; set; }

		#region base

		protected override void OnStartGame()
		{
			AudioManager.StopAllSounds();
			InitScene();
			int numProfessional = levels[CurrentLevel].numProfessional;
			var levelInstaceObject = Instantiate(Resources.Load(levelData[numProfessional].levelName)) as GameObject;
			Level = levelInstaceObject.GetComponent<ProfessionalHelpLevel>();
			int numCorrectItems = levels[CurrentLevel].numCorrectItems;
			int numWrongItems = levels[CurrentLevel].numWrongItems;
			List<string> addList = new List<string>();
			List<string> wrongAddList = new List<string>();
			
			// The pool holds the item names of every other profession, and these are the wrong
			// answers.
			for (int i = 0; i < levelData.Count; i++)
			{
				if (i != numProfessional)
				{
					addList.AddRange(levelData[i].itemNames);
				}
			}
			
			for (int i = 0; i < numWrongItems; i++)
			{
				// Range(int, int) excludes its max, so any entry of addList can be picked;
				// numWrongItems must not exceed the pool size.
				var wrongRandomValue = UnityEngine.Random.Range(0, addList.Count());
				wrongAddList.Add(addList[wrongRandomValue]);
				// Removing the picked entry keeps the same pool entry from being offered twice.
				addList.RemoveAt(wrongRandomValue);
			}

			for (int i = 0; i < numCorrectItems; i++)
			{
				// This is a random insert position among the items already chosen. Range(0, Count)
				// never returns Count, so a correct item is never appended after the last entry.
				// When the list is empty, Range(0, 0) yields 0.
				int randomValue = UnityEngine.Random.Range(0, wrongAddList.Count);
				// The retry loop below runs until it finds a name not yet chosen, so
				// numCorrectItems must not exceed this profession's item count or the loop cannot
				// end.
				var randomitem = Mathf.FloorToInt(UnityEngine.Random.value*levelData[numProfessional].itemNames.Count);
				// while на случай равенства с другими индексами
				while (wrongAddList.Contains(levelData[numProfessional].itemNames[randomitem]))
				{
					randomitem = Mathf.FloorToInt(UnityEngine.Random.value * levelData[numProfessional].itemNames.Count);
				}
				wrongAddList.Insert(randomValue, levelData[numProfessional].itemNames[randomitem]);
			}
			
			// The list order becomes the left-to-right tray order.
			InitItemsList(wrongAddList);
		}

		/// <summary>
		/// Clears the previous round: it destroys the old level and every grid child except the
		/// first, which is kept as the template for new drag items.
		/// </summary>
		private void InitScene()
		{
			if (Level)
			{
				Level.gameObject.SetActive(false);
				Destroy(Level.gameObject);
			}

			var children = grid.GetChildList();

			for (int i = 1; i < children.Count; i++)
			{
				// The immediate destroy removes the children before new ones are added and the
				// grid is repositioned.
				DestroyImmediate(children[i].gameObject);
			}

			dragDropItem = children[0].GetComponent<ProfessionalHelpDragDropItem>();
		}

		protected override void OnTutorialPrepareScreen()
		{
			InitScene();
			// The tutorial always uses the first profession's prefab and three fixed item names.
			var levelInstaceObject = Instantiate(Resources.Load(levelData[0].levelName)) as GameObject;
			Level = levelInstaceObject.GetComponent<ProfessionalHelpLevel>();
			List<string> addList = new List<string>() {"pudel", "shlang", "pistolet"};

			InitItemsList(addList, true);
		}

		private void InitItemsList(List<string> itemNames, bool tutorial = false)
		{
            // itemNamesEng[i] is used for itemNames[i] further down. That holds only when each
            // name occurs exactly once across all of levelData.
            List<string> itemNamesEng=new List<string>();

            // убираем из игры неиспользуемые прогресс-иконки для данной мини-игры
            foreach (var itemName in itemNames)
            {
                foreach (var ld in levelData)
                {
                    for (int i = 0; i < ld.itemNames.Count; i++)
                    {
                        if (ld.itemNames[i] == itemName)
                            itemNamesEng.Add(ld.itemNamesEng[i]);
                    }
                }
            }

            // Slots whose item is not offered start filled, so the win check waits only on offered
            // items.
            foreach (var filledItem in Level.filledItems)
            {
                if (!itemNamesEng.Contains(filledItem.spriteName))
                {
                    filledItem.gameObject.SetActive(true);
                    Level.emptyItems[Level.filledItems.IndexOf(filledItem)].gameObject.SetActive(false);
                }
            }

			itemsList = new List<ProfessionalHelpDragDropItem>();
			for (int i = 0; i < itemNames.Count; i++)
			{
				var dragDropItem = Instantiate(this.dragDropItem);
				dragDropItem.transform.SetParent(grid.transform);
				dragDropItem.transform.localScale = Vector3.one;
				dragDropItem.gameObject.SetActive(true);
				itemsList.Add(dragDropItem);

				var filledItemNumber = -1;
				for (int j = 0; j < Level.filledItems.Count; j++)
				{
					if (Level.filledItems[j].mainTexture.name == itemNamesEng[i])
					{
						filledItemNumber = j;
						break;
					}
				}

				if (filledItemNumber > -1)
				{
					dragDropItem.Init(this, Level.filledItems[filledItemNumber].mainTexture.name, maxScrollItemSize, tutorial);
				}
				else
				{
					dragDropItem.Init(this, itemNamesEng[i], maxScrollItemSize, tutorial);
				}
			}
			
			// After the template is destroyed, the first spawned copy becomes grid child 0, and
			// the next InitScene keeps it as the template.
			DestroyImmediate(this.dragDropItem.gameObject);	
			StartCoroutine(WaitAndUpdate());			
		}

		protected override CoreData.eMiniGame ActiveMiniGame => CoreData.eMiniGame.PROFESSIONAL_HELP;
	
		/// <summary>
		/// The grid is placed at once, without spring motion. After a physics step the scroll view
		/// is reset, so it measures the new layout.
		/// </summary>
		IEnumerator WaitAndUpdate()
		{
			grid.animateSmoothly = false;
			grid.Reposition();
			grid.animateSmoothly = true;	
			
			yield return new WaitForFixedUpdate();
			scrollView.ResetPosition();
		}
		
		void OnDestroy()
		{
			// Disposes hint and win subscriptions so no callback reaches a destroyed game.
			_subscriptions.Clear();
		}

		public void ItemPlacedCorrect(ProfessionalHelpDragDropItem item)
		{
			ResetTimer();
			ResetMistakes();
			
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONAL_HELP_CORRECT);
			CheckWin(showCorrectMove:true);
		}

		/// <summary>
		/// Never wins during the tutorial. Outside it, the game is won when every empty slot is
		/// inactive; otherwise a correct drop may prompt ShowCorrectMove.
		/// </summary>
		void CheckWin(bool showCorrectMove)
		{
			if (Tutorial.IsActive)
			{
				return;
			}

			bool win = Level.emptyItems.All(emptyItem => !emptyItem.gameObject.activeSelf);

			if (win)
			{
				Win();
			}
			else
			{
				if (showCorrectMove)
				{
					ShowCorrectMove();
				}
			}
		}

		public void ItemPlacedWrong(ProfessionalHelpDragDropItem item)
		{
			MakeMistake();			
		}

		/// <summary>
		/// Returns the first grid child whose GameObject name equals the sprite name of an active
		/// empty slot. Slots are taken in emptyItems order, and Init names each item after its
		/// sprite. The result is null when nothing matches.
		/// </summary>
		ProfessionalHelpDragDropItem RightItem
		{
			get
			{
				var children = grid.GetChildList();

				return Level.emptyItems.Where(item => item.gameObject.activeSelf)
					.SelectMany(item => children, (item, child) => new {item, child})
					.Where(a => a.child.name == a.item.spriteName)
					.Select(a => a.child.GetComponent<ProfessionalHelpDragDropItem>())
					.FirstOrDefault();
			}
		}

		protected override void OnApplyHint()
		{
			// The subscription lives in _subscriptions, which OnDestroy clears.
			DoHint().Subscribe().AddTo(_subscriptions);
		}

		protected override void OnUpdate()
		{
		}

		protected override void OnDenyHint()
		{
		}

		public IObservable<Unit> DoHint()
		{
			// RightItem is evaluated on the main thread when this is subscribed. If it is null,
			// the observable just completes after a CheckWin that shows no hint. Otherwise the
			// item flies for 0.5 s, and Switch flattens the inner observable.
			return Observable.Start(() => RightItem, Scheduler.MainThread)
				.Select(x =>
				{
					if (x == null)
					{
						return Observable.Empty<Unit>().DoOnCompleted(() => CheckWin(false));
					}

					return x.MoveToDestination(0.5f).DoOnSubscribe(() =>
					                                               {
						                                               // The voice key is built from the item's sprite name
						                                               // at the moment the move is subscribed.
						                                               var pathToSound = string.Format("Proffesions.Items.{0}", RightItem.mTexture.spriteName);
						                                               AudioManager.PlaySound(pathToSound);
					                                               });
				}).Switch();
		}

		#endregion

		private void Win()
		{
			PauseHintTimer(true);
			// All empty slots share one parent, so hiding that parent hides them all.
			Level.emptyItems[0].transform.parent.gameObject.SetActive(false);

			// The true argument also collects inactive children, so every filled piece is switched
			// on.
			var filledObjects = Level.filledItems[0].transform.parent.GetComponentsInChildren<Transform>(true);
			foreach (var filledObject in filledObjects)
			{
				filledObject.gameObject.SetActive(true);
			}
			
			var p = levels[CurrentLevel].numProfessional;
			AudioManager.StopTelvavelVoice();
			var professionClip = levelData[p].ProfessionStory;
			// The win sound and the win screen come only after the profession story clip
			// completes.
			PlayClip(professionClip).DoOnCompleted(() =>
			                                       {
				                                       AudioManager.PlaySound(AudioManager.eSound.PROFESSIONAL_HELP_WIN);
				                                       ShowWin();
			                                       }).Subscribe().AddTo(_subscriptions);
		}
	}
}
