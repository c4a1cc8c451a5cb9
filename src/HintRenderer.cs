/*
 * Builds one combined mesh from scaled, moved copies of a cube and shows it with a pulsing
 * material. Initialize must run first: it loads the cube into a reusable buffer mesh and starts
 * hidden. AppendBox feeds boxes to the builder and flags a rebuild, and LateUpdate, which runs
 * only while Show has enabled the component, animates the material and rebuilds the displayed mesh
 * when flagged.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class HintRenderer : MonoBehaviour
{
    public bool IsVisible { get { return this.enabled; } }

    [SerializeField] private Mesh cubeMesh;

    private MeshBuilder meshBuilder;
    private bool initialized;
    private MeshRenderer mr;
    private MeshFilter mf;
    private Mesh bufferMesh;
    private Mesh meshA;
    private Vector3[] vertices;

    private float timePassed;

    private bool meshUpdated;

    public void Initialize()
    {
        if (this.initialized)
            return;

        this.initialized = true;
        this.meshBuilder = new MeshBuilder();
        this.mr = GetComponent<MeshRenderer>();
        this.mf = GetComponent<MeshFilter>();

        this.mr.sharedMaterial = LevelManager.HintEffectMaterial;

        this.bufferMesh = new Mesh();
        this.meshBuilder.LoadMesh(this.cubeMesh);
        this.meshBuilder.PopulateMesh(this.bufferMesh);
        this.meshBuilder.Clear();

        this.vertices = new Vector3[this.bufferMesh.vertexCount];

        this.meshA = new Mesh();

        this.mr.enabled = false;
        this.enabled = false;
    }

	public void ClearData()
    {
        this.meshBuilder.Clear();
    }

    public void Hide()
    {
        this.enabled = false;
        this.mr.enabled = false;
    }

    public void Show()
    {
        this.timePassed = 0;
        this.enabled = true;
        this.mr.enabled = true;
    }

    public void AppendBox(Vector3 position, Vector3 scale)
    {
        this.meshUpdated = true;

        var verts = this.cubeMesh.vertices;
        for (int i = 0; i < this.vertices.Length; i++)
        {
            // Example: a cube vertex at (0.5, 0.5, 0.5) with position (2, 0, 0) and scale (4, 1,
            // 1) becomes (4, 0.5, 0.5).
            this.vertices[i].x = position.x + verts[i].x * scale.x;
            this.vertices[i].y = position.y + verts[i].y * scale.y;
            this.vertices[i].z = position.z + verts[i].z * scale.z;
        }

        this.bufferMesh.vertices = this.vertices;
        this.meshBuilder.AppendMesh(this.bufferMesh);
    }

    private void LateUpdate()
    {
        this.timePassed += Time.deltaTime;
        if (this.timePassed > 2.5f)
        {
            this.timePassed -= 2.5f;
        }
        float amount = this.timePassed / 2.5f;
        // Lerp clamps its factor, so 1.7 * amount reaches 1 about 1.47 seconds into each
        // 2.5-second cycle and _VertPush then holds 0.52 until the wrap; setting it on the shared
        // material affects every renderer using that material.
        this.mr.sharedMaterial.SetFloat("_VertPush", Mathf.Lerp(-0.05f, 0.52f, 1.7f * amount));

        if (this.meshUpdated)
        {
            this.meshUpdated = false;

            if (!this.mr.enabled)
            {
                this.mr.enabled = true;
            }

            this.meshBuilder.PopulateMesh(this.meshA);
            this.mf.sharedMesh = this.meshA;
        }
    }
}
