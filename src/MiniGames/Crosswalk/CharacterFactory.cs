/*
 * Instantiates the prefab assigned to a chosen character and sets its move duration from one
 * shared value. Create maps each enum member to its own prefab field, and GetCharacter is the
 * public entry that applies CharacterSpeed to the new instance.
 */
using System;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class CharacterFactory : MonoBehaviour
    {
        /// <summary>
        /// Prefab references set in the inspector, one per Character member.
        /// </summary>
        public CharacterView Masha;
        public CharacterView Sasha;
        public CharacterView Mama;
        public CharacterView Papa;
        public CharacterView Driver;
        public CharacterView Firefighter;
        public CharacterView Doctor;
        public CharacterView Policeman;
        public CharacterView Cook;
        public CharacterView Builder;
        public CharacterView Seller;
        /// <summary>
        /// Copied into each view's MoveTime, which CharacterView passes to DOMove as the tween
        /// duration in seconds, so a larger value makes characters slower.
        /// </summary>
        public float CharacterSpeed = 1.0f;

        /// <summary>
        /// Метод - используется для создания выбранного объекта из префабов
        /// </summary>
        /// <param name="character">Выбранный персонаж</param>
        /// <returns>Объект выбранного персонажа</returns>
        private CharacterView Create(Character character)
        {
            switch (character)
            {
                case Character.Masha:
                    return Instantiate(Masha);
                case Character.Sasha:
                    return Instantiate(Sasha);
                case Character.Mama:
                    return Instantiate(Mama);
                case Character.Papa:
                    return Instantiate(Papa);
                case Character.Driver:
                    return Instantiate(Driver);
                case Character.Firefighter:
                    return Instantiate(Firefighter);
                case Character.Doctor:
                    return Instantiate(Doctor);
                case Character.Policeman:
                    return Instantiate(Policeman);
                case Character.Cook:
                    return Instantiate(Cook);
                case Character.Builder:
                    return Instantiate(Builder);
                case Character.Seller:
                    return Instantiate(Seller);
                default:
                    // Any value outside the eleven listed members throws instead of returning
                    // null.
                    throw new ArgumentOutOfRangeException("character", character, null);
            }
        }

        /// <summary>
        /// Метод - отдает объект заранее выбранногй персонажа
        /// </summary>
        /// <param name="character">Выбранный персонаж</param>
        /// <returns>Объект выбранного персонажа</returns>
        public CharacterView GetCharacter(Character character)
        {
            var ch = Create(character);
            // Overwrites whatever MoveTime the prefab carried, so every character created here
            // moves with the same duration.
            ch.MoveTime = CharacterSpeed;
            return ch;
        }
    }
}
