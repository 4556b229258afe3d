/*
 * Tests for KWeatherExtras, which applies the level's weather values as soon as it is made and
 * undoes some of them when disabled. The constructor sets up an Eclipsed weather with variable 3,
 * a Flooded weather with 10 and 2, a current weather variable of 5.7, and a local player 20 units
 * up. Each test then builds a script named Water with its own options and asserts on round, water
 * and audio state.
 */
using BrireVio.Scripts;
using UnityEngine;
using Xunit;
using static BrireVio.Scripts.KWeatherExtras;

namespace BrireVio.Tests;

public class WeatherExtrasTests : HostTest
{
    private readonly RoundManager round;
    private readonly TimeOfDay timeOfDay;

    public WeatherExtrasTests()
    {
        round = Make<RoundManager>();
        var level = new SelectableLevel
        {
            randomWeathers =
            [
                new RandomWeatherWithVariables { weatherType = LevelWeatherType.Eclipsed, weatherVariable = 3 },
                new RandomWeatherWithVariables { weatherType = LevelWeatherType.Flooded, weatherVariable = 10, weatherVariable2 = 2 }
            ]
        };
        timeOfDay = Make<TimeOfDay>(t => { t.currentLevel = level; t.currentWeatherVariable = 5.7f; });
        LocalPlayer(new Vector3(0f, 20f, 0f), Vector3.forward);
    }

    private static KWeatherExtras Weather(System.Action<KWeatherExtras> setup) => Make<KWeatherExtras>(setup, "Water");

    [Fact]
    public void EclipseSpawnsFloodRisesWithItsAudioAndLightningStrikes()
    {
        GameObject stormy = null;
        // Builds the nested Systems, GameSystems, TimeAndWeather, Stormy path, with each object
        // parented to the one before it.
        foreach (var name in new[] { "Systems", "GameSystems", "TimeAndWeather", "Stormy" })
        {
            var parent = stormy;
            stormy = new GameObject(name);
            stormy.transform.SetParent(parent?.transform);
        }
        // Stormy starts inactive so the test can see the script turn it on.
        stormy.SetActive(false);
        timeOfDay.globalTime = 1080f;

        var lake = new GameObject("Lake");
        var water = Weather(w => { w.EnableCustomEclipse = true; w.EnableCustomFlooded = true; w.objectToMoveFlooded = lake; w.EnableCustomStormy = true; });

        // The eclipse sets both enemy minimums to the Eclipsed variable, 3.
        Assert.Equal((3, 3), (round.minEnemiesToSpawn, round.minOutsideEnemiesToSpawn));
        // The lake is raised to the Flooded variable, 10, while the script's own object stays
        // where it was.
        Assert.Equal(10f, lake.transform.position.y);
        Assert.Equal(0f, water.transform.position.y);
        Assert.True(stormy.activeSelf);
        // The flood audio is created as an object named after the lake plus "_FloodAudio".
        var audio = GameObject.Find("Lake_FloodAudio").GetComponent<AudioSource>();
        Assert.Same(audio, water.customFloodedAudio);
        Assert.True(audio.loop);

        Run(1f);
        // After one second the lake has risen about 0.5 and the audio sits about 3 above it; the
        // player, outdoors at height 20, hears it.
        Assert.InRange(lake.transform.position.y, 10.4f, 10.6f);
        Assert.InRange(audio.transform.position.y, 13.4f, 13.6f);
        Assert.True(audio.volume > 0f);

        water.gameObject.SetActive(false);
        // Disabling sends the lake down to -50.
        Assert.Equal(-50f, lake.transform.position.y);
    }

    [Fact]
    public void WithoutFloodingNothingIsMoved()
    {
        // The lake starts at height 2 so the test can show it is left there.
        var lake = new GameObject("Lake") { transform = { position = new Vector3(0f, 2f, 0f) } };
        var water = Weather(w => { w.EnableCustomEclipse = true; w.objectToMoveFlooded = lake; });

        Run(1f);
        water.gameObject.SetActive(false);

        Assert.Equal((0f, 2f), (water.transform.position.y, lake.transform.position.y));
        Assert.DoesNotContain("customFloodedAudio is null", Output.ToString());
    }

    [Theory]
    [InlineData("Multiply", 2f, 6)]
    [InlineData("Multiply", -1f, 0)]
    [InlineData("Add", 2f, 5)]
    [InlineData("Add", -5f, 0)]
    public void TheModifierAddsOrMultipliesAndStopsAtZero(string math, float value, int expected)
    {
        // Starting from the eclipse value 3: times 2 is 6, times -1 is -3 held at 0, plus 2 is 5,
        // and minus 5 is -2 held at 0.
        Weather(w => { w.EnableCustomEclipse = true; w.useVariableModifier = true; w.variableModifier = System.Enum.Parse<VariableMath>(math); w.variableModifierValue = value; });

        Assert.Equal(expected, round.minEnemiesToSpawn);
    }

    [Theory]
    [InlineData("Custom", 4)]
    [InlineData("WeatherRegistry", 5)]
    [InlineData("Stormy", 0)]
    public void EachWeatherSourceGivesItsVariable(string source, int expected)
    {
        // Custom gives customWeatherVariable1, 4, and WeatherRegistry gives 5 from the current
        // 5.7. Stormy gives 0, and the level lists no Stormy weather.
        Weather(w => { w.EnableCustomEclipse = true; w.weatherVariablesValuesCustomEclipse = System.Enum.Parse<WeatherVariablesValues>(source); w.customWeatherVariable1 = 4; });

        Assert.Equal(expected, round.minOutsideEnemiesToSpawn);
    }

    [Fact]
    public void AMissingObjectToMoveIsReported()
    {
        // Flooded is on with no object to move.
        Weather(w => w.EnableCustomFlooded = true);

        Assert.Contains("KWeatherExtras: Custom Flooded is enabled but the GameObject to move is missing! Please assign a GameObject.", Output.ToString());
    }

    [Fact]
    public void TheFloodIsSilentInsideTheFacility()
    {
        var water = Weather(w => { w.EnableCustomFlooded = true; w.objectToMoveFlooded = new GameObject("Lake"); });
        water.customFloodedAudio.volume = 1f;
        // The volume, set to 1, drops to 0 within a tenth of a second once the player is inside.
        GameNetworkManager.Instance.localPlayerController.isInsideFactory = true;

        Run(0.1f);

        Assert.Equal(0f, water.customFloodedAudio.volume);
    }
}
