/*
 * Creates the playfield prefab for a mission type and keeps only one field alive: GetField
 * destroys the previous field, instantiates the next one and gives it the shared character
 * factory.
 */
using System;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class SceneFactory : MonoBehaviour
    {
        [SerializeField] GameField _easy;
        [SerializeField] GameField _medium;
        [SerializeField] GameField _hard;
        [SerializeField] GameField _tutorial;

        [SerializeField] CharacterFactory _characterFactory;

        GameField currentGameField;

        public GameField Tutorial
        {
            // Each read makes a new copy, which is not stored in currentGameField and gets no
            // character factory.
            get { return Instantiate(_tutorial); }
        }

        public GameField GetField(MissionType type)
        {
            if (currentGameField != null)
            {
                // Destroy takes effect at frame end, so the old and new fields exist together for
                // the rest of this frame.
                Destroy(currentGameField.gameObject);
            }

            currentGameField = CreateInstance(type);
            currentGameField.CharacterFactory = _characterFactory;

            return currentGameField;

        }

        GameField CreateInstance(MissionType type)
        {
            switch (type)
            {
                case MissionType.Easy:
                    return Instantiate(_easy);
                case MissionType.Medium:
                    return Instantiate(_medium);
                case MissionType.Hard:
                    return Instantiate(_hard);
                default:
                    // Any type other than the three listed throws.
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

        }
    }
}
