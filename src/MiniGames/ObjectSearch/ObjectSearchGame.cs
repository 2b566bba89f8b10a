/*
 * Runs a hidden-object search mini-game: it loads a level scene, fills the quest panel with icons
 * for randomly chosen target items, and reacts to clicks on those items and on dangerous objects.
 * Init picks the scene and icons. The level's click streams feed OnObjectClicked and
 * OnDangerousClicked. An item counts as found when its name contains the sprite name of an active
 * icon; found icons are hidden, and the game is won once no icon is active. Subscriptions go into
 * the inherited _subscriptions bag, and click handlers also go into _clickHandlers so they can be
 * dropped on a win without cancelling pending effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Observable = UniRx.Observable;

namespace MiniGames.ObjectSearch
{
	public class ObjectSearchGame : MiniGame
	{
		public List<UISprite> itemIcons;
		public List<ObjectSearchLevel> levelScene;
		public ObjectSearchLevelData levelData;
		public ParticleSystem particleFindItem;
		public List<RotateAroundObject> streetPeople = new List<RotateAroundObject>();
		public TweenPosition questContainer;

		public UITable _panelTable;
		private IObjectSearchHighlighter _highlighter;
		/// <summary>
		/// Holds only the level's click subscriptions, so clearing it stops input while delayed
		/// effects kept in _subscriptions keep running.
		/// </summary>
		private CompositeDisposable _clickHandlers = new CompositeDisposable();
		private ObjectSearchLevel _currentLevel;

		private List<GameObject> Items
		{
			get { return _currentLevel.items; }
		}

		public void MoveStreetPeople(bool move)
		{
			foreach (var item in streetPeople)
				item.enabled = move;
		}

		private void Awake()
		{
			_highlighter = GetComponent<IObjectSearchHighlighter>();
		}

		/// <summary>
		/// Used by the tutorial: it finds the target item for each active icon by case-insensitive
		/// name match and plays its found effect, but leaves the icon itself shown.
		/// </summary>
		public void TakeItem()
		{
			foreach (var itemSprite in itemIcons)
			{
				if (itemSprite.gameObject.activeSelf)
				{
					foreach (var item in Items)
					{
						if (item.name.Equals(itemSprite.spriteName,
							StringComparison.CurrentCultureIgnoreCase))
						{
							RightClick(item);
							HideQuest();
						}
					}
				}
			}
		}

		private void Init(int levelComplexity)
		{
			// Scenes come in groups of three per ten complexity values. For levelComplexity 14:
			// (14 - 4) / 10 = 1, then 1 * 3 + Random.Range(0, 3) gives scene 3, 4 or 5.
			var sceneNum = (levelComplexity - levelComplexity % 10) / 10;
			sceneNum = sceneNum * 3 + UnityEngine.Random.Range(0, 3);

			if (_currentLevel != null)
			{
				Destroy(_currentLevel.gameObject);
			}

			_currentLevel = Instantiate(levelScene[sceneNum]);
			_currentLevel.gameObject.SetActive(true);

			// Each subscription goes into both bags: _subscriptions is cleared when a game starts,
			// and _clickHandlers is cleared on a win.
			_currentLevel.Clicked.
				Subscribe(OnObjectClicked).
				AddTo(_subscriptions).
				AddTo(_clickHandlers);

			_currentLevel.DangerousClicked
				.Subscribe(OnDangerousClicked)
				.AddTo(_subscriptions)
				.AddTo(_clickHandlers);

			// numItems must not exceed the number of icons or the number of listed item names.
			int numItems = levelData.levels[levelComplexity].items.Count;
			var items = levelData.levels[levelComplexity]
				.items
				.Select(index => levelData.items[index])
				.ToList();

			for (int i = 0; i < numItems; i++)
			{
				var icon = itemIcons[i];
				icon.gameObject.SetActive(true);
				// Each icon takes a random remaining name, and that name is then removed from the
				// pool, so the icons show different names.
				icon.spriteName = items[UnityEngine.Random.Range(0, items.Count)];
				icon.MakePixelPerfect();
				items.Remove(icon.spriteName);
			}

			// Icons left over from a larger earlier level are hidden.
			for (int i = numItems; i < itemIcons.Count; i++)
			{
				itemIcons[i].gameObject.SetActive(false);
			}

			// Makes the NGUI table lay out the icons again after their visibility changed.
			_panelTable.repositionNow = true;
		}

		protected override void OnTutorialPrepareScreen()
		{
			Init(0);
			questContainer.gameObject.SetActive(false);
			MoveStreetPeople(true);
		}

		/// <summary>
		/// Starts from an empty subscription bag and wraps the active level number around the
		/// configured level count.
		/// </summary>
		protected override void OnStartGame()
		{
			AudioManager.StopAllSounds();
			_subscriptions.Clear();
			Init(CoreData.nActiveLevel % levelData.levels.Count);
			ShowQuest();
			MoveStreetPeople(true);
		}

		protected override CoreData.eMiniGame ActiveMiniGame
		{
			// global:: is needed because the CoreData property below hides the type name.
			get { return global::CoreData.eMiniGame.OBJECT_SEARCH; }
		}

		private void OnDangerousClicked(DangerousObject dangerous)
		{
			AnimateItemClick(dangerous.protector.transform);
			PlaySearchSoundByName(ObjectName(dangerous.protector.gameObject));
			ReadVerse(dangerous);
		}

		/// <summary>
		/// Lowercases the name and strips "_renderer", so a renderer child uses the same sound name
		/// as its object.
		/// </summary>
		private string ObjectName(GameObject clickObject)
		{
			var name = clickObject.name.ToLowerInvariant();
			if (name.Contains("_renderer"))
			{
				name = name.Replace("_renderer", string.Empty);
			}

			return name;
		}

		private void OnObjectClicked(GameObject clickObject)
		{
			var name = ObjectName(clickObject);
			AnimateItemClick(clickObject.transform);
			PlaySearchSoundByName(name);

			// A correct click resets the mistake count and the timer. The win waits 0.5 s so the
			// found effect can show, and clicks are cut off during that wait.
			if (FindItem(clickObject))
			{
				ResetMistakes();
				ResetTimer();
				RightClick(clickObject);

				if (CheckWin())
				{
					_clickHandlers.Clear();
					Observable.Empty<Unit>()
						.Delay(TimeSpan.FromSeconds(0.5f))
						.DoOnCompleted(Win)
						.Subscribe()
						.AddTo(_subscriptions);
				}
				else
				{
					ShowCorrectMove();
				}
			}
			else
			{
				MakeMistake();
			}
		}

		protected override void OnApplyHint()
		{
			DoHint();
		}

		protected override void OnUpdate()
		{
		}

		protected override void OnDenyHint()
		{
		}

		private void RightClick(GameObject item)
		{
			var particle = Instantiate(particleFindItem);
			var renderer = item.GetComponent<Renderer>();
			// Falls back to the BoxCollider bounds when the item has no Renderer. The bounds are
			// read before the item is deactivated.
			var bounds = renderer == null ? item.GetComponent<BoxCollider>().bounds : renderer.bounds;
			item.SetActive(false);
			// Places the burst slightly above the item's centre and moves it toward the camera
			// side by the item's depth.
			particle.transform.position = bounds.center + Vector3.up*0.05f + Vector3.back*bounds.size.z;
			particle.gameObject.SetActive(true);

			PlaySearchSoundByName("Search_right");
			PlaySearchSoundByName("Search_Konfeti_End");

			particle.Play();

			// The particle object is destroyed after one lifetime. Finally also runs if the
			// subscription is disposed early, and the Unity null check skips it if it is already
			// gone.
			Observable.Empty<Unit>()
				.Delay(TimeSpan.FromSeconds(particle.startLifetime))
				.Finally(() =>
					{
						if (particle)
						{
							Destroy(particle.gameObject);
						}
					}
				)
				.Subscribe().
				AddTo(_subscriptions);
		}

		public static void PlaySearchSoundByName(string soundName)
		{
			// Tries the exact clip name first, then the name with "_1" or "_2" added at random. If
			// neither exists, nothing plays.
			var index = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.SEARCH_CLICK_ON_OBJECT, soundName);
			if (index == -1)
			{
				var randomNum = UnityEngine.Random.Range(1, 3);
				index = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.SEARCH_CLICK_ON_OBJECT, soundName + "_" + randomNum);
			}
			if (index != -1)
			{
				AudioManager.PlaySound(AudioManager.eSound.SEARCH_CLICK_ON_OBJECT, index, false);
			}
		}

		private void AnimateItemClick(Transform itemTransform, int numLoops = 1)
		{
			var slider = itemTransform.GetComponent<AnimationSlider>();

			// An AnimationSlider takes precedence; otherwise the object's default Animation clip
			// is played.
			if (slider != null)
			{
				slider.PlayNext();
				return;
			}

			var animation = itemTransform.GetComponent<UnityEngine.Animation>();
			if (animation)
			{
				animation.Play(animation.clip.name);
			}
		}

		private bool FindItem(GameObject item)
		{
			bool result = false;
			foreach (var itemSprite in itemIcons)
			{
				// Uses a substring match, so one click can clear several icons whose names all
				// occur in the object name.
				if (itemSprite.gameObject.activeSelf && item.name.Contains(itemSprite.spriteName))
				{
					itemSprite.gameObject.SetActive(false);
					result = true;
				}
			}
			return result;
		}

		private bool CheckWin()
		{
			return !itemIcons.Any(x => x.gameObject.activeSelf);
		}

		/// <summary>
		/// Highlights only the first matching item of the first active icon, then returns.
		/// </summary>
		public void DoHint()
		{
			foreach (var itemSprite in itemIcons)
			{
				if (itemSprite.gameObject.activeSelf)
				{
					foreach (var item in Items)
					{
						if (item.name.Contains(itemSprite.spriteName))
						{
							PlaySearchSoundByName("Search_podskazka");
							Hightlight(item);
							return;
						}
					}
				}
			}
		}

		private void Hightlight(GameObject target)
		{
			_highlighter.Highlight(target).Subscribe().AddTo(_subscriptions);
		}

		private void Win()
		{
			PlaySearchSoundByName("Search_Win_1");
			HideQuest();
			ShowWin();
		}

		public void ShowQuest()
		{
			questContainer.gameObject.SetActive(true);
			questContainer.ResetToBeginning();
			questContainer.PlayForward();
		}

		public void HideQuest()
		{
			questContainer.PlayReverse();
		}

		private CoreData CoreData
		{
			get { return global::CoreData.Instance; }
		}

		/// <summary>
		/// Only the two listed protector names have a verse; any other dangerous click gets just
		/// the animation and sound.
		/// </summary>
		private void ReadVerse(DangerousObject dangerous)
		{
			ResetTimer();

			int verseNum = -1;
			switch (dangerous.protector.name)
			{
				case "hatch_renderer":
					verseNum = 0;
					break;
				case "electric_box_door":
					verseNum = 1;
					break;
			}

			if (verseNum < 0)
				return;

			PauseHintTimer(true);

			// Removes the BoxColliders of both the dangerous object and its protector, so they no
			// longer catch pointer raycasts.
			var colliders = dangerous.GetComponentsInChildren<BoxCollider>()
				.Concat(dangerous.protector.GetComponentsInChildren<BoxCollider>());

			foreach (var collider in colliders)
			{
				Destroy(collider);
			}

			var clip = LocalizationKeys.Search.DangerousObjects[verseNum];
			// The hint timer stays paused until the voice clip completes.
			PlayClip(clip)
				.DoOnCompleted(() => PauseHintTimer(false))
				.Subscribe()
				.AddTo(_subscriptions);

		}
	}
}
