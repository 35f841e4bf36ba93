using System.Linq;
using Xunit;
using static Building;

public class ProductionTests
{
	[Fact] // J44
	public void ExtractorDepotAndFactoryTurnOreIntoGoods()
	{
		Clear("extractor 2", "depot 2", "factory 2");
		CItem iron = Item("iron"), goods = Item("goods");
		// The ore hex is iron ground, empty, with more than 20 ore left, so the fall in ore can be
		// measured.
		int2 ore = HexesNear(GCamera.focusCoords, 25, c => World.GetGround(c) == iron && World.GetContent(c) == null && GHexes.groundData[c.x, c.y] > 20).First();
		// The depot and the factory are each within 2 hexes of the hex before them, and never on
		// the ore hex.
		int2 dep = HexesNear(ore, 2, c => FreeLand(c) && !(c == ore)).First();
		int2 fac = HexesNear(dep, 2, c => FreeLand(c) && !(c == ore)).First();
		Build(Item("extractor"), ore);
		Unpick();
		Build(Item("depot"), dep);  // it takes the item of the extractor in range, else asks for it
		// The popup only opens when the depot found no extractor item in range.
		if (Game.Scene<SScenePopup>().Active)
			PickInPopup(iron);
		Unpick();
		Build(Item("factory"), fac);
		Unpick();
		Assert.Same(iron, ((CItem_ContentDepot)World.GetContent(dep)).GetStack(dep).item);
		int oreLeft = GHexes.groundData[ore.x, ore.y];
		int produced = goods.nbProduced;
		Game.Fast(1200);
		// With infinite minerals the ore need not fall, so only the goods count is checked for
		// certain.
		Assert.True(GHexes.groundData[ore.x, ore.y] < oreLeft || GPlanetOptions.MineralsInfinite);
		Assert.True(goods.nbProduced > produced, "goods produced");
	}

	[Fact] // J40: the depot's item is changed from its selection panel
	public void DepotItemIsPickedFromTheSelectionPanelPopup()
	{
		Clear("depot 2");
		CItem goods = Item("goods"), depot = Item("depot");
		int2 spot = FreeLandSpot(3);
		Build(depot, spot);
		Unpick();   // nothing in range to take the item from: the popup asked, the player closed it
		Game.Do(ClickOn(spot));
		// Clicking may reopen the item popup. Escape shuts it so the selection panel is the one in
		// use.
		if (Game.Scene<SScenePopup>().Active)
			Game.Do("key Escape");
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == spot);
		Game.Do("press SSceneHud_Selection.uiSelection.item.uiItem.button");  // the item button of the panel
		PickInPopup(goods);   // goods are unlocked at level 1
		Assert.False(Game.Scene<SScenePopup>().Active);
		Assert.Same(goods, ((CItem_ContentDepot)World.GetContent(spot)).GetStack(spot).item);
		Game.Do("key Escape");
	}

	[Fact] // J28
	public void ItemCardNumberButtonSetsTheStockLimit()
	{
		Clear();
		CItem depot = Item("depot");
		PickItem(depot);
		Game.Do(Game.PressOn<CUiBarElement>(e => e.Item == depot, "_numberBt"));
		Assert.True(Game.Scene<SSceneUIOverlay>().popup.goRoot.activeSelf);
		Game.Do("press SSceneUIOverlay.popup.inputField 3", "press SSceneUIOverlay.popup.buttonConfirm");
		Assert.Equal(3, depot.nbOwnedMax);
		Game.Do(Game.PressOn<CUiBarElement>(e => e.Item == depot, "_numberBt"));
		Game.Do("press SSceneUIOverlay.OnClickInfinite", "press SSceneUIOverlay.popup.buttonConfirm");
		// -1 is the value the infinite button stores. It is the same value the construction-site
		// test restores as "no limit".
		Assert.Equal(-1, depot.nbOwnedMax);
		Unpick();
	}

	[Fact] // J43: cities grow when all their needs are met (here made optional, as creative mode does) and shrink when not
	public void ACitySuppliedGrowsThenShrinksWithoutSupplies()
	{
		Clear();
		CCity city = GGame.cities.Last();  // away from the first city, where the other tests build supply centres
		double pop = city.population;
		try
		{
			// The finally block sets both options back to 0 even if an assert fails. The shrink
			// phase below then runs with needs required again.
			GCreativeMode.supplyOptional.value = 1;
			GCreativeMode.wasteOptional.value = 1;
			Game.Fast(600);
			Assert.Equal(2, city.GetStatus());
			Assert.True(city.population > pop, "grows");
		}
		finally { GCreativeMode.supplyOptional.value = 0; GCreativeMode.wasteOptional.value = 0; }
		pop = city.population;
		Game.Fast(600);
		Assert.True(city.population < pop, "shrinks");  // no supply centre gives it goods (down to the 3 people it keeps)
	}

	[Fact] // J40: a factory with two recipes asks for one when built; a dam pump turns from its panel
	public void FactoryRecipeIsPickedAndDamPumpRotates()
	{
		Clear("ghgFactory 1", "damPump 1");
		Game.AtLevel(3, () =>
		{
			CItem ghg = Item("ghgFactory"), nf3 = Item("nf3");
			int2 fac = FreeLandSpot();
			Build(ghg, fac);
			PickInPopup(nf3);
			// The popup choice is stored as recipe index 1, the recipe whose first output is nf3.
			Assert.Equal(1, ((CItem_ContentFactory)ghg).dataRecipe.GetValue(fac));
			Assert.Same(nf3, ((CItem_ContentFactory)ghg).GetRecipe(fac).outputs[0].item);
			Unpick();

			var pump = (CItem_ContentDamPump)Item("damPump");
			int2 spot = FreeLandSpot();
			Build(pump, spot);
			Unpick();
			Game.Do(ClickOn(spot));
			int dir = pump.dataDirection.GetValue(spot);
			Game.Do("press SSceneHud_Selection.uiSelection.rotate.buttonClockwise");
			// Clockwise lowers the direction by one, modulo 6. For example, 0 becomes 5 and 3
			// becomes 2. The stored value is taken modulo 6 before it is compared.
			Assert.Equal((dir + 5) % 6, pump.dataDirection.GetValue(spot) % 6);
			Game.Do("key Escape");
		});
	}

	[Fact] // J23
	public void ADrownedFactoryWarnsAndTheWarningButtonGoesToIt()
	{
		Clear("factory 1");
		int2 spot = FreeLandSpot();
		Build(Item("factory"), spot);
		Unpick();
		// The hex is flooded by hand, and the finally block drains it so the factory's hex is dry
		// for later tests.
		GHexes.water[spot.x, spot.y] = 1f;
		try
		{
			for (int i = 0; i < 60 && SWarnings.Inst.GetWarning(spot) == null; i++)
				Game.Do("frames 1");
			Assert.NotNull(SWarnings.Inst.GetWarning(spot));
			Game.Do("key Alpha1");  // the camera away at the first city
			// The loop is bounded by the warning count, so it stops even if the button never
			// reaches this hex.
			for (int i = 0; i < SWarnings.Inst.warnings.Count && GCamera.focusCoords != spot; i++)
				Game.Do("press SSceneHud.OnClickWarning");  // the button goes from warning to warning
			Assert.Equal(spot, GCamera.focusCoords);
		}
		finally { GHexes.water[spot.x, spot.y] = 0f; }
	}

	[Fact] // J43: a supply centre next to a city hands it the goods that a depot's drones bring (a creative depot: it makes its item)
	public void ASupplyCentreNextToACityHandsTheGoodsItIsBroughtToTheCity()
	{
		Clear("cityIn 1");
		Game.Do("key Alpha2");  // the second city, away from where the other tests build
		var centre = Item<CItem_ContentCityInOut>("cityIn");
		// The centre goes on a free hex with a city hex among its six neighbours.
		int2 spot = HexesNearFocus(c => FreeLand(c) && World.GetNeighborsCoordsRange(c, 1, false).Any(n => World.GetContent(n) is CItem_ContentCity)).First();
		Build(centre, spot);
		Unpick();
		CCity city = centre.GetInOutData(spot).city;
		GCreativeMode.creativeOn = true;
		try
		{
			PickCreative(Item("depotCreative"));
			Game.Do(ClickOn(HexesNear(spot, 2, FreeLand).First()));
			PickInPopup(Item("goods"));     // the depot asks for its item
			Unpick();
			Game.Fast(300);
			// A score above zero shows the city received the goods.
			Assert.True(city.GetInOutData(false).score > 0);
		}
		finally { GCreativeMode.creativeOn = false; }
	}

	[Fact] // J28: a site that builds an item (no containers out) waits while the owned item is at its limit
	public void AConstructionSiteWaitsWhileItsOutputIsAtItsLimit()
	{
		Clear();
		Game.Console("/spaceliftAdd");
		int2 site = SSpaceLift.Inst.coordsOnPlanet;
		var builder = (CItem_ContentFactory)GItems.spaceliftBase;
		foreach (CStack input in builder.GetStacks(site).stacks)
			input.Add(input.nbMax); // the drones brought the iron and goods
		CItem lift = builder.GetRecipe(site).outputs[0].item;
		int progress = builder.dataProgress.GetValue(site);
		// Setting the limit to the amount already owned puts the output exactly at its limit.
		lift.nbOwnedMax = lift.nbOwned;
		try
		{
			Game.Do("frames 30");
			Assert.Equal(progress, builder.dataProgress.GetValue(site));
		}
		finally { lift.nbOwnedMax = -1; }
		Game.Do("frames 30");
		Assert.True(builder.dataProgress.GetValue(site) > progress);
		foreach (CStack input in builder.GetStacks(site).stacks)
			input.nb = 0;
		builder.dataProgress.SetValue(site, progress);  // the site stays a site for the space lift test
	}
}
