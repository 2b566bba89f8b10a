/*
 * Runs a dress-for-the-weather mini-game: each level names a weather type and a target outfit, and
 * the player drags clothes from a scrolling grid onto a character. Init loads the background and
 * builds the grid, OnStartGame sets the target outfit, and CharacterClothesUpdates scores each
 * outfit change. The score also decays in OnUpdate while the player does nothing. Hints and the
 * street button both compare the worn clothes against TargetItems; the street button shows a win
 * or loss scene. Rx subscriptions gather in _subscriptions, and the IsAlive flag gates input
 * during voice lines, hint animations and the final scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using DG.Tweening;
using UnityEngine;

namespace MiniGames.Weather
{
	public class WeatherGame : MiniGame
	{
		/// <summary>
		/// Floor for the idle decay in OnUpdate.
		/// </summary>
		private const int MIN_EMOTION = -5;
		/// <summary>
		/// Seconds without a clothing change before the emotion score drops by one.
		/// </summary>
		private const int EMOTION_DECREASE_TIME = 10;
		
		public List<WeatherClothesPack> clothesPacks;
		public ClothesDragDropItem clothesItemUI;
		public UIGrid itemsContainer;
		public WeatherCharacter character;
		public WeatherCharacter previewCharacter;
		public WeatherFinalScene weatherFinalScene;
		public LevelManagerWeather levelManager;
		public UIDragDropRoot dragDropRoot;
		public UITexture weather;
		/// <summary>
		/// Grows in Init with one clone of clothesItemUI per item name that is still missing;
		/// ByName looks items up here.
		/// </summary>
		public List<ClothesDragDropItem> uiItems;

		public GameObject[] hideInTutorial;
		public UIScrollView ScrollView;
		public Transform showLoupe;

		[SerializeField, Header("Hint animation params")]
		private float _hintFlyTime = 1f;

		[SerializeField] private int _springStrength = 8;

		public enum eClothesType
		{
			HEAD,
			BODY,
			BODY_OUTERWEAR,
			LEGS,
			FOOTS,
			ACCESSORY,
			SOCKS
		}

		/// <summary>
		/// PutOn passes 1000 to SetEmotion for a wrong item, the same value as STRANGE.
		/// </summary>
		public enum eFeeling
		{
			HOT = -1,
			GOOD = 0,
			COLD = 1,
			STRANGE = 1000,
		}
		
		public enum eClothesSex
		{
			MEN,
			WOMEN,
			UNISEX
		}
		
		public enum eWeatherType
		{
			SUMMER_SUNSHINING,
			SUMMER_LITTLE_RAIN, 
			SUMMER_WINDY,
			SPRIN_WINDY,
			SPRIN_WARM,
			AUTUMN_RAIN,
			AUTUMN_WARM,
			WINTER_COLD,
			WINTER_SUNSHINING
		}

		/// <summary>
		/// Net score of worn items: correct ones minus incorrect ones, lowered over time by
		/// OnUpdate.
		/// </summary>
		private int currentEmotion = 0;
		private float lastClothesUpdateTime = 0;
		private float gameTime = 0;
		
		[Serializable]
		public class WeatherClothesPack
		{
			public int temperature;
			public string name;
			public eWeatherType weatherType;
			public string[] itemNames;
		}

		/// <summary>
		/// Collects the distinct slots of the items that are in TargetItems (or, with rightSlots
		/// false, not in it), in first-seen order; TargetItems must already be set.
		/// </summary>
		private List<eClothesType> GetSlots(ClothesItemWeatherMiniGame[] items, WeatherClothesPack pack, 
			bool rightSlots)
		{
			List<eClothesType> result = new List<eClothesType>();
			
			foreach (var item in items)
			{
				if (rightSlots)
				{
					if (IsCorrectItem(item))
					{
						foreach (var itemSlot in item.slots)
						{
							if (!result.Contains(itemSlot))
							{
								result.Add(itemSlot);
							}
						}
					}
				}
				else
				{
					if (!IsCorrectItem(item))
					{
						foreach (var itemSlot in item.slots)
						{
							if (!result.Contains(itemSlot))
							{
								result.Add(itemSlot);
							}
						}
					}
				}
				
			}

			return result;
		}

		private bool _isAlive = false;
		public bool IsAlive
		{
			get { return _isAlive; }
			// Switching this flag turns the scroll view and every grid item on or off and cancels
			// any drag in progress, so nothing stays half-dragged while input is blocked.
			private set
			{
				_isAlive = value;

				ScrollView.enabled = _isAlive;

				foreach (var item in uiItems)
				{
					item.interactable = value;
					item.StopDragging(null);
				}
			}
		}
		
		public WeatherClothesPack currentWeatherClothesPack { get; private set; }
		
		protected override void OnTutorialStarted() { }

		public WeatherClothesPack GetClothesPackForWetheType(eWeatherType type)
		{
			// Only four weather types have their own pack, at indexes 0 to 3, so clothesPacks
			// needs at least four entries; every other type falls back to pack 0.
			switch (type)
			{
				case eWeatherType.SUMMER_SUNSHINING:
					return clothesPacks[0];
				case eWeatherType.SPRIN_WINDY:
					return clothesPacks[1];
				case eWeatherType.AUTUMN_RAIN:
					return clothesPacks[2];
				case eWeatherType.WINTER_COLD:
					return clothesPacks[3];
				default:
					return clothesPacks[0];
			}
		}

		/// <summary>
		/// TargetItems and IsBoy must be set before this runs, because GetSlots and the skirt check
		/// read them.
		/// </summary>
		public void Init(LevelWeather levelData)
		{
			currentEmotion = 0;
			lastClothesUpdateTime = 0;

			switch (levelData.weatherType)
			{
					case eWeatherType.SUMMER_SUNSHINING:
						weather.mainTexture = Resources.Load("back_3_1") as Texture;
						break;
					case eWeatherType.SUMMER_LITTLE_RAIN:
						weather.mainTexture = Resources.Load("back_3_1") as Texture;
						break;
					case eWeatherType.SUMMER_WINDY:
						weather.mainTexture = Resources.Load("back_3_1") as Texture;
						break;
					case eWeatherType.SPRIN_WINDY:
						weather.mainTexture = Resources.Load("back_2_1") as Texture;
						break;
					case eWeatherType.SPRIN_WARM:
						weather.mainTexture = Resources.Load("back_2_1") as Texture;
						break;
					case eWeatherType.AUTUMN_RAIN:
						weather.mainTexture = Resources.Load("back_4_1") as Texture;
						break;
					case eWeatherType.AUTUMN_WARM:
						weather.mainTexture = Resources.Load("back_4_1") as Texture;
						break;
					case eWeatherType.WINTER_COLD:
						weather.mainTexture = Resources.Load("back_1_1") as Texture;
						break;
					case eWeatherType.WINTER_SUNSHINING:
						weather.mainTexture = Resources.Load("back_1_1") as Texture;
						break;
					default:
						weather.mainTexture = Resources.Load("back_2_1") as Texture;
						break;
			}
			
			currentWeatherClothesPack = GetClothesPackForWetheType(levelData.weatherType);

			character.Init(IsBoy, GetSlots(character.cItems, currentWeatherClothesPack, true));
			
			// Later calls only clone names that uiItems does not hold yet, so each name gets one
			// grid item. Picking a random index each pass shuffles the order in which clones are
			// added.
			var allItems = clothesPacks.SelectMany(x => x.itemNames).Distinct().ToList();
			var needItems = allItems.Except(uiItems.Select(x => x.itemName)).ToList();
			
			while (needItems.Count > 0)
			{
				var index = UnityEngine.Random.Range(0, needItems.Count);
				var clone = Instantiate(clothesItemUI.gameObject);
				clone.transform.parent = clothesItemUI.transform.parent;
				clone.transform.localScale = Vector3.one;

				var item = clone.GetComponent<ClothesDragDropItem>();
				item.itemName = needItems[index];
				clone.name = item.itemName;
				// This one item name gets its icon moved down inside the cell.
				if (item.itemName == "рукавицы")
				{
					item.icon.transform.localPosition = new Vector2(item.icon.transform.localPosition.x, -65f);
				}
				uiItems.Add(item);
				needItems.RemoveAt(index);
				
			}

			foreach (var i in uiItems)
			{
				i.gameObject.SetActive(true);
				i.transform.parent = clothesItemUI.transform.parent;
			}
			
			// For a boy, the grid item with this name is hidden rather than removed, so the next
			// Init shows it again.
			if (IsBoy)
			{
				var skirt = uiItems.FirstOrDefault(x => x.itemName == "юбка");
				if (skirt)
				{
					skirt.gameObject.SetActive(false);
				}
			}

            // The template is hidden so only the clones show. Smooth animation is paused for the
            // reposition so the grid snaps into place at once.
            clothesItemUI.gameObject.SetActive(false);

            itemsContainer.animateSmoothly = false;
            itemsContainer.Reposition();
            itemsContainer.animateSmoothly = true;
        }

		protected override void OnTutorialPrepareScreen()
		{
			// The tutorial always uses the tutorial level dressed as a boy, with the extra widgets
			// hidden.
			IsAlive = false;
			weatherFinalScene.Hide();
			
			foreach (var item in hideInTutorial)
			{
				item.SetActive(false);
			}
			
			
			previewCharacter.gameObject.SetActive(false);
			showLoupe.gameObject.SetActive(false);
			
			var finalLevel = levelManager.tutorialLevel;
			TargetItems = finalLevel.levelBoyClothes;
			IsBoy = true;
			
			Init(finalLevel);
		}

		protected override void OnStartGame()
		{
			weatherFinalScene.Hide();
			IsAlive = false;
			ScrollView.ResetPosition();

			foreach (var item in hideInTutorial)
			{
				item.SetActive(true);
			}
			
			var finalLevel = levelManager.GetLevel(CoreData.Instance.nActiveLevel + 1);
			// Range(0, 2) returns 0 or 1, so a 0 makes the character a boy and each sex has even
			// odds.
			var boy = UnityEngine.Random.Range(0, 2);
			IsBoy = boy <= 0;
			TargetItems = IsBoy ? finalLevel.levelBoyClothes : finalLevel.levelGirlClothes;
			Init(finalLevel);

			levelManager.ShowAllPreviewClothes();
			finalLevel.ShowLevelClothes(IsBoy);
			
			character.ClothChanged.Subscribe(CharacterClothesUpdates).AddTo(_subscriptions);
			
			previewCharacter.gameObject.SetActive(true);
			showLoupe.gameObject.SetActive(true);

			// Input stays blocked until the weather voice line finishes. Music drops to 15% while
			// it plays and is restored once it completes.
			AudioManager.PlayZenriviaVoice(finalLevel.WeatherClip)
				.DoOnSubscribe(() => { AudioManager.SetMusicVolumePercent(0.15f); })
				.DoOnCompleted(() =>
				{
					AudioManager.RestoreMusicVolume();
					IsAlive = true;
					gameTime = 0;
					character.CanStartDragging = true;
				})
				.Subscribe().AddTo(_subscriptions);
		}

		protected override CoreData.eMiniGame ActiveMiniGame
		{
			get { return CoreData.eMiniGame.WEATHER; }
		}

		public IObservable<Unit> CenterOnItem(ClothesDragDropItem item)
		{
			// Completes when the spring panel finishes centering on the item. Disposing the
			// subscription unhooks the callback and disables the centering component, so a later
			// call with GetOrAddComponent can reuse it.
			return Observable.Create<Unit>(observable =>
			{
				var targetItem = ByName(item.itemName);
				var center = targetItem.gameObject.GetOrAddComponent<UICenterOnChild>();
				center.springStrength = _springStrength;
				SpringPanel.OnFinished onCenterCallback = observable.OnCompleted;
				center.onFinished += onCenterCallback;
				center.Recenter();

				return Disposable.Create(() =>
				{
					if (center != null)
					{
						center.onFinished -= onCenterCallback;
						center.enabled = false;
					}
				});
			});
		}

		public IObservable<Unit> MoveItemToCharacter(ClothesDragDropItem item, float flyTime)
		{
			// A copy flies from the grid to the character after a 0.1 s delay while the original
			// is hidden and the grid closes the gap. Disposal kills the tween and destroys the
			// copy; PutOn runs only once the flight completes.
			return Observable.Create<Unit>(observable =>
				{
					var copy = Instantiate(item);
					copy.icon.spriteName = item.icon.spriteName;
					copy.Hand.SetActive(true);
					copy.transform.SetParent(item.transform.parent.parent, false);
					copy.gameObject.SetActive(true);
					copy.transform.position = item.transform.position;
					item.gameObject.SetActive(false);
					itemsContainer.Reposition();

					var tweener = copy.transform.DOMove(character.transform.position, flyTime)
						.SetEase(Ease.Linear)
						.OnComplete(observable.OnCompleted)
						.SetDelay(.1f);

					return Disposable.Create(() =>
					{
						tweener.Kill();
						if (copy)
						{
							Destroy(copy.gameObject);
						}
					});
				})
				.DoOnCompleted(() => PutOn(item.itemName, item));
		}

		public void OnStreetButtonClick()
		{
			if (IsAlive)
			{
				// Success means no mismatch between the worn clothes and the target outfit.
				var success = !SomeClothesAreNotNormal(character.WearItems);

				PauseHintTimer(true);
				
				GoToStreet(success)
					.DoOnCompleted(() =>
					{
						if (success)
						{
							ShowWin();
							PlaySoundByName("Clothes_win");
						}
						else
						{
							weatherFinalScene.ShowItemsWin();
						}
					})
					.Subscribe().AddTo(_subscriptions);

				// Cleared right after subscribing so a second click cannot start another trip to
				// the street.
				IsAlive = false;
			}
		}

		public IObservable<Unit> GoToStreet(bool success)
		{
			// The character's face, the preview and the loupe are reset only when the returned
			// sequence is subscribed to, not when it is built.
			return weatherFinalScene.Show(success).DoOnSubscribe(() =>
			{
				character.SetEmotion(0, false);
				previewCharacter.gameObject.SetActive(false);
				showLoupe.gameObject.SetActive(false);
			});
		}

		public eFeeling GetFeeling(eWeatherType weatherType, List<ClothesItemWeatherMiniGame> checkedClothes)
		{
			// The result depends only on the clothes list: STRANGE on any mismatch with
			// TargetItems, otherwise GOOD.
			return SomeClothesAreNotNormal(checkedClothes) ? eFeeling.STRANGE : eFeeling.GOOD;
		}

		public List<ClothesItemWeatherMiniGame> TargetItems { get; set; }

		public int GetClotheTemperature(ClothesItemWeatherMiniGame item)
		{
			// Temperature of the first pack that names the item; 0 when no pack does.
			return
				clothesPacks
					.Where(cPack => PackageContainsItem(item, cPack))
					.Select(cPack => cPack.temperature)
					.FirstOrDefault();
		}

		protected override void OnApplyHint()
		{
			DoHint();
		}
		
		void CharacterClothesUpdates(WeatherCharacter character)
		{
			// Changes made while input is blocked, such as those from a hint, do not change the
			// score.
			if (!IsAlive)
			{
				return;
			}

			ResetTimer();
			
			lastClothesUpdateTime = gameTime;

			var incorrectItemCount = 0;
			var correctItemCount = 0;
			foreach (var item in character.WearItems)
			{
				if (IsCorrectItem(item))
				{
					correctItemCount++;
				}
				else
				{
					incorrectItemCount++;
				}
			}

			// For example, three correct items and one wrong one give 3 - 1 = 2.
			currentEmotion = correctItemCount - incorrectItemCount;
		}
		
		public bool IsCorrectItem(ClothesItemWeatherMiniGame item)
		{
			return TargetItems.Any(cItem => cItem == item);
		}
		
		public bool PackageContainsItem(ClothesItemWeatherMiniGame item, WeatherClothesPack pack)
		{
			return pack.itemNames.Any(itemName => itemName == item.sName);
		}
		
		public bool IsBoy { get; private set; }
		
		/// <summary>
		/// Returns true on the first mismatch. The first pass needs every visible target item to be
		/// worn; the second needs every visible worn item to be in the target. Visibility is judged
		/// against the target's slots in both passes, so a hidden item is never required or
		/// rejected.
		/// </summary>
		public bool SomeClothesAreNotNormal(List<ClothesItemWeatherMiniGame> characterClothes)
		{
			var finalClothesItemList = TargetItems;

			var finalClothesItemSlots = finalClothesItemList
				.SelectMany(x => x.slots)
				.Distinct()
				.ToArray();

			var haveItem = false;
			
			foreach (var cItem in finalClothesItemList)
			{
				if (!IsUnderOtherClothes(cItem.slots, finalClothesItemSlots))
				{
					if (characterClothes.Any(cItemCharacter => cItemCharacter.sName == cItem.sName))
					{
						haveItem = true;
					}

					if (!haveItem)
					{
						return true;
					}

					haveItem = false;
				}
			}
			
			foreach (var cItemCharacter in characterClothes)
			{
				if (!IsUnderOtherClothes(cItemCharacter.slots, finalClothesItemSlots))
				{
					foreach (var cItem in finalClothesItemList)
					{
						if (cItemCharacter.sName == cItem.sName)
						{
							haveItem = true;
							break;
						}
					}
					
					if (!haveItem)
					{
						return true;
					}
				    
					haveItem = false;
				}
			}

			return false;
		}
		
		public bool IsRight(ClothesItemWeatherMiniGame characterClothe)
		{
			var allSlots = TargetItems.SelectMany(x => x.slots).Distinct();
			if (IsUnderOtherClothes(characterClothe.slots, allSlots))
			{
				return true;
			}
			return TargetItems.Any(x => characterClothe.sName == x.sName);
		}
		
		/// <summary>
		/// An item counts as hidden when it has a BODY slot and the target has outerwear, or a
		/// SOCKS slot and the target covers both FOOTS and LEGS. Socks under a target that has
		/// shoes but no legwear still count as visible.
		/// </summary>
		private bool IsUnderOtherClothes(eClothesType[] clotheSlots, IEnumerable<eClothesType> allSlots)
		{
			return clotheSlots.Any(type => type == eClothesType.BODY && allSlots.Contains(eClothesType.BODY_OUTERWEAR)
				|| type == eClothesType.SOCKS && allSlots.Contains(eClothesType.FOOTS) && allSlots.Contains(eClothesType.LEGS));
		}
		
		public bool ItemIsNormal(ClothesItemWeatherMiniGame item)
		{
			return currentWeatherClothesPack.itemNames.Any(itemName => itemName == item.sName);
		}

		/// <summary>
		/// True when any worn item from the current weather pack shares at least one slot with the
		/// given item.
		/// </summary>
		public bool IsWearSameItem(ClothesItemWeatherMiniGame item)
		{
			return character.WearItems
				.Where(it => ItemIsNormal(it))
				.SelectMany(it => it.slots, (it, x) => new {it, x})
				.SelectMany(a => item.slots, (a, y) => new {a, y})
				.Where(a => a.a.x == a.y)
				.Select(a => a.a.x)
				.Any();
		}

		private void DoHint()
		{
			// A hint first takes off one wrong item, then flies in the first target item that is
			// not yet worn and whose slots are free.
			var item = character.WearItems.FirstOrDefault(x => !IsCorrectItem(x));
			if (item != null)
			{
				character.TakeOff(item.slots, true);
			}

			var wearItem = character.Items
				.FirstOrDefault(x => IsCorrectItem(x) && !character.WearItems.Contains(x) && !IsWearSameItem(x));
			if (wearItem)
			{
				var uiItem = ByName(wearItem.sName);

				CenterOnItem(uiItem)
					.DoOnSubscribe(() =>
					{
						IsAlive = false;
						PauseHintTimer(true);
					})
					.Concat(MoveItemToCharacter(uiItem, _hintFlyTime))
					.DoOnCompleted(() =>
					{
						IsAlive = true;
						PauseHintTimer(false);
					})
					.Subscribe()
					.AddTo(_subscriptions);
			}
			else
			{
				// With nothing left to add and nothing wrong worn, the hint ends the round through
				// the street button.
				var badItem = character.WearItems.FirstOrDefault(x => !IsCorrectItem(x));
				if (badItem == null)
				{
					OnStreetButtonClick();
				}
			}
		}

		public ClothesDragDropItem ByName(string targetName)
		{
			// Throws if no grid item has that name.
			return uiItems.First(x => x.itemName == targetName);
		}
		
		protected override void OnUpdate()
		{
			if (IsAlive)
			{
				gameTime += Time.deltaTime;
				// The score drops by one after each stretch of more than 10 idle seconds; for
				// example 2 falls to 1, and it never goes below -5.
				if (gameTime - lastClothesUpdateTime > EMOTION_DECREASE_TIME)
				{
					lastClothesUpdateTime = gameTime;
					currentEmotion = Mathf.Max(currentEmotion - 1, MIN_EMOTION);
				}
			}

			if (Input.GetMouseButtonDown(0))
			{
            }
		}

		protected override void OnDenyHint()
		{			
		}
		
		public void PutOn(string clothesName, ClothesDragDropItem itemUi)
		{
			PlaySoundByName("Clothes_give");
			
			// The face reaction comes from IsRight, so a hidden item always counts as right.
			if (IsRight(character.ByName(itemUi.itemName)))
			{
				character.SetEmotion(0, true);
				PlaySoundByName("Clothes_right");
			}
			else
			{
				character.SetEmotion(1000, false);
				PlaySoundByName("Clothes_wrong");
			}
			
			character.PutOn(clothesName, itemUi);
		}

		public void PlaySoundByName(string soundName)
		{
			// A missing clip returns -1. Lookup tries the exact name first, then a random variant
			// with the suffix _1 to _3, then one with _1 or _2; the sound plays only if one of
			// these is found.
			var soundNumberTest =
				AudioManager.GetSoundClipNumWithName(AudioManager.eSound.WEATHER_INTERACTIVE, soundName);
			if (soundNumberTest == -1)
			{
				var randomNumber = UnityEngine.Random.Range(1, 4);
				soundNumberTest =
					AudioManager.GetSoundClipNumWithName(AudioManager.eSound.WEATHER_INTERACTIVE,
						soundName + "_" + randomNumber);
			}

			if (soundNumberTest == -1)
			{
				var randomNumber = UnityEngine.Random.Range(1, 3);
				soundNumberTest =
					AudioManager.GetSoundClipNumWithName(AudioManager.eSound.WEATHER_INTERACTIVE,
						soundName + "_" + randomNumber);
			}
			
			if (soundNumberTest != -1)
			{
				AudioManager.PlaySound(AudioManager.eSound.WEATHER_INTERACTIVE, soundNumberTest, false);
			}

		}
	}
}
