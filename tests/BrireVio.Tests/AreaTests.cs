/*
 * Checks three scene components built with HostTest.Make and stepped with Run. Props are removed
 * when they sit inside a sphere around the ship or an entrance, and a healing area raises the
 * local player's health in ticks. Each component also draws its wire sphere in the editor. Results
 * are read from whether an object is still in Engine.Objects, from player fields and from the
 * printed text.
 */
using BrireVio.Scripts;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace BrireVio.Tests;

public class DestroyAroundShipTests : HostTest
{
    private static KDestroyAroundShip Prop(Vector3 position, System.Action<KDestroyAroundShip> setup = null) =>
        Make<KDestroyAroundShip>(setup, "Prop", position);

    /// <summary>
    /// Entrance id 0 is used as the main entrance and id 1 as a fire exit.
    /// </summary>
    private static void Entrance(int id, Vector3 position) => Make<EntranceTeleport>(e => e.entranceId = id, "Entrance" + id, position);

    [Fact]
    public void APropNearTheShipIsRemovedAndOneOnTheEdgeIsKept()
    {
        // The gizmo test puts the ship sphere at (0, 0, -14) with radius 16. This prop is 4 units
        // from that centre, so it is inside. The one at z = 2 is exactly 16 away, on the boundary,
        // and must survive.
        var near = Prop(new Vector3(0f, 0f, -10f));
        var onEdge = Prop(new Vector3(0f, 0f, 2f));

        // One 0.02 s frame is enough for the removal to happen.
        Run(0.02f);

        Assert.False(Alive(near));
        Assert.True(Alive(onEdge));
    }

    [Fact]
    public void APropNearTheMainEntranceOrAFireExitIsRemoved()
    {
        Entrance(0, new Vector3(100f, 0f, 0f));
        Entrance(1, new Vector3(-100f, 0f, 0f));
        // Each prop is 5 units from its entrance, and DestroyAroundShip is off so only the
        // entrance check applies.
        var byMain = Prop(new Vector3(105f, 0f, 0f), p => { p.DestroyAroundShip = false; p.DestroyAroundMainEntrance = true; });
        var byFireExit = Prop(new Vector3(-105f, 0f, 0f), p => { p.DestroyAroundShip = false; p.DestroyAroundFireExit = true; });
        // The ship check is left on here. This prop is 114 units from the ship centre and about
        // 141 from each entrance, so it is outside every sphere.
        var farAway = Prop(new Vector3(0f, 0f, 100f), p => { p.DestroyAroundMainEntrance = true; p.DestroyAroundFireExit = true; });

        Run(0.02f);

        Assert.False(Alive(byMain));
        Assert.False(Alive(byFireExit));
        Assert.True(Alive(farAway));
    }

    [Fact]
    public void AMissingEntranceIsLoggedAndSkipped()
    {
        // No EntranceTeleport exists, so both lookups fail. A missing main entrance is logged as
        // an error but missing fire exits only as a warning, and the prop is kept.
        var prop = Prop(new Vector3(0f, 0f, 100f), p => { p.DestroyAroundMainEntrance = true; p.DestroyAroundFireExit = true; });

        Run(0.02f);

        Assert.True(Alive(prop));
        Assert.Contains("[Error: Test] KDestroyAroundShip: No Main Entrance was found. Skipping.", Output.ToString());
        Assert.Contains("[Warning: Test] KDestroyAroundShip: No Fire Exit were found. Skipping.", Output.ToString());
    }
}

public class HealingAreaTests : HostTest
{
    /// <summary>
    /// Frame length for these tests, so Run(2f, Tick) steps 8 frames.
    /// </summary>
    private const float Tick = 0.25f;

    private static PlayerControllerB Player(int health = 50) => LocalPlayer(default, Vector3.forward, health);

    private static KHealingArea Area(float healRate, System.Action<KHealingArea> setup = null)
    {
        Make<HUDManager>();
        return Make<KHealingArea>(a => { a.healRate = healRate; setup?.Invoke(a); });
    }

    [Fact]
    public void HealsTheLocalPlayerInsideByTicks()
    {
        var player = Player();
        Area(10f);

        Run(2f, Tick);

        Assert.Equal(71, player.health);
        Assert.Contains("HUD: health 71", Output.ToString());
        Assert.Contains("Player 0 health sent to the server: 71", Output.ToString());
    }

    [Fact]
    public void FractionalRatesAccumulateAndLeavingTheAreaDropsTheProgress()
    {
        var player = Player();
        Area(1f);
        Run(1.5f, Tick);
        Assert.Equal(52, player.health);

        // At 1 HP per second, 1.5 s inside gave 2 points. Leaving for 0.5 s discards the half
        // point gathered, so 0.5 s after returning adds nothing and the next point needs a full
        // second.
        player.transform.position = new Vector3(100f, 0f, 0f);
        Run(0.5f, Tick);
        player.transform.position = Vector3.up;
        Run(0.5f, Tick);
        Assert.Equal(52, player.health);
        Run(0.5f, Tick);
        Assert.Equal(53, player.health);
    }

    [Fact]
    public void NoHealingWhenDeadOrFullAndNeverPast100()
    {
        var player = Player(health: 99);
        // A rate of 100 per second would overshoot, but health stops at 100. A dead player is then
        // not healed at all.
        Area(100f);
        Run(1f, Tick);
        Assert.Equal(100, player.health);

        player.health = 10;
        player.isPlayerDead = true;
        Run(1f, Tick);
        Assert.Equal(10, player.health);
    }

    [Fact]
    public void InjuryFlagsAreClearedOnceHealthReaches20()
    {
        var player = Player(health: 17);
        player.criticallyInjured = player.bleedingHeavily = true;
        // Health goes 17, 19, 20. The flags survive at 19 and are cleared on the tick that reaches
        // 20.
        Area(2f, a => a.healTickInterval = 0.5f);

        Run(0.5f, Tick);
        Assert.Equal(19, player.health);
        Assert.True(player.criticallyInjured && player.bleedingHeavily);

        Run(0.5f, Tick);
        Assert.Equal(20, player.health);
        Assert.False(player.criticallyInjured || player.bleedingHeavily);
    }

    [Fact]
    public void OnValidateClampsNegativeSettings()
    {
        var area = Make<KHealingArea>(a => { a.Distance = -3; a.healRate = -1f; a.healTickInterval = -2f; });

        // Negative values become 0, except the tick interval, which falls back to 0.5 and is
        // logged.
        Engine.Send(area, "OnValidate");

        Assert.Equal((0, 0f, 0.5f), (area.Distance, area.healRate, area.healTickInterval));
        Assert.Contains("KHealingArea: Negative healTickInterval was set up (-2), clamped to 0.5.", Output.ToString());
    }
}

public class GizmoTests : HostTest
{
    [Fact]
    public void TheEditorDrawsEachComponentsSphere()
    {
        var ship = Make<KDestroyAroundShip>(null, "Prop", new Vector3(0f, 0f, 50f));
        var area = Make<KHealingArea>(a => a.Distance = 15, "Spring", new Vector3(1f, 2f, 3f));
        var stun = Make<KStunExplosion>(s => s.areaOfEffectRadius = 12f, "Flash", new Vector3(4f, 0f, 0f));
        var hidden = Make<KHealingArea>(a => a.ShowGizmo = false, "Hidden", new Vector3(9f, 9f, 9f));

        foreach (Component component in new Component[] { ship, area, stun, hidden })
        {
            Engine.Send(component, "OnDrawGizmos");
        }

        var output = Output.ToString();
        // The ship sphere ignores the prop's own position (0, 0, 50). The other spheres are
        // centred on their objects with their configured radius.
        Assert.Contains($"wire sphere {Color.red} at (0.00, 0.00, -14.00), radius 16", output);
        Assert.Contains($"wire sphere {Color.green} at (1.00, 2.00, 3.00), radius 15", output);
        Assert.Contains($"wire sphere {Color.yellow} at (4.00, 0.00, 0.00), radius 12", output);
        Assert.DoesNotContain("(9.00, 9.00, 9.00)", output);
    }
}
