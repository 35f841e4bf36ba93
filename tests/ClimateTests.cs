/*
 * Checks the climate simulation on the shared planet: seasonal and greenhouse temperature, water
 * flowing between neighbouring hexes, ground ice that melts past a start temperature, and a forest
 * that grows and dies. Each test changes state directly (SF6 in the atmosphere, water amounts, the
 * creative temperature), runs frames or updates, then sets the state back so later tests find the
 * default climate.
 */
using System.Linq;
using Xunit;

public class ClimateTests
{
	// A land hex of the planet, away from the poles.
	static int2 Land() => GGame.cities[0].center;

	[Fact] // J45
	public void TemperatureFollowsTheSeasonsAndTheGreenhouseGases()
	{
		Game.Planet();
		Game.Do("frames 1");
		int2 c = Land();
		// One temperature per day of the year on the hex; a spread of more than one degree counts
		// as seasons.
		float[] year = Enumerable.Range(0, GPlanet.daysPerYear).Select(d => SPlanet.Inst.GetTemperatureOfDay(c, d)).ToArray();
		Assert.True(year.Max() - year.Min() > 1f, "seasons");

		float before = SPlanet.Inst.GetTemperatureAveragePlanet();
		// A thousand SF6 containers must raise the average by over a degree within a frame, and
		// removing them must bring it back to within three decimals.
		GPlanet.sf6_NbContainersInAtm += 1000;
		Game.Do("frames 1");
		Assert.True(SPlanet.Inst.GetTemperatureAveragePlanet() > before + 1f, "average " + before + " " + SPlanet.Inst.GetTemperatureAveragePlanet());
		int day = SPlanet.Inst.GetDayOfYear();
		Assert.True(SPlanet.Inst.GetTemperatureOfDay(c, day) > year[day] + 1f, "hex");
		GPlanet.sf6_NbContainersInAtm -= 1000;
		Game.Do("frames 1");
		Assert.Equal(before, SPlanet.Inst.GetTemperatureAveragePlanet(), 3);
	}

	[Fact] // J45
	public void WaterFlowsDownhillToTheNeighbours()
	{
		Game.Planet();
		int2 c = Land();
		var neis = new int2[7];
		// The array has seven slots, and n is the count of neighbours filled in.
		int n = SWorld.Inst.GetNeighborsCoords(c, neis);
		GHexes.water[c.x, c.y] += 5f;
		float neighbours = neis.Take(n).Sum(x => GHexes.water[x.x, x.y]);
		// After 40 fast frames the hex must have lost water and its neighbours must have gained
		// more than one unit in total.
		Game.Fast(40);
		Assert.True(GHexes.water[c.x, c.y] < 5f);
		Assert.True(neis.Take(n).Sum(x => GHexes.water[x.x, x.y]) > neighbours + 1f);
	}

	[Fact] // J45
	public void GroundIceMeltsOnlyAboveItsStartTemperature()
	{
		Game.Planet();
		Game.Fast(30);
		double cold = GWater.waterInGroundEvaporated;
		// While the average stays under the start temperature, thirty more frames must leave
		// evaporation unchanged.
		Assert.True(SPlanet.Inst.GetTemperatureAveragePlanet() < GPlanet.waterStartTemp);
		Game.Do("frames 30");
		Assert.Equal(cold, GWater.waterInGroundEvaporated);

		GCreativeMode.temperature.value = GPlanet.waterEndTemp;
		Game.Do("frames 30");
		// The temperature is set back before the assert, so a failure cannot leave the override in
		// place.
		GCreativeMode.temperature.value = GCreativeMode.temperature.defaultValue;
		Assert.True(GWater.waterInGroundEvaporated > cold);
	}

	[Fact] // J46
	public void AForestGrowsUpInAMildClimateAndDiesInTheCold()
	{
		Game.Planet();
		var forest = (CItem_ContentForest)GItems.items.First(x => x is CItem_ContentForest);
		int2 c = GGame.cities.Last().center; // away from the water poured by the other tests
		var neis = new int2[7];
		SWorld.Inst.GetNeighborsCoords(c, neis);
		// An empty dirt neighbour is chosen, and Positive rules out negative coordinates.
		int2 tree = neis.First(x => x.Positive && GHexes.contentId[x.x, x.y] == 0 && SWorld.Inst.GetGround(x) is CItem_GroundDirt);
		forest.Build(tree, 0, false);
		Assert.Equal(CItem_ContentForest.State._1_YoungSummer, (CItem_ContentForest.State)forest.dataState.GetValue(tree));

		float hexAboveAverage = SPlanet.Inst.GetTemperature(tree) - SPlanet.Inst.GetTemperatureAveragePlanet();
		// The hex's offset from the average is taken away, so a hex 3 degrees above average gets a
		// setting of 7 and reads 10.
		GCreativeMode.temperature.value = 10 - hexAboveAverage; // a mild 10 degrees on the hex
		GHexes.water[tree.x, tree.y] = 0.001f; // damp ground
		Game.Do("frames 1");
		for (int i = 0; i < 60; i++)
			forest.Update10s_Planet(tree, 10f);
		var grown = (CItem_ContentForest.State)forest.dataState.GetValue(tree);
		Assert.True(grown == CItem_ContentForest.State._3_Summer || grown == CItem_ContentForest.State._6_Spring, grown.ToString());

		GCreativeMode.temperature.value = -130 - hexAboveAverage;
		Game.Do("frames 1");
		// At most 200 updates in the cold, stopping once the forest is gone or its damages reach
		// the death level.
		for (int i = 0; i < 200 && GHexes.contentId[tree.x, tree.y] == forest.id && forest.dataDamages.GetValue(tree) < CItem_ContentForest.damagesToDeath; i++)
			forest.Update10s_Planet(tree, 10f);
		GCreativeMode.temperature.value = GCreativeMode.temperature.defaultValue;
		Assert.True(GHexes.contentId[tree.x, tree.y] != forest.id || forest.dataDamages.GetValue(tree) >= CItem_ContentForest.damagesFallToWinter);
	}
}
