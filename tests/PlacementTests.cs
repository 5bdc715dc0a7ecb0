/*
 * Loads island and airport scenes through GameHost and checks where tables appear: one per
 * campfire, a single airport table, and none with campfires disabled. RouletteTable.Registry must
 * keep only the current scene's tables. The second test inspects a placed table's spots, wheel,
 * texts, lights, coin effect and materials.
 */
using System.Linq;
using PeakRoulette.Example;
using PeakRoulette.Table;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Jobs 2 and 3: tables placed per scene load, and what a table is built of.</summary>
    public class PlacementTests
    {
        static readonly Vector3 FireA = new Vector3(40f, 12f, 80f);
        static readonly Vector3 FireB = new Vector3(-25f, 3f, 10f);

        [Fact]
        public void EachFullSceneLoadPlacesItsTables()
        {
            using var host = new GameHost();

            var first = host.LoadIsland("Level_1", FireA, FireB);
            // The two fires give ids 1 and 2.
            Assert.Equal(new[] { 1, 2 }, first.Select(t => t.Id));
            var places = first.Select(t => t.transform.position.x).ToArray();
            var second = host.LoadIsland("Level_1", FireB, FireA);
            // The same fire gets the same id whatever order the scene made them in.
            Assert.Equal(places, second.Select(t => t.transform.position.x).ToArray());
            // A full reload destroys the old tables, which then compare equal to null as Unity
            // objects do, and the registry holds only the two new ones.
            Assert.All(first, t => Assert.True(t == null));
            Assert.Equal(2, RouletteTable.Registry.Count);

            var airport = host.LoadAirport();
            Assert.Single(RouletteTable.Registry);
            Assert.True(airport.IsAirport);
            Assert.Equal("Free play - place your bets!", airport.MessageText.text);

            // An additive load of the airport props adds no second table, even after 1.5 s.
            SceneManager.LoadScene("Airport_Props", LoadSceneMode.Additive);
            host.Run(1.5f);
            Assert.Single(RouletteTable.Registry);

            Plugin.EnableAtCampfires.Value = false;
            Assert.Empty(host.LoadIsland("Level_2", FireA));
            Assert.Empty(RouletteTable.Registry);
        }

        [Fact]
        public void TableIsBuiltFromTheBundle()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", FireA).Single();

            // Counting inactive spots too, the table has 49 distinct bet keys.
            Assert.Equal(49, table.GetComponentsInChildren<BetSpot>(true).Select(s => s.Key).Distinct().Count());
            Assert.NotNull(GameHost.Wheel(table));
            Assert.Equal("ROULETTE", table.TitleText.text);
            Assert.Equal("Place your bets!", table.MessageText.text);
            Assert.Equal(8, table.Lights.Length);
            Assert.NotNull(table.FxCoins);

            // With PeakShader on by default, the body material carries the PeakRoulette_ prefix,
            // uses W/Peak_Standard and gets the asserted base colour.
            var body = table.transform.Find("Body").GetComponent<Renderer>().sharedMaterial;
            Assert.Equal("PeakRoulette_Body", body.name);
            Assert.Equal("W/Peak_Standard", body.shader.name);
            Assert.Equal(new Color(0.85f, 0.65f, 0.15f), body.GetColor("_BaseColor"));

            // The bundle's materials are rebound to the live shaders of the same name.
            var chip = BundleAssets.Chip.GetComponent<Renderer>().sharedMaterial;
            Assert.Same(Shader.Find("Universal Render Pipeline/Lit"), chip.shader);

            Plugin.PeakShader.Value = false;
            // With PeakShader off, Styled keeps the source shader and names the copy with a _URP
            // suffix.
            var flat = PeakStyle.Styled("TestFlat", chip, Color.white, 0.5f, 0f);
            Assert.Equal("PeakRoulette_TestFlat_URP", flat.name);
            Assert.Same(chip.shader, flat.shader);
        }
    }
}
