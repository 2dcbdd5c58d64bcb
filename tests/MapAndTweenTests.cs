using UnityEngine;
using Xunit;

/// <summary>
/// The map link of a seen target, and the tween scripts.
/// </summary>
public class MapAndTweenTests
{
    [Fact]
    public void MapButtonShowsForAKnownTargetAndOpensItsWebLink()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            GameObject _Button = MapDataManager.Instance.m_MapButton;
            _Host.Launch();
            _Host.Scan(0);
            _Host.Do("see Butterfly");
            Assert.True(_Button.activeInHierarchy);
            // Android with the map app asked for: the phone has none, so the web link opens.
            _Host.Do("click MapDataManager.OpenMap");
            Assert.Contains("OpenURL https://example.org/map?q=butterfly+garden\n", _Host.Log);

            _Host.Do("lose Butterfly", "see Beetle");
            Assert.Contains("failed to get url list related to Beetle", _Host.Log);
            Assert.False(_Button.activeInHierarchy);
        }
    }

    [Fact]
    public void TweenScriptsMoveTheCubesAndTheTargetThroughOnePass()
    {
        using (Harness _Host = new Harness(null))
        {
            Basics _Basics = Object.FindObjectsOfType<Basics>()[0];
            Transform _Target = Object.FindObjectsOfType<Sequences>()[0].target;
            _Host.Until(() => _Basics.cubeA.position.y > 1.95f, 3f);
            Assert.Equal(-5f, _Basics.cubeA.position.x, 1);
            Assert.Equal(1f, _Basics.cubeB.position.x, 1);
            Assert.Equal(_Basics.cubeA.position.y, _Basics.cubeB.position.y, 1);

            _Host.Until(() => _Target.localScale.y < 0.22f, 3f);
            Assert.Equal(2f, _Target.position.y);
            Assert.Equal(135f, _Target.eulerAngles.y);
            Assert.Equal(4f, _Target.position.x, 0);
            // Back and forth: the cubes and the target return to where they started.
            _Host.Until(() => _Basics.cubeA.position.y < 0.05f && _Target.position.y < 0.05f, 3f);
            Assert.Equal(-3f, _Basics.cubeA.position.x, 1);
            Assert.Equal(0f, _Target.position.x, 0);
        }
    }
}
