/*
 * Describes a path as a chain of nodes in the XZ plane and answers nearest-point queries on it.
 * GenerateSegments rebuilds Segments from consecutive nodes, at Start or when gizmo drawing finds
 * the list empty. ClosestSegment scans Segments with MazeSegment.DistanceTo, and ClosestPoint
 * snaps a position onto the chosen segment with ClampedProject. CreatePathTriggers separately
 * places hidden prefab copies about one unit apart along the nodes, stores them in Triggers and
 * tags the path's end as Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Path piece between two consecutive nodes; StartIndex is the index of its Start node in
/// MazePath.nodes. Both geometric tests flatten onto the XZ plane.
/// </summary>
[Serializable]
public class MazeSegment
{
    public Vector3 Start;
    public Vector3 End;
    public int StartIndex;

    /// <summary>
    /// Height still counts here: this is the 3D distance to the clamped projection, whose Y equals
    /// Start.y. Example: Start (0,0,0), End (4,0,0) and position (6,1,2) project to (4,0,0), giving
    /// a distance of 3.
    /// </summary>
    public float DistanceTo(Vector3 position)
    {
        return Vector3.Distance(ClampedProject(position), position);
    }

    public Vector3 ClampedProject(Vector3 position)
    {
        var segment = Vector3.ProjectOnPlane((End - Start), Vector3.up);
        var relative = Vector3.ProjectOnPlane((position - Start), Vector3.up);
        // A point behind Start gives a negative dot and snaps to Start. A point past End is
        // clamped to the segment length below, so the result lies on the segment.
        if (Vector3.Dot(segment, relative) < 0)
            return Start;
        var projected = Vector3.Project(relative, segment);
        projected = projected.normalized * Mathf.Clamp(projected.magnitude, 0, segment.magnitude);
        return Start + projected;
    }
    
    /// <summary>
    /// True when the flattened projection falls from Start inclusive to End exclusive. A node
    /// shared by two segments therefore belongs to the segment that starts there, and
    /// ClosestSegment relies on this.
    /// </summary>
    public bool ContainsPoint(Vector3 position)
     {
         var segment = Vector3.ProjectOnPlane(End - Start, Vector3.up);
         var relative = Vector3.ProjectOnPlane(position - Start, Vector3.up);
         var projected = Vector3.Project(relative, segment);
         var result = Vector3.Dot(projected, segment);
         if (result < 0)
             return false;
         if (projected.sqrMagnitude < segment.sqrMagnitude)
             return true;
         return false;
     }

}

public class MazePath : MonoBehaviour
{
    #region Types

    public enum eNodeType
    {
        DEFAULT,
        WOLF,
        FOREST,
        SWAMP
    }

    #endregion

    public Color pathColor = Color.white;
	public Vector3 cameraPosition;

	[HideInInspector]
	public bool useStandardHandles;

	/// <summary>
	/// positions of nodes in XZ world
	/// </summary>
	public List<Vector3> nodes = new List<Vector3> { Vector3.zero, Vector3.zero };

	public List<eNodeType> nodeTypes = new List<eNodeType> { eNodeType.DEFAULT, eNodeType.DEFAULT };
	public List<MazeSegment> Segments = new List<MazeSegment>();

	/// <summary>
	/// Trigger points for puppet and chars movement in game (collider helpers / in editor visible)
	/// </summary>
		public List<MazePathColliderInfo> Triggers;

    /// <summary>
    /// Builds one segment per consecutive node pair, so n nodes give n-1 segments. Later edits to
    /// nodes do not show up in Segments until this runs again.
    /// </summary>
    public void GenerateSegments()
    {
        Segments.Clear();
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            var segment = new MazeSegment();
            segment.Start = nodes[i];
            segment.End = nodes[i + 1];
            segment.StartIndex = i;
            Segments.Add(segment);
        }
    }

    void Start()
    {
        GenerateSegments();
    }

    #region Core

    public static void CreatePathTriggers(MazePath mazePath)
    {
        var triggerTemplate = Resources.Load("PathTrigger") as GameObject;
        var triggers = new List<MazePathColliderInfo>();

	    while (mazePath.nodeTypes.Count < mazePath.nodes.Count)
		    mazePath.nodeTypes.Add (MazePath.eNodeType.DEFAULT);

        mazePath.Triggers = triggers;

        for (int i = 0; i < mazePath.nodes.Count - 1; i++)
        {
            var fromPoint = mazePath.nodes[i];
            var toPoint = mazePath.nodes[i + 1];

            // Gives about one trigger per world unit: a 3.4-unit segment rounds to 3 steps and
            // gets points at j = 0 to 3. A segment shorter than half a unit rounds to 0 steps and
            // gets no triggers at all.
            var stepsCount = Mathf.RoundToInt(Vector3.Distance(fromPoint, toPoint));
            if (stepsCount == 0)
                continue;
            for (int j = 0; j <= stepsCount; j++)
            {
                var currentPoint = RoundVector3(Vector3.Lerp(fromPoint, toPoint, j/(float) stepsCount));

                // A segment's first point normally equals the previous segment's last point. That
                // duplicate is skipped, so the shared node keeps the trigger, From/To and type of
                // the earlier segment.
                var alreadyExists = triggers.Any(t => EqualRoundedVector3(t.transform.localPosition, currentPoint));
                if (alreadyExists)
                    continue;

                var trigger = Instantiate(triggerTemplate);
                trigger.GetComponentInChildren<Renderer>().enabled = false;

	            // Only a segment's two endpoints carry their node's type; interior points are
	            // DEFAULT.
	            var nodeType = (j == 0 || j == stepsCount)
				            ? mazePath.nodeTypes[j == 0 ? i : (i + 1)]
				            : MazePath.eNodeType.DEFAULT;

                trigger.name = string.Format("PathTrigger_{0}({1}:{2}) NodeIndex: {3}", nodeType, currentPoint.x, currentPoint.z, i);
                trigger.transform.parent = mazePath.transform;
                trigger.transform.localPosition = currentPoint;
                // The last point of the last segment becomes the Finish trigger. If that point was
                // already taken by an earlier trigger, the continue above skips it and no Finish
                // is set.
                if (j == stepsCount && (i+2) == mazePath.nodes.Count)
                {
                    trigger.tag = "Finish";
                    trigger.GetOrAddComponent<BoxCollider>().isTrigger = true;

                }

		        var info = trigger.AddComponent<MazePathColliderInfo>();
				        info.From = i;
				        info.To = i + 1;
				        info.Type = nodeType;

                triggers.Add(info);
            }
        }
    }

    private static Vector3 RoundVector3(Vector3 v)
    {
        return new Vector3(Mathf.RoundToInt(v.x), 0, Mathf.RoundToInt(v.z));
    }

    private static bool EqualRoundedVector3(Vector3 a, Vector3 b)
    {
        return Mathf.RoundToInt(a.x - b.x) == 0 && Mathf.RoundToInt(a.z - b.z) == 0;
    }

    /// <summary>
    /// Returns node indices nearest first. FindIndex returns the first match, so duplicate node
    /// positions all map to the lowest such index.
    /// </summary>
    public int[] OrderByProximityToPoint(Vector3 targetPoint)
    {
        var sorted = nodes.OrderBy(x => Vector3.Distance(targetPoint, x));
        return sorted.Select(x => nodes.FindIndex(y => y == x)).ToArray();
    }

    #endregion

    /// <summary>
    /// Starts from the first segment, or null when there are none. That segment is returned if
    /// every candidate is excluded or skipped.
    /// </summary>
    public MazeSegment ClosestSegment(Vector3 point, IEnumerable<MazeSegment> except = null)
    {
        var minDistance = float.MaxValue;

        var result = Segments.FirstOrDefault();

        var otherList = except != null ? Segments.Except(except) : Segments;
        foreach (var pair in otherList)
        {
            var distance = pair.DistanceTo(point);

            // A point lying exactly on a segment's End is skipped for that segment. This lets the
            // next segment, which contains the point at its Start, win the tie.
            if (Math.Abs(distance) < Mathf.Epsilon && !pair.ContainsPoint(point))
                continue;

            if (distance < minDistance)
            {
                minDistance = distance;
                result = pair;
            }
        }

        return result;
    }

    public Vector3 ClosestPoint(Vector3 targetPoint)
    {
        return ClosestSegment(targetPoint).ClampedProject(targetPoint);
    }

    void OnDrawGizmos()
    {
        if (!Segments.Any())
            GenerateSegments();

        foreach (var s in Segments)
        {
            DrawArrow.ForGizmoVector(s.Start, s.End, 0.25f, 20);
        }
    }
}
