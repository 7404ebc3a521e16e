/*
 * Simulates a soft mesh that dents where other bodies touch it and then springs back.
 * OnCollisionStay records contact points in local space. Update pushes every vertex away from each
 * recorded point through AddDeformingForce, pulls each vertex toward its rest shape with a damped
 * spring in UpdateVertex, and writes the result back to the mesh. The force, spring and damping
 * constants are drawn at random in Start and again whenever TacFollowAgent2.reset is 1, and this
 * class then lowers that flag.
 */
using System;
using Google.Protobuf;
using Grpc.Core;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(MeshFilter))]
public class MeshDeformer1 : MonoBehaviour {

    private Mesh deformingMesh;
    private MeshCollider meshCollider;
    public int MaximumContactPoints = 100;

    private Vector3[] originalVertices, displacedVertices;
    private Vector3[] vertexVelocities;

    /// <summary>
    /// These are base values; the constants actually used are drawn within ±random_range of them,
    /// e.g. force in 16..24, springForce in 24..36 and damping in 16..24.
    /// </summary>
    private float force0 = 20.0f;
    private float springForce0 = 30.0f;
    private float damping0 = 20.0f;
    private float random_range = 0.2f;      // set parameters randomization range
    public float impulse_scale;
    private float factor = 0.2f;        // weighting nearby vertices

    private int NumContactPoints;
    private float uniformScale = 1f;    // object scale
    private Vector3[] contact_points;
    private Vector3 impulse;
    private float agent_reset;

    // randomization variable
    float force;
    float springForce;
    float damping;

    void Start()
    {
        deformingMesh = GetComponent<MeshFilter>().mesh;

        meshCollider = GetComponent<MeshCollider>();

        originalVertices = deformingMesh.vertices;
        displacedVertices = new Vector3[originalVertices.Length];

        for (int i = 0; i < originalVertices.Length; i++)
        {
            displacedVertices[i] = originalVertices[i];
        }
        vertexVelocities = new Vector3[originalVertices.Length];
        impulse = Vector3.zero;
        impulse_scale = 5.0f;

        contact_points = new Vector3[MaximumContactPoints];
        for (int i = 0; i < MaximumContactPoints; i ++)
        {
            contact_points[i] = Vector3.zero;
        }

        // randomization initialization
        force = UnityEngine.Random.Range(force0 * (1.0f - random_range), force0 * (1.0f + random_range));
        springForce = UnityEngine.Random.Range(springForce0 * (1.0f - random_range), springForce0 * (1.0f + random_range));
        damping = UnityEngine.Random.Range(damping0 * (1.0f - random_range), damping0 * (1.0f + random_range));

        Debug.Log("Deformation Parameters: force " + force + " springForce " + springForce + " damping " + damping );

    }

    // collision processing
    void OnCollisionStay(Collision collision) {

        // GetContacts fills the array and returns the contact count, and Update later loops over
        // that many entries.
        NumContactPoints = collision.GetContacts(collision.contacts);
        impulse = collision.impulse;

        for (int i = 0; i < NumContactPoints; i++)
        {
            contact_points[i] = transform.InverseTransformPoint(collision.GetContact(i).point);
        }
    }
    

    public void AddDeformingForce(Vector3 point, float force, Vector3 impulse, float impulse_scale)
    {
        for (int i = 0; i < displacedVertices.Length; i++)
        {
            AddForceToVertex(i, point, force, impulse, impulse_scale);
        }

    }

    void AddForceToVertex(int i, Vector3 point, float force, Vector3 impulse, float impulse_scale)
    {
        Vector3 pointToVertex = displacedVertices[i] - point;
        pointToVertex *= uniformScale;
        // At timeScale 4, a force of 20 acts as 5.
        force = force / Time.timeScale;
        // decay of force with distance
        float attenuated_force = (factor * force / (1.0f + pointToVertex.magnitude) + (1.0f - factor) * force / (1.0f + pointToVertex.sqrMagnitude)) * Time.fixedDeltaTime;
        // This blends a 20% inverse-distance falloff with an 80% inverse-square falloff. With
        // force 20, timeScale 1 and fixedDeltaTime 0.02, a vertex 1 unit away gains (2+8)*0.02 =
        // 0.2 of speed away from the contact, and one 3 units away gains (1+1.6)*0.02 = 0.052. A
        // vertex lying exactly at the contact gets no push.
        vertexVelocities[i] += pointToVertex.normalized * attenuated_force;
        
    }



    void Update()
    {
        for (int i = 0; i < NumContactPoints; i++)
        {
            // A zero vector marks an empty slot, so a contact exactly at the local origin is
            // skipped.
            if (contact_points[i] != Vector3.zero){
                AddDeformingForce(contact_points[i], force, impulse, impulse_scale);
                contact_points[i] = Vector3.zero;
            }
        }
        if (NumContactPoints > 0)
        {
            // Reassigning sharedMesh rebuilds the collider. This runs before this frame's vertices
            // are written, so the collider takes the previous frame's shape.
            meshCollider.sharedMesh = deformingMesh;
        }
        impulse = Vector3.zero;

        uniformScale = transform.localScale.x;
        for (int i = 0; i < displacedVertices.Length; i++)
        {
            UpdateVertex(i);
        }
        // This is cleared only after UpdateVertex has used it to pick the spring strength.
        NumContactPoints = 0;
        

        deformingMesh.vertices = displacedVertices;
        deformingMesh.RecalculateNormals();

        // This is the reset handshake: the agent raises this flag in AgentReset, and this class
        // lowers it after drawing new constants.
        if (TacFollowAgent2.reset == 1){
            // randomization initialization
            force = UnityEngine.Random.Range(force0 * (1.0f - random_range), force0 * (1.0f + random_range));
            springForce = UnityEngine.Random.Range(springForce0 * (1.0f - random_range), springForce0 * (1.0f + random_range));
            damping = UnityEngine.Random.Range(damping0 * (1.0f - random_range), damping0 * (1.0f + random_range));
            TacFollowAgent2.reset = 0;
            Debug.Log("Deformation Parameters: force " + force + " springForce " + springForce + " damping " + damping);
        }
    }

    void UpdateVertex(int i)
    {
        Vector3 velocity = vertexVelocities[i];
        Vector3 displacement = displacedVertices[i] - originalVertices[i];
        if (NumContactPoints == 0)
        {
            // With no contact this frame, the spring sees ten times the displacement, so the mesh
            // recovers faster when untouched.
            displacement *= 10.0f * uniformScale;
        }
        else{
            displacement *= uniformScale;
        }
        // Spring force
        velocity -= displacement * springForce * Time.fixedDeltaTime;
        // Damping
        velocity *= 1f - damping * Time.fixedDeltaTime;
        
        // With damping 20 and fixedDeltaTime 0.02, the velocity keeps 60% each step, after the
        // spring has pulled it toward the rest position.
        vertexVelocities[i] = velocity;

        // Dividing by uniformScale turns the scaled velocity back into local mesh units.
        displacedVertices[i] += velocity * Time.deltaTime/uniformScale;

    }
}
