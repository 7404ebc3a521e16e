using System;
using System.Collections.Generic;
using System.Linq;
using MLAgents;
using UnityEngine;
using Xunit;

public class AgentTests
{
    static float TargetDistance(SensorScene s) => Vector3.Distance(new Vector3(12f, 1f, -8f), Play.Pin(s));

    [Theory]
    [InlineData(2f, 0f, 11f)]   // first segment of the curve
    [InlineData(5f, -3f, 11f)]  // second
    [InlineData(8f, -8f, 11f)]  // third
    [InlineData(2f, 5f, 0f)]    // outside
    public void TacFollowAgent2IsRewardedInsideTheCurveAndNearTheTarget(float x, float z, float bonus)
    {
        SensorScene s = Play.Started("TacFollowAgent2");
        Agent agent = Play.StepAt(s, new Vector3(x, 1f, z));
        Assert.Equal(-10f + bonus + 10f / (TargetDistance(s) + 1f), agent.reward, 4);
        Assert.False(agent.done);
    }

    [Theory]
    [InlineData(11.5f, 1f, -8f, 11f)]   // touches the target
    [InlineData(60f, 1f, 0f, -50f)]     // runs away, punished
    [InlineData(2f, -0.5f, 0f, 11f)]    // the pin drops
    public void TacFollowAgent2EndsOnTheTargetRunningAwayOrADroppedPin(float x, float y, float z, float extra)
    {
        SensorScene s = Play.Started("TacFollowAgent2");
        Agent agent = Play.StepAt(s, new Vector3(x, y, z));
        Assert.Equal(-10f + extra + 10f / (TargetDistance(s) + 1f), agent.reward, 4);
        Assert.True(agent.done);
    }

    [Theory]
    [InlineData(3f, -0.5f, 2f - 0.25f + 2f - 4f)]  // first and second segment
    [InlineData(6f, -8f, 2f)]                     // third
    [InlineData(-5f, 5f, 0f)]                     // none
    [InlineData(6f, -8f, 2f, 1f)]                 // where the action takes it
    public void TacFollowAgent3IsRewardedByTheDistanceToThePath(float x, float z, float path, float ax = 0f)
    {
        SensorScene s = Play.Started("TacFollowAgent3");
        Agent agent = Play.StepAt(s, new Vector3(x, 1f, z), ax);
        Assert.Equal(path + 5f - TargetDistance(s), agent.reward, 4);
    }

    [Theory]
    [InlineData(0f, 3f, true)]
    [InlineData(5f, -11f, true)]
    [InlineData(-3f, 0f, true)]
    [InlineData(15f, -8f, true)]
    [InlineData(5f, -3f, false)]
    [InlineData(-1.99f, 0f, true, -1f)] // the action takes it past
    public void TacFollowAgent4EndsPastTheCurvesBounds(float x, float z, bool done, float ax = 0f)
    {
        Agent agent = Play.StepAt(Play.Started("TacFollowAgent4"), new Vector3(x, 1f, z), ax);
        Assert.Equal(done, agent.done);
    }

    [Fact]
    public void TacFollowAgent5ObservesTheMeanContactAndPinsRelativeToTheCentralPin()
    {
        SensorScene s = Play.Started("TacFollowAgent5");
        Vector3 pin = Play.Pin(s);
        Vector3[] vertices = s.sensor.GetComponent<MeshFilter>().mesh.vertices;
        Vector3[] three = { pin + new Vector3(0.3f, -1f, 0f), pin + new Vector3(0f, -1f, 0.6f), pin + new Vector3(0f, -1f, 0f) };
        s.sensor.SendMessage("OnCollisionEnter", new Collision(three));
        Agent agent = Play.Step(s, 0f, 0f);

        float[] observed = agent.observations.ToArray();
        Assert.Equal(new[] { 0.1f, -1f, 0.2f }, observed.Take(3), new Close());
        Vector3 centralPin = s.sensor.transform.TransformPoint(vertices[SensorScene.CentralPin]) - pin;
        Assert.Equal(new[] { centralPin.x, centralPin.y, centralPin.z }, observed.Skip(6 + 45 * 3).Take(3), new Close());

        s.sensor.SendMessage("OnCollisionEnter", new Collision(three.Take(2).ToArray()));
        Play.Step(s, 0f, 0f);
        Assert.Equal(new[] { 0f, 0f, 0f }, agent.observations.Take(3), new Close());

        // ends where the action takes it past the curve's bounds
        Assert.True(Play.StepAt(s, new Vector3(-1.99f, 1f, 0f), -1f).done);
    }

    [Theory]
    [InlineData(10f, 0.5f, 1f, 0f, -0.25f + 0.02f)]    // top side, going +x
    [InlineData(20.3f, -5f, 0f, -1f, -0.09f + 0.02f)]  // right side, going -z
    [InlineData(10f, -10.2f, -1f, 0f, -0.04f + 0.02f)] // bottom side, going -x
    [InlineData(0.2f, -5f, 0f, 1f, -0.04f + 0.02f)]    // left side, going +z
    [InlineData(100f, 100f, 1f, 0f, 0f)]              // off the loop
    public void TacRealIsRewardedForProgressAroundTheLoopAndNeverEnds(float x, float z, float ax, float az, float reward)
    {
        SensorScene s = Play.Started("TacReal");
        Play.StepAt(s, new Vector3(x, 1f, z));
        Agent agent = Play.Step(s, ax, az);
        Assert.Equal(reward, agent.reward, 4);
        Assert.False(agent.done);
    }

    class Close : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-4f;
        public int GetHashCode(float f) => 0;
    }
}
