/*
 * Filled by MazePath.CreatePathTriggers: From and To are the segment's node indices, and Type is
 * the node type at that point.
 */
using UnityEngine;

public class MazePathColliderInfo : MonoBehaviour
{
	public int From;
	public int To;
	public MazePath.eNodeType Type;
}
