/*
 * Each frame, logs which mesh vertex, taken in world space, lies closest to Marker and how far
 * away it is.
 */
using UnityEngine;
public class PinVertex : MonoBehaviour
{
    private Vector3[] vertices;
    private Mesh mesh;
    public Rigidbody Marker;


    // Start is called before the first frame update
    void Start()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        // The vertices are read once here, so later changes to the mesh are not seen.
        vertices = mesh.vertices;  
        
    }

    // Update is called once per frame
    void Update()
    {
        
        // Starting at 100 means that if every vertex is at least 100 away, index 0 and distance
        // 100 are logged.
        float min_distance = 100f;
        int min_index = 0;
        for (int i = 0; i < vertices.Length; i++)
        {
            float distance = Vector3.Distance(transform.TransformPoint(vertices[i]), Marker.transform.position);
            if (distance < min_distance)
            {
                min_distance = distance;
                min_index = i;
            }
        }
        Debug.Log("min distance vertex index:  " + min_index + "  min distance: " + min_distance);       
    }
}
