/*
 * Queues debug points and line segments and redraws them with immediate-mode GL on every OnGUI
 * call until they are cleared. The static Add and Clear methods all go through Instance, which
 * finds or creates one scene object carrying the component and allocates its lists, so callers
 * never set it up by hand. The static Draw methods also work on their own: each makes sure the
 * shared line material exists, binds it and emits one GL batch in a single color. ArrowOnlyGizmo
 * draws through Gizmos instead.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The goal is to make a convenient library of methods for overlaying lines onto the screen for debugging.
/// see http://answers.unity3d.com/questions/8338/how-to-draw-a-line-using-script.html
/// </summary>
public class DebugOverlay : MonoBehaviour
{
	static private DebugOverlay _instance = null;

	/// <summary>
	/// Parallel lists: points[i] is drawn with pointColors[i], and lineStarts[i], lineEnds[i] and
	/// lineColors[i] form one segment, so each add or clear must touch every list of its group or
	/// OnGUI indexes out of range.
	/// </summary>
	private List<Vector3> points;
	private List<Vector3> lineStarts;
	private List<Vector3> lineEnds;

	private List<Color> pointColors;
	private List<Color> lineColors;
	private bool initialized;

	static public DebugOverlay Instance
	{
		get
		{
			// Lookup order is the cached component, then a scene object named "DebugOverlay", then
			// a new object; the component is added only if that object lacks it, and Initialize
			// runs right after so the lists exist before any Add call or OnGUI reads them.
			if (_instance == null)
			{
				GameObject dbGO = GameObject.Find("DebugOverlay");

				if (dbGO == null)
					dbGO = new GameObject("DebugOverlay");

				DebugOverlay result = dbGO.GetComponent<DebugOverlay>();

				if (result == null)
					result = dbGO.AddComponent<DebugOverlay>();

				_instance = result;

				_instance.Initialize();
			}

			return _instance;
		}
	}

	public static void ClearPoints()
	{
		DebugOverlay debugOverlay = Instance;	//auto-create debug overlay if it's not there yet
		debugOverlay.points.Clear();
		debugOverlay.pointColors.Clear();
	}

	/// <summary>
	/// Adds a point (small cube) at the provided location in the desired color to the next EndFrame() point draw batch.
	/// </summary>
	/// <param name="point"></param>
	/// <param name="color"></param>
	public static void AddPoint(Vector3 point, Color color)
	{
		DebugOverlay debugOverlay = Instance;	//auto-create debug overlay if it's not there yet
		debugOverlay.points.Add(point);
		debugOverlay.pointColors.Add(color);
	}

	public static void ClearLines()
	{
		DebugOverlay debugOverlay = Instance;	//auto-create debug overlay if it's not there yet
		debugOverlay.lineStarts.Clear();
		debugOverlay.lineEnds.Clear();
		debugOverlay.lineColors.Clear();
	}

	public static void AddLine(Vector3 start, Vector3 end, Color color)
	{
		DebugOverlay debugOverlay = Instance;	//auto-create debug overlay if it's not there yet
		debugOverlay.lineStarts.Add(start);
		debugOverlay.lineEnds.Add(end);
		debugOverlay.lineColors.Add(color);
	}

	void Initialize()
	{
		points = new List<Vector3>();
		lineStarts = new List<Vector3>();
		lineEnds = new List<Vector3>();

		pointColors = new List<Color>();
		lineColors = new List<Color>();
	}

	void OnGUI()
	{
		// Nothing is removed here, so the same cubes, 0.6 units wide, and lines reappear on each
		// OnGUI call until ClearPoints or ClearLines runs.
		for (int i = 0; i < points.Count; i++)
			DrawGLCube(points[i], 0.6f, pointColors[i]);

		for (int i = 0; i < lineStarts.Count; i++)
			DrawGLLine(lineStarts[i], lineEnds[i], lineColors[i]);
	}


	/// <summary>
	/// Shared by every Draw method and created lazily; the implicit bool test in CreateLineMaterial
	/// treats a destroyed material as missing, so it gets rebuilt.
	/// </summary>
	static Material _lineMaterial;
	public static void CreateLineMaterial()
	{
		if (!_lineMaterial)
		{
			Shader shader = Shader.Find("Hidden/Internal-Colored");
			_lineMaterial = new Material(shader);
			
			// HideAndDontSave keeps the material out of the hierarchy and saved scenes and away
			// from unused-asset unloading, so the single instance lives on across scenes.
			_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			// Turn on alpha blending
			_lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			// Standard alpha blending, src times srcAlpha plus dst times one minus srcAlpha, so a
			// color with alpha 0.5 draws half-transparent over the scene.
			_lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			
			// Turn backface culling off
			_lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
			
			// Turn off depth writes
			_lineMaterial.SetInt("_ZWrite", 0);
		}
	}

	public static void DrawGLArrow(Vector3 pos, Vector3 pos2, Color color)
	{
		CreateLineMaterial();

		Vector3 forward = (pos2 - pos).normalized;
		// Both are unit vectors turned 150 and 210 degrees about the local up axis from forward,
		// pointing back 30 degrees to each side; with pos (0,0,0) and pos2 (0,0,5), direction1 is
		// (0.5,0,-0.866), so the first head line runs from (0.5,0,3.134) to pos2, since -forward
		// and +forward cancel on its second vertex.
		Vector3 direction1 = (Quaternion.LookRotation(forward)*Quaternion.Euler(0, 150, 0)) * new Vector3(0, 0, 1);
		Vector3 direction2 = (Quaternion.LookRotation(forward)*Quaternion.Euler(0, 210, 0)) * new Vector3(0, 0, 1);
		
		
		// Apply the line material
		GL.Begin(GL.LINES);
		
		_lineMaterial.SetPass(0);
		
		GL.Color(color);
	
		GL.Vertex(pos);
		GL.Vertex(pos2);
		
		GL.Vertex(pos2 - forward + direction1);
		GL.Vertex(pos2 - forward + forward);
		
		GL.Vertex(pos2 - forward + direction2);
		GL.Vertex(pos2 - forward + forward);
		
		GL.End();
		
	}


	/// <summary>
	/// Emits the six faces of an axis-aligned cube centered on pos as 24 quad vertices, each corner
	/// offset by half of size; size 0.6 at (1,2,3) spans x 0.7 to 1.3, y 1.7 to 2.3 and z 2.7 to
	/// 3.3, and the material's culling is off so no face is hidden by winding.
	/// </summary>
	public static void DrawGLCube(Vector3 pos, float size, Color color)
	{
		CreateLineMaterial();
		
		// Apply the line material
		GL.Begin(GL.QUADS);
		
		_lineMaterial.SetPass(0);
		
		GL.Color(color);


		//front face
		GL.Vertex(new Vector3(pos.x-size/2, pos.y-size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y-size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y+size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y+size/2, pos.z-size/2));

		//up face
		GL.Vertex(new Vector3(pos.x-size/2, pos.y+size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y+size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y+size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y+size/2, pos.z+size/2));
		
		//down face
		GL.Vertex(new Vector3(pos.x-size/2, pos.y-size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y-size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y-size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y-size/2, pos.z+size/2));

		//back face
		GL.Vertex(new Vector3(pos.x-size/2, pos.y-size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y-size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y+size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y+size/2, pos.z+size/2));
		
		//left face
		GL.Vertex(new Vector3(pos.x-size/2, pos.y-size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y-size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y+size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x-size/2, pos.y+size/2, pos.z-size/2));

		//right face
		GL.Vertex(new Vector3(pos.x+size/2, pos.y-size/2, pos.z-size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y-size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y+size/2, pos.z+size/2));
		GL.Vertex(new Vector3(pos.x+size/2, pos.y+size/2, pos.z-size/2));


		GL.End();
	}

	public static void DrawGLQuad(Vector3 pos1, Vector3 pos2, Vector3 pos3, Vector3 pos4, Color color)
	{
		CreateLineMaterial();

		GL.Begin(GL.QUADS);

		_lineMaterial.SetPass(0);

		GL.Color(color);
		// The order pos1, pos3, pos4, pos2 makes pos1 and pos4 diagonal corners; pos1 (0,0,0),
		// pos2 (1,0,0), pos3 (0,1,0) and pos4 (1,1,0) give the unit square.
		UnityEngine.GL.Vertex(pos1);
		UnityEngine.GL.Vertex(pos3);
		UnityEngine.GL.Vertex(pos4);
		UnityEngine.GL.Vertex(pos2);

		GL.End();
	}

	public static void DrawGLLine(Vector3 pos, Vector3 pos2, Color color)
	{
		CreateLineMaterial();

		// Apply the line material
		GL.Begin(GL.LINES);
		
		_lineMaterial.SetPass(0);
		
		GL.Color(color);

		GL.Vertex(pos);
		GL.Vertex(pos2);

		GL.End();
	}

	static public void ArrowOnlyGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20)
	{
		// A zero direction gives LookRotation nothing to orient by, so no head is drawn.
		if (direction != Vector3.zero)
		{
			// Turning 180 plus or minus arrowHeadAngle degrees from direction aims each ray back
			// and outward from the tip pos + direction; with the default 20, each sits 20 degrees
			// off the reversed direction.
			Vector3 right = (Quaternion.LookRotation(direction)*Quaternion.Euler(0, 180 + arrowHeadAngle, 0)) * new Vector3(0, 0, 1);
			Vector3 left = (Quaternion.LookRotation(direction)*Quaternion.Euler(0, 180 - arrowHeadAngle, 0)) * new Vector3(0, 0, 1);

			Gizmos.DrawRay(pos + direction, right * arrowHeadLength);
			Gizmos.DrawRay(pos + direction, left * arrowHeadLength);
		}
	}
}
