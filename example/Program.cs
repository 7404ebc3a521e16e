// The start: plays Unity's part for one scene (builds it, runs its frames, reports the skin's contacts with
// the ground) and the trainer's (the same action every step).
// dotnet run --project example -- AGENT [STEPS] [AX AZ]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using MLAgents;
using UnityEngine;

public class SensorScene
{
    public static readonly string[] Agents = { "TacFollowAgent2", "TacFollowAgent3", "TacFollowAgent4", "TacFollowAgent5", "TacReal" };
    // the central pin, vertex_list[45]
    public const int CentralPin = 2275;
    // the skin's bottom is 1 below the sensor's origin, so at reset it sinks 0.005 into the ground
    public static readonly Vector3 Delta = new Vector3(0f, 0.005f, 0f);

    public readonly Scene scene = new Scene();
    public readonly GameObject sensor, camera, academy;
    public readonly Agent agent;
    bool started, touching;

    public SensorScene(string agentName, float ax, float az)
    {
        sensor = new GameObject("Sensor", scene);
        sensor.transform.position = new Vector3(0f, 1f, 0f) - Delta;
        sensor.AddComponent<MeshFilter>().mesh = new Mesh { vertices = Bowl() };
        sensor.AddComponent<MeshCollider>();
        sensor.AddComponent<Rigidbody>();
        sensor.AddComponent<MeshDeformer1>();
        agent = agentName switch
        {
            "TacFollowAgent2" => sensor.AddComponent<TacFollowAgent2>(),
            "TacFollowAgent3" => sensor.AddComponent<TacFollowAgent3>(),
            "TacFollowAgent4" => sensor.AddComponent<TacFollowAgent4>(),
            "TacFollowAgent5" => sensor.AddComponent<TacFollowAgent5>(),
            "TacReal" => sensor.AddComponent<TacReal>(),
            _ => throw new ArgumentException("no agent " + agentName),
        };
        // as the scene sets the agent's fields
        agent.GetType().GetField("delta").SetValue(agent, Delta);
        agent.GetType().GetField("Target")?.SetValue(agent, Body("Target", new Vector3(12f, 1f, -8f)));
        Vector3 pin = sensor.transform.TransformPoint(sensor.GetComponent<MeshFilter>().mesh.vertices[CentralPin]);
        sensor.AddComponent<PinVertex>().Marker = Body("Marker", pin);

        camera = new GameObject("Camera", scene);
        camera.transform.position = new Vector3(0f, 5f, -5f);
        camera.AddComponent<CameraFollow>().target = sensor.transform;

        academy = new GameObject("Academy", scene);
        academy.AddComponent<SoftAcademy>().trainer = a => new[] { ax, az };
        academy.AddComponent<AdjustTrainingTimescale>();
    }

    // a blank placeholder for the skin model: a shallow bowl grid of 83 x 83 vertices over [-1, 1]
    static Vector3[] Bowl()
    {
        const int n = 83;
        Vector3[] vertices = new Vector3[n * n];
        for (int i = 0; i < vertices.Length; i++)
        {
            float x = -1f + 2f * (i % n) / (n - 1), z = -1f + 2f * (i / n) / (n - 1);
            vertices[i] = new Vector3(x, 0.5f * (x * x + z * z) - 1f, z);
        }
        return vertices;
    }

    Rigidbody Body(string name, Vector3 position)
    {
        Rigidbody body = new GameObject(name, scene).AddComponent<Rigidbody>();
        body.position = position;
        return body;
    }

    // Start on every object before the first frame; then FixedUpdate (the academy steps the agent), the physics step
    // (the bodies' moves, the contacts), Update
    public void Frame(params KeyCode[] keys)
    {
        if (!started) Send("Start");
        started = true;
        Input.SetKeysDown(keys);
        Send("FixedUpdate");
        scene.Simulate();
        Contacts();
        Send("Update");
    }

    void Send(string message)
    {
        foreach (GameObject o in scene.objects.ToArray()) o.SendMessage(message);
    }

    // stands in for the physics engine: the skin's vertices, as deformed, that reach the ground plane y = 0
    void Contacts()
    {
        int max = sensor.GetComponent<MeshDeformer1>().MaximumContactPoints;
        Vector3[] points = sensor.GetComponent<MeshFilter>().mesh.vertices
            .Select(sensor.transform.TransformPoint).Where(p => p.y <= 0f).Take(max).ToArray();
        bool entering = !touching;
        touching = points.Length > 0;
        if (touching) sensor.SendMessage(entering ? "OnCollisionEnter" : "OnCollisionStay", new Collision(points));
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !SensorScene.Agents.Contains(args[0]))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- AGENT [STEPS] [AX AZ]\nAGENT: " + string.Join(", ", SensorScene.Agents));
            return 2;
        }
        int steps = args.Length > 1 ? int.Parse(args[1]) : 100;
        float ax = args.Length > 3 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 1f;
        float az = args.Length > 3 ? float.Parse(args[3], CultureInfo.InvariantCulture) : 0f;

        // each character on standard input is a key that goes down in the next frame
        ConcurrentQueue<char> typed = new ConcurrentQueue<char>();
        new Thread(() =>
        {
            using var input = Console.OpenStandardInput();
            for (int c; (c = input.ReadByte()) >= 0;) typed.Enqueue((char)c);
        }) { IsBackground = true }.Start();

        SensorScene s = new SensorScene(args[0], ax, az);
        for (int step = 1; step <= steps; step++)
        {
            List<KeyCode> keys = new List<KeyCode>();
            while (typed.TryDequeue(out char c)) if (c >= '0' && c <= '9') keys.Add((KeyCode)c);
            s.Frame(keys.ToArray());
            Console.WriteLine($"step {step}: observations {s.agent.observations.Count} reward {s.agent.reward} done {s.agent.done}");
        }
        Console.WriteLine($"sensor {s.sensor.transform.position} camera {s.camera.transform.position} timeScale {Time.timeScale}");
        return 0;
    }
}
