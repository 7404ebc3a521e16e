using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MLAgents;
using UnityEngine;
using Xunit;

// the scripts keep static state (TacFollowAgent*.reset, Time.timeScale)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    // the example's scene after its first frame, the trainer sending no movement
    public static SensorScene Started(string agent)
    {
        Time.timeScale = 1f;
        SensorScene s = new SensorScene(agent, 0f, 0f);
        s.Frame();
        return s;
    }

    // puts the central pin at pin, then one frame with the action
    public static Agent StepAt(SensorScene s, Vector3 pin, float ax = 0f, float az = 0f)
    {
        s.sensor.transform.position = pin - SensorScene.Delta;
        return Step(s, ax, az);
    }

    public static Agent Step(SensorScene s, float ax, float az)
    {
        s.academy.GetComponent<SoftAcademy>().trainer = a => new[] { ax, az };
        s.Frame();
        return s.agent;
    }

    public static Vector3 Pin(SensorScene s) => s.sensor.transform.position + SensorScene.Delta;

    public static string Logged(Action run)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { run(); } finally { Console.SetOut(console); }
        return log.ToString();
    }
}

public class SceneTests
{
    public SceneTests() => Time.timeScale = 1f;

    [Fact]
    public void TacFollowAgent2IsResetObservesAndIsRewardedInTheExampleScene()
    {
        SensorScene s = new SensorScene("TacFollowAgent2", 1f, 0f);
        s.sensor.transform.position = new Vector3(5f, 3f, 5f);
        s.Frame();

        // reset to the origin, then one step of +x
        Vector3 pin = Play.Pin(s);
        Assert.Equal(new Vector3(0.02f, 1f, 0f).ToString(), pin.ToString());
        Assert.Equal(279, s.agent.observations.Count);
        float distance = Vector3.Distance(new Vector3(12f, 1f, -8f), pin);
        Assert.Equal(-10f + 11f + 10f / (distance + 1f), s.agent.reward, 4);
    }

    [Fact]
    public void SkinGivesUnderContactsSpringsBackAndRedrawsItsParametersOnReset()
    {
        SensorScene s = new SensorScene("TacFollowAgent2", 0f, 0f);
        Mesh mesh = s.sensor.GetComponent<MeshFilter>().mesh;
        Vector3[] rest = mesh.vertices;
        const int nearBottom = 41 * 83 + 45; // four columns beside the bottom of the example's 83 x 83 bowl
        float Moved() => (mesh.vertices[nearBottom] - rest[nearBottom]).magnitude;

        // drawn at Start and again on the agent's first reset; the first touch is an OnCollisionEnter
        string log = Play.Logged(() => s.Frame());
        Assert.Equal(2, Regex.Matches(log, "Deformation Parameters").Count);
        Assert.Equal(0, TacFollowAgent2.reset);
        Assert.Equal(0f, Moved());

        s.Frame(); // OnCollisionStay
        float pressed = Moved();
        Assert.True(pressed > 0.01f, "pressed " + pressed);
        for (int i = 0; i < 8; i++) // held down, it keeps giving
        {
            s.Frame();
            float now = Moved();
            Assert.True(now > pressed, "pressed " + now);
            pressed = now;
        }

        Play.StepAt(s, Play.Pin(s) + new Vector3(0f, 1f, 0f)); // lifted off the ground
        for (int i = 0; i < 30; i++) s.Frame();
        Assert.True(Moved() < pressed / 10f, "after " + Moved());
    }

    [Fact]
    public void PinVertexLogsTheVertexNearestItsMarker()
    {
        SensorScene s = new SensorScene("TacFollowAgent2", 0f, 0f);
        Vector3[] rest = s.sensor.GetComponent<MeshFilter>().mesh.vertices;
        Vector3 marker = new Vector3(0.3f, 0.5f, -0.2f);
        s.sensor.GetComponent<PinVertex>().Marker.position = marker;
        string log = Play.Logged(() => s.Frame());

        float Distance(int i) => Vector3.Distance(s.sensor.transform.TransformPoint(rest[i]), marker);
        int nearest = Enumerable.Range(0, rest.Length).MinBy(Distance);
        Assert.Contains("min distance vertex index:  " + nearest + "  min distance: " + Distance(nearest), log);
    }

    [Fact]
    public void AcademyResetsOnTheStepAfterDoneAndCollectsObservationsAfresh()
    {
        SensorScene s = Play.Started("TacFollowAgent4");
        Agent agent = Play.StepAt(s, new Vector3(-3f, 1f, 0f));
        Assert.True(agent.done);
        Assert.Equal(276, agent.observations.Count);
        Assert.Equal(-3f, agent.observations[0], 4);
        Assert.Equal(-3f, Play.Pin(s).x, 4);

        Play.Step(s, 0f, 0f);
        Assert.False(agent.done);
        Assert.Equal(276, agent.observations.Count);
        Assert.Equal(0f, agent.observations[0], 4);
        Assert.Equal(0f, Play.Pin(s).x, 4);
    }

    [Fact]
    public void CameraFollowsTheSensorsXAndZAndKeepsItsHeight()
    {
        SensorScene s = new SensorScene("TacFollowAgent2", 0f, 0f);
        Vector3 camera = s.camera.transform.position, offset = camera - s.sensor.transform.position;
        s.Frame();
        Play.StepAt(s, new Vector3(3f, 2f, -2f));

        Vector3 sensor = s.sensor.transform.position;
        Assert.Equal(new Vector3(sensor.x + offset.x, camera.y, sensor.z + offset.z).ToString(), s.camera.transform.position.ToString());
    }

    [Fact]
    public void DigitKeysSetTheTimeScaleAndZeroDoublesIt()
    {
        SensorScene s = new SensorScene("TacFollowAgent2", 0f, 0f);
        for (int digit = 1; digit <= 9; digit++)
        {
            s.Frame(KeyCode.Alpha0 + digit);
            Assert.Equal(digit, Time.timeScale);
        }
        s.Frame(KeyCode.Alpha0);
        s.Frame();
        Assert.Equal(18f, Time.timeScale);
    }
}
