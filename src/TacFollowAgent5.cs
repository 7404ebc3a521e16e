/*
 * ML-Agents agent that moves its rigidbody on two action values and also senses touch.
 * OnCollisionEnter averages the contact points relative to the reference point (position plus
 * delta), and CollectObservations reports that average once, then clears it. The other
 * observations are the reference point and each listed vertex relative to it. AgentAction adds
 * quadratic path bands and a distance term to a base of 2*reward_offset. It ends the episode at
 * Target, outside a bounding box, beyond 50 units from the origin, or below y 0.
 */
using System.Collections.Generic;
using UnityEngine;
using MLAgents;

public class TacFollowAgent5 : Agent
{
    private Rigidbody rb;

    public Rigidbody Target;
    private Vector3[] vertices;
    private Mesh mesh;
    private List<float> observation = new List<float>();
    public float speed = 1.0f;
    public float reward_offset = 5.0f;
    public float run_away_punish = -50.0f;

    private int[] vertex_list = new int[] { 2386, 4249, 4064, 3888, 3730, 3582, 2581, 3406, 4284, 4101, 3925, 3768, 3631, 2777, 2547, 2337, 4320, 4136, 3959, 3804, 3662, 2948, 2741, 2515, 3392, 4356, 4169, 3996, 3840, 3680, 3102, 2911, 2707, 2484, 2304, 4387, 4201, 4013, 3823, 3646, 3238, 3069, 2876, 2671, 2450, 2275, 4404, 4186, 3979, 3786, 6578, 3213, 3034, 2846, 2635, 2435, 2287, 4372, 4153, 3943, 3758, 3170, 3000, 2829, 2653, 2467, 2321, 4338, 4118, 3907, 3152, 3017, 2860, 2689, 2499, 2353, 4302, 4083, 3186, 3051, 2893, 2723, 2530, 2371, 4266, 3221, 3084, 2931, 2760, 2563, 2404 };

    //define the center pin position
    public Vector3 delta;

    private int NumContactPoints;
    public static int reset;
    private Vector3 CentralPinPos;
    private float movement;
    /// <summary>
    /// Average contact offset from the latest collision start; it is zero when nothing has been
    /// averaged since the last observation.
    /// </summary>
    private Vector3 average_contact = Vector3.zero;


    void Start()
    {
        rb = GetComponent<Rigidbody>();
        mesh = GetComponent<MeshFilter>().mesh;
        vertices = mesh.vertices;
        reset = 0;
    }


    public override void AgentReset()
    {
        CentralPinPos = new Vector3(0.0f, 1.0f, 0.0f);
        transform.position = CentralPinPos - delta;
        rb.velocity = Vector3.zero;
        NumContactPoints = 0;
        reset = 1;
        Debug.Log("Reset");
    }
    public override void CollectObservations()
    {
        CentralPinPos = transform.position + delta;
        AddVectorObs(average_contact);
        // Cleared right after being observed, so a single collision shows up in only one
        // observation.
        average_contact = Vector3.zero;
        Debug.Log("average_contact: " + average_contact);
        AddVectorObs(CentralPinPos);
        Debug.Log("ceter pin: " + CentralPinPos);
        for (int i = 0; i < vertex_list.Length; i++)
        {
            // Taken relative to the reference point, so these values stay unchanged when the body
            // purely translates without deforming.
            AddVectorObs(transform.TransformPoint(vertices[vertex_list[i]])-CentralPinPos);
        }
        Debug.Log("pin position: " + transform.TransformPoint(vertices[vertex_list[45]]));
    }

    //get collision number
    void OnCollisionEnter(Collision collision)
    {
        average_contact = Vector3.zero;
        NumContactPoints = collision.contacts.Length;
        Debug.Log("Collide: " + NumContactPoints);
        CentralPinPos = transform.position + delta;
        // Averages only when more than two points touch; with one or two, the average stays at the
        // zero set above. E.g. offsets (3,0,0), (0,0,3) and (0,0,0) average to (1,0,1).
        if (NumContactPoints > 2)
        {
            for (int i = 0; i < NumContactPoints; i++)
            {
                average_contact += collision.contacts[i].point - CentralPinPos;

            }
            average_contact = average_contact / NumContactPoints;
        }
    }


    void Update()
    {
        vertices = mesh.vertices;
    }

    public override void AgentAction(float[] vectorAction, string textAction)
    {
        // discrete action space
        movement = speed * Time.fixedDeltaTime;
        Debug.Log("speed:" + vectorAction);
        Vector3 new_position = transform.position + new Vector3(movement * vectorAction[0], 0, movement * vectorAction[1]);
        rb.MovePosition(new_position);
        CentralPinPos = new_position + delta;
        float x = CentralPinPos[0];
        float z = CentralPinPos[2];

        // E.g. at (2,1,0) with the target 3 away: 10 + 2 - 7 + (5 - 3) = 7.
        float reward = 2.0f * reward_offset;
        if (x > 0 && x < 4) 
        {
            reward += 2.0f - Mathf.Pow(z,2);
        }
        if (z > -7 && z < 1)
        {
            reward += 2.0f - Mathf.Pow(x-5,2);
        }
        if (x > 4 && x < 12)
        {
            reward += 2.0f - Mathf.Pow(z+8, 2);
        }

        // target distance
        float distance = Vector3.Distance(Target.position, CentralPinPos);
        reward += reward_offset - distance;

        
        // running away punishment
        float distance_origin = Vector3.Distance(Vector3.zero, CentralPinPos);
        if (distance_origin > 50.0f) 
        {
            reward += run_away_punish;
            Done();
        }  
        
        
        // touch target terminal condition
        SetReward(reward);
        if (distance < 1.0f)
        {
            Done();
        }


        // curve terminals
        if (z > 2.0f || z < -10.0f || x < -2.0f || x > 14.0f)
        {
            // The box x -2..14, z -10..2 bounds the reference point, and leaving it ends the
            // episode.
            Done();
        }

        // dropped pin terminal condition
        if (transform.position.y < 0)
        {
            Done();
        }

    }
}
