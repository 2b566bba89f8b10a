/*
 * In Awake, points the target atlas at the chosen replacement atlas.
 */
using UnityEngine;

public class AtlasChoser : MonoBehaviour
{
	public UIAtlas TargetAtlas;
	public UIAtlas Atlas;
	
	public string HDAtlas;
	
	public void Awake() {

		TargetAtlas.replacement = Atlas;
	}
}
