/*
 * Accumulates vertex positions, normals, UVs, colors and triangle indices in parallel lists, then
 * writes them into a Unity Mesh with PopulateMesh. Geometry comes in three ways: copying or
 * appending existing meshes and builders, adding single vertices with AddVertex and AddTriangle,
 * or using the triangle and quad helpers built on those two. Appends shift incoming triangle
 * indices by the current vertex count so they still point at their own vertices. A lazily created
 * shared instance is exposed through Instance, and its lists keep their contents between uses
 * until Clear or LoadMesh empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class MeshBuilder
{
	private static MeshBuilder _instance;

	/// <summary>
	/// Index i in the vertex, normal, uv and color lists describes the same vertex, and
	/// trianglesList holds indices into them, three per triangle.
	/// </summary>
	private readonly List<Vector3> verticesList;
	private readonly List<Vector3> normalsList;
	private readonly List<Vector2> uvsList;
	private readonly List<Color> colorsList;
	private readonly List<int> trianglesList;

	public MeshBuilder()
	{
		verticesList = new List<Vector3>();
		normalsList = new List<Vector3>();
		uvsList = new List<Vector2>();
		colorsList = new List<Color>();
		trianglesList = new List<int>();
	}

	/// <summary>
	/// Created on first access and never reset, so anything left in it carries over to the next
	/// caller.
	/// </summary>
	public static MeshBuilder Instance => _instance ?? (_instance = new MeshBuilder());

	[UsedImplicitly]
	public int VertexCount => verticesList.Count;

	[UsedImplicitly]
	public void Clear()
	{
		verticesList.Clear();
		normalsList.Clear();
		uvsList.Clear();
		colorsList.Clear();
		trianglesList.Clear();
	}

	[UsedImplicitly]
	public void LoadMesh(Mesh mesh)
	{
		// Replaces rather than appends, and triangle indices are copied unchanged because the
		// loaded vertices start at index 0.
		Clear();
		verticesList.AddRange(mesh.vertices);
		normalsList.AddRange(mesh.normals);
		uvsList.AddRange(mesh.uv);
		colorsList.AddRange(mesh.colors);
		trianglesList.AddRange(mesh.triangles);
	}

	[UsedImplicitly]
	public void AppendMesh(Mesh mesh)
	{
		AppendMesh(mesh, Vector3.zero);
	}
	
	[UsedImplicitly]
	public void AppendMesh(Mesh mesh, Vector3 offset)
	{
		// The existing vertex count is the base for the appended indices, e.g. with 10 vertices
		// already present an incoming triangle (0,1,2) is stored as (10,11,12).
		int offsetIndex = verticesList.Count;
		var v = mesh.vertices;
		for (int i = 0; i < v.Length; i++)
		{
			// Only positions are shifted by offset, because normals are directions and are copied
			// unchanged.
			verticesList.Add(v[i] + offset);
		}
		// A channel the mesh lacks gets defaults, so the lists stay aligned with the vertices.
		normalsList.AddRange(mesh.normals.Length > 0 ? mesh.normals : new Vector3[v.Length]);
		uvsList.AddRange(mesh.uv.Length > 0 ? mesh.uv : new Vector2[v.Length]);
		colorsList.AddRange(mesh.colors.Length > 0 ? mesh.colors : Enumerable.Repeat(Color.white, v.Length));

		var t = mesh.triangles;
		for (int i = 0; i < t.Length; i++)
		{
			trianglesList.Add(offsetIndex + t[i]);
		}
	}
	
	[UsedImplicitly]
	public void AppendBuilder(MeshBuilder meshBuilder)
	{
		// Uses the same index shift as AppendMesh, but the other builder's channel lists are taken
		// as they are, with no defaults filled in.
		int offsetIndex = verticesList.Count;
		verticesList.AddRange(meshBuilder.verticesList);
		normalsList.AddRange(meshBuilder.normalsList);
		uvsList.AddRange(meshBuilder.uvsList);
		colorsList.AddRange(meshBuilder.colorsList);

		var t = meshBuilder.trianglesList;
		for (int i = 0; i < t.Count; i++)
		{
			trianglesList.Add(offsetIndex + t[i]);
		}
	}

	[UsedImplicitly]
	public int AddVertex(Vector3 position, Vector3 normal, Vector2 uv, Color color)
	{
		verticesList.Add(position);
		normalsList.Add(normal);
		uvsList.Add(uv);
		colorsList.Add(color);
		// Returns the new vertex's index so callers can pass it to AddTriangle.
		return verticesList.Count - 1;
	}
	
	[UsedImplicitly]
	public void AddTriangle(int v0, int v1, int v2)
	{
		trianglesList.Add(v0);
		trianglesList.Add(v1);
		trianglesList.Add(v2);
	}
	
	[UsedImplicitly]
	public void AddTriangle(List<Vector3> positions, List<Vector2> uvs, List<Color> colors)
	{
		if (positions.Count != 3 || uvs.Count != 3 || colors.Count != 3)
		{
			throw new ArgumentException("Invalid number of vertices in triangle.");
		}

		// Flat face normal from the cross product of two edges, shared by all three vertices, so
		// its direction follows the winding of the positions, and collinear points give a zero
		// vector.
		var normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
		// Read before adding, so offset is the index the first new vertex will get.
		var offset = VertexCount;
		for (int i = 0; i < 3; i++)
		{
			AddVertex(positions[i], normal, uvs[i], colors[i]);
		}
		AddTriangle(offset, offset + 1, offset + 2);
	}
	
	[UsedImplicitly]
	public void AddQuad(List<Vector3> positions, List<Vector2> uvs, List<Color> colors)
	{
		if (positions.Count != 4 || uvs.Count != 4 || colors.Count != 4)
		{
			throw new ArgumentException("Invalid number of vertices in quad.");
		}

		// The quad is split along the 0–2 diagonal into triangles (0,1,2) and (0,2,3), each with
		// its own three vertices and normal, so six vertices are added and a non-planar quad ends
		// up with two different normals.
		var normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
		var offset = VertexCount;
		for (int i = 0; i < 3; i++)
		{
			AddVertex(positions[i], normal, uvs[i], colors[i]);
		}
		AddTriangle(offset, offset + 1, offset + 2);

		// Recalculate the normal to take the last vertex into account
		normal = Vector3.Cross(positions[2] - positions[0], positions[3] - positions[0]).normalized;
		offset = VertexCount;
		// Positions 0 and 2 are added again instead of reused because these copies carry the
		// second triangle's normal.
		AddVertex(positions[0], normal, uvs[0], colors[0]);
		AddVertex(positions[2], normal, uvs[2], colors[2]);
		AddVertex(positions[3], normal, uvs[3], colors[3]);
		AddTriangle(offset, offset + 1, offset + 2);
	}

	[UsedImplicitly]
	public void AddQuad(List<Vector3> positions)
	{
		if (positions.Count != 4)
		{
			throw new ArgumentException("Invalid number of vertices in quad.");
		}

		// Uses the same split as the other AddQuad, with a zero uv and white color for every
		// vertex.
		var normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
		var offset = VertexCount;
		for (int i = 0; i < 3; i++)
		{
			AddVertex(positions[i], normal, Vector2.zero, Color.white);
		}
		AddTriangle(offset, offset + 1, offset + 2);

		// Recalulcate the normal to take the last vertex into account
		normal = Vector3.Cross(positions[2] - positions[0], positions[3] - positions[0]).normalized;
		offset = VertexCount;
		AddVertex(positions[0], normal, Vector2.zero, Color.white);
		AddVertex(positions[2], normal, Vector2.zero, Color.white);
		AddVertex(positions[3], normal, Vector2.zero, Color.white);
		AddTriangle(offset, offset + 1, offset + 2);
	}

	[UsedImplicitly]
	public void PopulateMesh(Mesh mesh)
	{
		// Vertices are set before triangles because SetTriangles needs the indices to refer to
		// existing vertices, and bounds are recomputed from the new vertices at the end.
		mesh.Clear();
		mesh.SetVertices(verticesList);
		mesh.SetNormals(normalsList);
		mesh.SetUVs(0, uvsList);
		mesh.SetColors(colorsList);
		mesh.SetTriangles(trianglesList, 0);
		mesh.RecalculateBounds();
	}
}
