using UnityEngine;

/// <summary>
/// Draws an arrow from one point to another in the editor's scene view.
/// </summary>
public static class DrawArrow
{
    public static void ForGizmoVector(Vector3 from, Vector3 to, float arrowHeadLength, float arrowHeadAngle)
    {
        Gizmos.DrawLine(from, to);
        var direction = to - from;
        if (direction == Vector3.zero)
            return;
        var look = Quaternion.LookRotation(direction);
        Gizmos.DrawLine(to, to + look * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * Vector3.forward * arrowHeadLength);
        Gizmos.DrawLine(to, to + look * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * Vector3.forward * arrowHeadLength);
    }
}
