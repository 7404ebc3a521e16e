using System.Linq;
using MLAgents;
using UnityEngine;
using Xunit;

// the scripts keep static state (TacFollowAgent*.reset, Time.timeScale)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneTests
{
    public SceneTests() => Time.timeScale = 1f;

    [Fact]
    public void TacFollowAgent2IsResetObservesAndIsRewardedInTheExampleScene()
    {
        SensorScene s = new SensorScene("TacFollowAgent2", 1f, 0f);
        Vector3[] rest = s.sensor.GetComponent<MeshFilter>().mesh.vertices;
        s.sensor.transform.position = new Vector3(5f, 3f, 5f);
        s.Frame();

        // reset to the origin, then one step of +x
        Vector3 pin = s.sensor.transform.position + SensorScene.Delta;
        Assert.Equal(new Vector3(0.02f, 1f, 0f).ToString(), pin.ToString());
        Assert.Equal(279, s.agent.observations.Count);
        float distance = Vector3.Distance(new Vector3(12f, 1f, -8f), pin);
        Assert.Equal(-10f + 11f + 10f / (distance + 1f), s.agent.reward, 4);

        s.Frame();
        Vector3[] now = s.sensor.GetComponent<MeshFilter>().mesh.vertices;
        Assert.Contains(Enumerable.Range(0, rest.Length), i => (now[i] - rest[i]).magnitude > 0.01f);
    }
}
