/*
 * Builds a path mesh from scaled copies of one cube mesh and renders that path into plain or
 * glowing thumbnails. Boxes go into a persistent builder, kept until ClearData, or a volatile one
 * that lasts only until the next rebuild. LateUpdate merges both into one of two alternating
 * meshes whenever something was appended. Initialize must run before any other call, since it
 * creates the builders, caches components and makes the buffer the append methods write into.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PathRenderer : MonoBehaviour {

	#region FIELDS

	[SerializeField]
	private Mesh cubeMesh;

	[SerializeField]
	private Camera renderCamera;

	private MeshBuilder volatileMeshBuilder;
	private MeshBuilder persistentMeshBuilder;

	private bool initialized;
	private bool meshUpdated;

	// Additional reference cache
	private MeshRenderer mr;
	private MeshFilter mf;
	private ParticleSystem ps;

	// Computation reuse objects
	private Mesh bufferMesh;
	private Vector3[] vertices;

	// Swapable meshes to avoid flickering at render
	private Mesh meshA;
	private Mesh meshB;
	private bool meshSwapFlag;

	// Cached layer id
	private int pathLayer;

	// Additional shaders for rendering
	private Shader unlitShader;

	// Custom materials for post-process glow
	private Material blurMaterial;
	private Material addMaterial;

	/// <summary>
	/// Sum of scale.x + scale.y + scale.z over persistent boxes only; EmitParticles turns it into a
	/// particle count.
	/// </summary>
	private float totalEdgeLength;

	#endregion


	#region METHODS

	/// <summary>
	/// Later calls return at once. Loading the cube and populating bufferMesh gives a template mesh
	/// whose vertices the append methods overwrite; the builder is cleared so that load never shows
	/// as a box.
	/// </summary>
	public void Initialize() {
		if (initialized) {
			return;
		}
		initialized = true;

		volatileMeshBuilder = new MeshBuilder();
		persistentMeshBuilder = new MeshBuilder();

		mr = GetComponent<MeshRenderer>();
		mf = GetComponent<MeshFilter>();
		ps = GetComponent<ParticleSystem>();
		mr.sharedMaterial = LevelManager.PathMaterial;

		bufferMesh = new Mesh();
		volatileMeshBuilder.LoadMesh(cubeMesh);
		volatileMeshBuilder.PopulateMesh(bufferMesh);
		volatileMeshBuilder.Clear();
		vertices = new Vector3[bufferMesh.vertexCount];

		meshA = new Mesh();
		meshB = new Mesh();

		pathLayer = LayerMask.NameToLayer("Path");
		unlitShader = Shader.Find("Unlit/Color");
		blurMaterial = new Material(Shader.Find("Custom/Postprocessing/Gauss 5x5 Optimized"));
		addMaterial = new Material(Shader.Find("Custom/Postprocessing/Add"));

		LevelManager.Instance.OnLevelLoadFinished += HandleOnLevelLoadFinished;
	}

	private void HandleOnLevelLoadFinished() {
		ClearData();
	}

	public void ClearData() {
		totalEdgeLength = 0;
		volatileMeshBuilder.Clear();
		persistentMeshBuilder.Clear();
	}

	public void SetMaterial(Material material) {
		mr.sharedMaterial = material;
	}

	public void SetCameraOffset(Vector3 offset) {
		// The camera goes back to a fixed local position before translating, so repeated calls
		// replace the offset instead of adding to it.
		renderCamera.transform.localPosition = new Vector3(350, 350, -350);
		renderCamera.transform.Translate(offset, Space.Self);
	}

	public void SetCameraScale(float scale) {
		renderCamera.orthographicSize = 6.0f * scale;
	}

	public void Hide() {
		mr.enabled = false;
	}

	public void Show() {
		mr.enabled = true;
	}

	public void EmitParticles() {
		// The persistent boxes become the particle shape mesh, then 15 particles are emitted per
		// unit: boxes scaled (1,1,1) and (2,1,1) give 3 + 4 = 7, so 105 particles.
		persistentMeshBuilder.PopulateMesh(ps.shape.mesh);
		ps.Emit((int) (15 * totalEdgeLength));
	}

	public void AppendPersistentBox(Vector3 position, Vector3 scale) {
		// Each cube vertex is scaled per axis, then offset by position: a vertex (0.5, -0.5, 0.5)
		// with scale (2, 1, 1) at (3, 0, 0) becomes (4, -0.5, 0.5).
		meshUpdated = true;
		Vector3[] vxlist = cubeMesh.vertices;
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i].x = position.x + vxlist[i].x * scale.x;
			vertices[i].y = position.y + vxlist[i].y * scale.y;
			vertices[i].z = position.z + vxlist[i].z * scale.z;
		}

		totalEdgeLength += scale.x + scale.y + scale.z;
		bufferMesh.vertices = vertices;
		persistentMeshBuilder.AppendMesh(bufferMesh);
	}

	public void AppendBox(Vector3 position, Vector3 scale) {
		meshUpdated = true;
		Vector3[] vxlist = cubeMesh.vertices;
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i].x = position.x + vxlist[i].x * scale.x;
			vertices[i].y = position.y + vxlist[i].y * scale.y;
			vertices[i].z = position.z + vxlist[i].z * scale.z;
		}

		bufferMesh.vertices = vertices;
		volatileMeshBuilder.AppendMesh(bufferMesh);
	}

	private void LateUpdate() {
		if (!meshUpdated) {
			return;
		}
		meshUpdated = false;

		if (!mr.enabled) {
			mr.enabled = true;
		}
		// Persistent boxes are appended to the volatile builder before populating, so the shown
		// mesh holds both sets; only the volatile builder is cleared afterwards.
		meshSwapFlag = !meshSwapFlag;
		volatileMeshBuilder.AppendBuilder(persistentMeshBuilder);
		volatileMeshBuilder.PopulateMesh(meshSwapFlag ? meshA : meshB);
		mf.sharedMesh = meshSwapFlag ? meshA : meshB;
		volatileMeshBuilder.Clear();
	}

	public void RenderThumbnail(RenderTexture renderTexture) {
		// Clearing meshUpdated drops a rebuild pending this frame, so the persistent-only mesh
		// built here stays assigned; the previous layer is restored and the renderer left
		// disabled.
		meshUpdated = false;
		int pathLayerBackup = gameObject.layer;
		gameObject.layer = pathLayer;
		mr.enabled = true;

		persistentMeshBuilder.PopulateMesh(meshSwapFlag ? meshA : meshB);
		mf.sharedMesh = meshSwapFlag ? meshA : meshB;

		renderCamera.gameObject.SetActive(true);
		renderCamera.targetTexture = renderTexture;
		renderCamera.RenderWithShader(unlitShader, string.Empty);
		gameObject.layer = pathLayerBackup;
		renderCamera.gameObject.SetActive(false);

		mr.enabled = false;
	}

	public void RenderGlowingThumbnail(RenderTexture renderTexture) {
		meshUpdated = false;
		int pathLayerBackup = gameObject.layer;
		gameObject.layer = pathLayer;
		mr.enabled = true;

		persistentMeshBuilder.PopulateMesh(meshSwapFlag ? meshA : meshB);
		mf.sharedMesh = meshSwapFlag ? meshA : meshB;

		// A tenth of the target size, truncated and single-channel: a 512x256 target gives 51x25.
		RenderTexture blurSourceRt =
			RenderTexture.GetTemporary(
				(int) (renderTexture.width * 0.1f),
				(int) (renderTexture.height * 0.1f),
				0,
				RenderTextureFormat.R8
			);
		RenderTexture blurTargetRt =
			RenderTexture.GetTemporary(
				(int) (renderTexture.width * 0.1f),
				(int) (renderTexture.height * 0.1f),
				0,
				RenderTextureFormat.R8
			);

		// The sharp render goes to a texture of its own, so the add pass below never samples the
		// texture it writes.
		RenderTexture sharpRt = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height, 0);

		renderCamera.gameObject.SetActive(true);
		renderCamera.targetTexture = sharpRt;
		renderCamera.Render();
		renderCamera.gameObject.SetActive(false);

		// The sharp render is downsampled, then blurred into the second small texture, which the
		// add pass combines with the full-size sharp render.
		Graphics.Blit(sharpRt, blurSourceRt);
		Graphics.Blit(blurSourceRt, blurTargetRt, blurMaterial);
		blurSourceRt.DiscardContents();

		// The sharp render is added back on top of the blurred copy, written into the target
		// texture.
		addMaterial.SetTexture("_AddTex", sharpRt);
		Graphics.Blit(blurTargetRt, renderTexture, addMaterial);
		blurTargetRt.DiscardContents();

		RenderTexture.ReleaseTemporary(blurSourceRt);
		RenderTexture.ReleaseTemporary(blurTargetRt);
		RenderTexture.ReleaseTemporary(sharpRt);

		gameObject.layer = pathLayerBackup;
		renderCamera.gameObject.SetActive(false);

		mr.enabled = false;
	}

	#endregion

}
