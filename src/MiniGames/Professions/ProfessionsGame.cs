/*
 * Runs a matching round in which three professionals each collect a level-dependent number of
 * items that belong to their profession. The start hook assigns random profession names from the
 * level data, and after the scene fade the first item is offered with its sound. A correct drop
 * resets mistakes and the timer and hands the item over. After the confirming voice clip, CheckWin
 * either ends the round or offers the next item. A hint plays the profession's story and then
 * drags the item to its owner automatically.
 */
using DG.Tweening;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace MiniGames.Professions
{
	public class ProfessionsGame : MiniGame
	{

		[Serializable]
		public class Item
		{
			public string Name;
			public string ClipName;
			public string CorrectClipName;
		}

		[Serializable]
		public class Profession
		{
			public string name;
			public List<string> items;
			public List<Item> Items;
		}

		[Serializable]
		public class LevelData
		{
			public List<string> proNames;
		}

		public ProfessionDragDropItem dragDropItem;
		public List<GameObject> deniedInTutorialElements;
		public List<Professional> professionals;
		public List<Profession> professions;
		public List<LevelData> levels;

		private GameObject activeItemGO;
		private int numProfItems = 4;
		private bool isAlive;

		CoreData coreData { get { return CoreData.Instance; } }

		protected override void OnStartGame()
		{
			SetActiveDeniedTutorialElements(true);
			InitProfessions();
			isAlive = true;
			// First() reacts only to the first fade-out, so one item is shown per start.
			SceneFadeTransition.FadeOutFinished.First().Subscribe(_ => ShowItem()).AddTo(gameObject).AddTo(_subscriptions);
		}

		protected override CoreData.eMiniGame ActiveMiniGame { get { return CoreData.eMiniGame.PROFESSIONS; } }

		private void SetActiveDeniedTutorialElements(bool active)
		{
			foreach (var elem in deniedInTutorialElements)
			{
				elem.SetActive(active);
			}
		}

		private void InitProfessions()
		{
			LevelData curLevel = levels[coreData.nActiveLevel];
			numProfItems = 1;
			// The tens of the level index pick the count: levels 0–9 give 1, 10–19 give 3 and 20
			// upward give 4; level 15 gives 15/10 = 1, so 3.
			if (coreData.nActiveLevel / 10 >= 2)
			{
				numProfItems = 4;
			}
			else if (coreData.nActiveLevel / 10 >= 1)
			{
				numProfItems = 3;
			}
			// Works on a copy so removing picks leaves the level data intact and no profession
			// repeats among the three draws.
			List<string> proNames = curLevel.proNames.ToList();
			for (int i = 0; i < 3; i++)
			{
				int index = UnityEngine.Random.Range(0, proNames.Count);
				professionals[i].Init(numProfItems, proNames[index]);
				proNames.RemoveAt(index);
			}
		}

		private void ShowItem()
		{
			// Only professionals still short of items are candidates, and Except drops items they
			// already hold, so an offered item is new to its owner.
			Professional prof = professionals.Where(x => x.items.Count < numProfItems).Random();
			foreach (Profession profession in professions)
			{
				if (profession.name == prof.professionName)
				{
					List<string> restItems = profession.items.Except(prof.items).ToList();
					int index = UnityEngine.Random.Range(0, restItems.Count);
					string item = restItems[index];
					Item currItem = profession.Items.First(x => x.Name == item);
					dragDropItem.Init(currItem.Name);
					AudioManager.PlaySound(currItem.ClipName);
					break;
				}
			}
		}

		protected override void OnTutorialPrepareScreen()
		{
			SetActiveDeniedTutorialElements(false);
			isAlive = false;
		}

		protected override void OnTutorialStarted()
		{
			AudioManager.StopAllSounds();
		}

		protected override void OnUpdate()
		{
		}

		protected override void OnApplyHint()
		{
			UseHint();
		}

		protected override void OnDenyHint()
		{
		}

		public bool IsCorrectItemForProffesional(Professional professional, string sprite)
		{
			// FirstOrDefault makes an unknown profession name count as a wrong item (false).
			return professions.Where(prof => prof.name == professional.professionName).Select(prof => prof.items.Contains(sprite)).FirstOrDefault();
		}

		public void CorrectMoveAnimation(Professional prof, string sprite)
		{
			ShowCorrectMove(1, false);
			string correctClipName = professions.First(x => x.name == prof.professionName).Items.First(x => x.Name == sprite).CorrectClipName;
			// CheckWin waits for the voice clip to complete, so the next item appears only after
			// the feedback.
			AudioManager.PlayZenriviaVoice(correctClipName)
				.DoOnCompleted(CheckWin)
				.Subscribe(_ => { }, () => { }).AddTo(_subscriptions);
		}

		public bool MoveItemToProfessional(Professional prof, string sprite)
		{
			if (IsCorrectItemForProffesional(prof, sprite))
			{
				ResetMistakes();
				ResetTimer();
				prof.AddItem(dragDropItem, 0.35f);
				return true;
			}
			MakeMistake();
			return false;
		}

		void CheckWin()
		{
			if (IsGameComplete())
			{
				Win();
			}
			else
			{
				ShowItem();
			}
		}

		private void UseHint()
		{
			// The matched profession's position in professions selects its story, so the two lists
			// must stay in the same order.
			Profession prof = professions.First(profession => profession.Items.Any(x => x.Name == dragDropItem.SpriteName));
			int index = professions.IndexOf(prof);
			string story = LocalizationKeys.Proffessions.Stories[index];
			Professional professional = professionals.First(x => x.professionName == prof.name);

			Observable.Concat
			(
				PlayClip(story),
				dragDropItem.ForceDragToProfessional(professional)
			)
			.DoOnCompleted(CheckWin)
			.Subscribe()
			.AddTo(_subscriptions);
		}

		bool IsGameComplete()
		{
			// The round is won once every professional holds at least numProfItems items.
			return professionals.All(prof => prof.items.Count >= numProfItems);
		}

		void Win()
		{
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONS_WIN, -1, false);
			ShowWin();
		}
	}
}
