/*
 * Holds the serializable link between a crosswalk instance and its Bezier start and end
 * parameters. The crosswalk mini-game, on each start, builds the field and controller for the
 * current level's mission and shows the win screen on the first win.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace MiniGames.Crosswalk
{
    /// <summary>
    /// Класс описывает контроль состояния светофора у пешеходного перехода
    /// </summary>
    [Serializable]
    public class CrossWalksInst
    {
        /// <summary>
        /// CarsManager matches each car's crosswalks against this instance and feeds the car the
        /// parameters below.
        /// </summary>
        public CrosswalkInstance CrossWalkInstance;
        public SemaphoreBezierParam SemaphoresBezierParam;
    }

    public class CrosswalkGame : MiniGame
    {
        [SerializeField] private MissionCollection _missionCollection;
        [SerializeField] private SceneFactory _sceneFactory;
        [SerializeField] private CharacterFactory _characterFactory;
        

        private GameField _gameField;
        private readonly ControllerFactory _controllerFactory = new ControllerFactory();

        protected override void OnTutorialPrepareScreen()
        {
            
        }

        protected override void OnStartGame()
        {
            // Clears the previous field's cars before the field is replaced.
            if (_gameField != null)
            {
                _gameField.GetCarsManager().ClearCars();
            }

            var mission = _missionCollection.GetMission(CurrentLevel);
                
            _gameField = _sceneFactory.GetField(mission.Type);
            _gameField.Init(mission);

            var controller = _controllerFactory.GetController(mission);
            controller.Init(_gameField, mission);

            // First ends the sequence after one win, which triggers ShowWin. The subscription is
            // held in _subscriptions.
            controller.Win
                .First()
                .DoOnCompleted(ShowWin)
                .Subscribe()
                .AddTo(_subscriptions);
        }

        protected override CoreData.eMiniGame ActiveMiniGame
        {
            get { return CoreData.eMiniGame.Crosswalk; }
        }

        protected override void OnApplyHint()
        {
        }
    }
}
