/*
 * Gives out increasing integer ids stored in PlayerPrefs, and random 8-character codes. NextId
 * returns 1 the first time, then the stored value plus 1, and saves the result. For example, a
 * stored 5 returns and stores 6. RandomString picks 8 characters from 26 uppercase letters and 10
 * digits, using one shared Random.
 */
using System;
using UnityEngine;
using System.Linq;

public class SA_IdFactory  {

		private const string PP_ID_KEY = "SA_IdFactory_Key";

		private static System.Random random = new System.Random ();

		public static int NextId {

				get {
						int id = 1;
			
						if (PlayerPrefs.HasKey (PP_ID_KEY)) {
								id = PlayerPrefs.GetInt (PP_ID_KEY);
								id++;
						}

						PlayerPrefs.SetInt (PP_ID_KEY, id);

						return id;

				}
		}

		public static string RandomString {
				get {
						var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
						var result = new string (Enumerable.Repeat (chars, 8).Select (s => s[random.Next (s.Length)]).ToArray ());
						return result;
				}
		}
}
