/*
 * Builds a flat mesh in the object's local XZ plane between BottomLeft and TopRight, and assigns
 * it to this object's MeshFilter. It projects each quad's corners through Camera and halves any
 * quad whose edges are still longer on screen than Threshold, so parts that appear larger get more
 * triangles. All vertices go into one shared list, and triangles refer to them by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// So we can generate the mesh in the edit view
[ExecuteInEditMode]
public class GeneratedPlaneMesh : MonoBehaviour
{
    /// <summary>
    /// Each split uses one level, and at 1 or below nothing splits, so depth 3 gives at most 4
    /// quads and 8 triangles.
    /// </summary>
    public int RecursionDepth;

    public Camera Camera;

    /// <summary>
    /// Picks the units for Threshold: viewport (0 to 1) when true, pixels when false.
    /// </summary>
    public bool ThresholdInViewPortSpace;

    /// <summary>
    /// x limits the projected length of the horizontal edges and y limits the vertical ones.
    /// </summary>
    public Vector2 Threshold;
    
    /// <summary>
    /// The corners map to local x and z, and y stays 0.
    /// </summary>
    public Vector2 BottomLeft;
    public Vector2 TopRight;

    private void Start()
    {
        _generateMesh();
    }

    private void OnValidate()
    {
        // Defers the rebuild to a later update rather than running it inside the validation
        // callback.
        Invoke("_generateMesh", 0);
    }

    private Vector3 _viewSpaceFromLocal(Vector3 localSpace)
    {
        Vector3 ws = transform.localToWorldMatrix.MultiplyPoint(localSpace);
        if (ThresholdInViewPortSpace)
        {
            return Camera.WorldToViewportPoint(ws);
        }
        else
        {
            return Camera.WorldToScreenPoint(ws);
        }
    }

    private class Vertex
    {
        public Vector3 LocalSpace;
        /// <summary>
        /// Its position in the shared list, which is what the triangle indices refer to.
        /// </summary>
        public int Index;
        public Vector3 ViewSpace;
        public Vector2 ViewSpace2D;
    }

    private Vertex _addVertex(ICollection<Vector3> vertices, Vector3 localSpace)
    {
        vertices.Add(localSpace);
        Vector3 vs = _viewSpaceFromLocal(localSpace);
        Vector2 vs2D = new Vector2(vs.x, vs.y);
        return new Vertex
        {
            LocalSpace = localSpace,
            Index = vertices.Count - 1,
            ViewSpace = vs,
            ViewSpace2D = vs2D,
        };
    }

    private void _handleQuad(
        int depth,
        ICollection<Vector3> vertices,
        ICollection<int> triangles,
        Vertex bl,
        Vertex tl,
        Vertex tr,
        Vertex br
    )
    {
        float xThreshold = Threshold.x;
        float yThreshold = Threshold.y;

        // The longer of the two vertical edges decides the split, which halves the quad into a
        // bottom part and a top part.
        float lDiff = Math.Max((bl.ViewSpace2D - tl.ViewSpace2D).magnitude, (br.ViewSpace2D - tr.ViewSpace2D).magnitude);
        if (depth > 1 && lDiff > yThreshold)
        {
            // We go along the x axis
            Vertex l = _addVertex(vertices, (bl.LocalSpace + tl.LocalSpace) / 2.0f);
            Vertex r = _addVertex(vertices, (br.LocalSpace + tr.LocalSpace) / 2.0f);
            _handleQuad(depth - 1, vertices, triangles, bl, l, r, br);
            _handleQuad(depth - 1, vertices, triangles, l, tl, tr, r);
            return;
        }

        // Only reached when no vertical split happened.
        float hDiff = Math.Max((tl.ViewSpace2D - tr.ViewSpace2D).magnitude, (bl.ViewSpace2D - br.ViewSpace2D).magnitude);
        if (depth > 1 && hDiff > xThreshold)
        {
            Vertex b = _addVertex(vertices, (bl.LocalSpace + br.LocalSpace) / 2.0f);
            Vertex t = _addVertex(vertices, (tl.LocalSpace + tr.LocalSpace) / 2.0f);
            _handleQuad(depth - 1, vertices, triangles, bl, tl, t, b);
            _handleQuad(depth - 1, vertices, triangles, b, t, tr, br);
            return;
        }

        // Leaf quad: two triangles sharing the bl–tr diagonal, wound bl, tl, tr and bl, tr, br.
        triangles.Add(bl.Index);
        triangles.Add(tl.Index);
        triangles.Add(tr.Index);

        triangles.Add(bl.Index);
        triangles.Add(tr.Index);
        triangles.Add(br.Index);
    }

    private void _generateMesh()
    {
        Mesh mesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        // Corners are created in the same order that _handleQuad takes its parameters.
        Vertex bl = _addVertex(vertices, new Vector3(BottomLeft.x, 0, BottomLeft.y));
        Vertex tl = _addVertex(vertices, new Vector3(BottomLeft.x, 0, TopRight.y));
        Vertex tr = _addVertex(vertices, new Vector3(TopRight.x, 0, TopRight.y));
        Vertex br = _addVertex(vertices, new Vector3(TopRight.x, 0, BottomLeft.y));

        List<int> triangles = new List<int>();
        _handleQuad(RecursionDepth, vertices, triangles, bl, tl, tr, br);

        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();

        mesh.RecalculateNormals();

        mesh.hideFlags = HideFlags.DontSave; // Prevents the Unity from saving the mesh to the scene

        // Expects a MeshFilter on the same GameObject.
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        meshFilter.mesh = mesh;
        Debug.Log(string.Format("generated mesh {0} triangles", triangles.Count / 3));
    }
}
