using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path that enemies fly. This object's children are the control points of one Bezier curve, in
/// order; Awake samples the curve into BezierObjList, from the first control point to the last.
/// </summary>
public class PathManager : MonoBehaviour
{
    [HideInInspector] public List<Vector3> BezierObjList = new List<Vector3>();

    private int pointCount = 20;

    private void Awake()
    {
        CreatePath();
    }

    void CreatePath()
    {
        BezierObjList.Clear();

        // GetComponentsInChildren includes this object at index 0, so the control points start at 1.
        Transform[] points = GetComponentsInChildren<Transform>();
        List<Vector3> controlPoints = new List<Vector3>();
        for (int i = 1; i < points.Length; i++)
        {
            controlPoints.Add(points[i].position);
        }

        for (int i = 0; i <= pointCount; i++)
        {
            BezierObjList.Add(BezierPoint(controlPoints, (float)i / pointCount));
        }
    }

    /// <summary>
    /// De Casteljau: each round blends neighbouring points by t, until one point is left.
    /// </summary>
    Vector3 BezierPoint(List<Vector3> controlPoints, float t)
    {
        List<Vector3> blend = new List<Vector3>(controlPoints);

        for (int count = blend.Count - 1; count > 0; count--)
        {
            for (int i = 0; i < count; i++)
            {
                blend[i] = blend[i] + (blend[i + 1] - blend[i]) * t;
            }
        }

        return blend[0];
    }
}
