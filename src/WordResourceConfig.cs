using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class WordResourceConfig : MonoBehaviour
{
	[Serializable]
	public class LetterSpritePair
	{
		public char Character;

		public Sprite Sprite;
	}

	public List<LetterSpritePair> Letters;

	public Sprite GetSpriteFor(char targetLetter)
	{
		var pair = Letters.FirstOrDefault(x => x.Character == targetLetter);
		if (pair != null)
		{
			return pair.Sprite;
		}
		
		Debug.LogErrorFormat("No sprite for letter: {0}", targetLetter);
		return null;
	}

#if UNITY_EDITOR
	[CustomEditor(typeof(WordResourceConfig))]
	public class WordResourceConfigEditor : Editor
	{
		public override void OnInspectorGUI()
		{
			base.OnInspectorGUI();

			var myScript = (WordResourceConfig)target;
			if(GUILayout.Button("Sort"))
			{
				Undo.RecordObject(myScript, "Sort letters");
				myScript.Letters = myScript.Letters.OrderBy(x => x.Character).ToList();
				EditorUtility.SetDirty(myScript);
			}
		}
	}
#endif
}
