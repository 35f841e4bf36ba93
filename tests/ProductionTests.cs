using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProductionTests
{
	static SWorld World => SSingleton<SWorld>.Inst;

	static string MouseOn(int2 c)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
		return $"mouse {Mathf.RoundToInt(p.x)} {Mathf.RoundToInt(p.y)}";
	}

	static string[] ClickOn(int2 c) => new[] { MouseOn(c), "frames 1", "click", "frames 1" };

	static int2[] HexesNear(int2 center, int range, Func<int2, bool> test) =>
		World.GetNeighborsCoordsRange(center, range, false).Where(c =>
		{
			if (!c.Positive || !GHexes.IsHex(c) || !World.IsOutsideOfPoles(c)) return false;
			Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
			return p.z > 0 && p.x > 50 && p.x < 1870 && p.y > 50 && p.y < 1030 && test(c);
		}).ToArray();

	static bool FreeLand(int2 c) => !GHexes.IsMountain(c) && GHexes.water[c.x, c.y] < 0.01f && World.GetContent(c) == null;

	static void Clear(params string[] gives)
	{
		Game.Planet();
		for (int i = 0; i < 6 && (Game.Scene<SSceneCinematic>().Current != null || Game.Scene<SSceneDialogV2>().IsOpen()); i++)
			Game.Do("key Escape");
		foreach (string give in gives)
			Game.Console("/give " + give);
		Game.Do("key Alpha1");  // the camera goes to the first city
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		if (Game.Scene<SScenePause>().Active)
			Game.Do("key Escape");
		Unpick();
		World.GetType(); SSingleton<SSelection>.Inst.UnselectAll();
	}

	static void PickItem(CItem item)
	{
		Game.Do("key Keypad0");
		int group = GSceneHud.itemGroupsInBar.Where(g => g.showInItemBar).ToList().IndexOf(item.uiGroup) + 1;
		Game.Do("key Keypad" + group);
		var items = GItems.items.Where(i => i != null && i.uiGroup == item.uiGroup && (i.IsItemUnlocked() || GItems.initialItems.Contains(i)) && !i.hiddenInItemBar).ToList();
		Game.Do("key Keypad" + (items.IndexOf(item) + 1));
		Assert.Same(item, GSceneHud.itemInBarSelected);
	}

	static void Unpick()
	{
		for (int i = 0; i < 4 && (Game.Scene<SScenePopup>().Active || GSceneHud.itemInBarSelected != null || GSceneHud.groupInBarSelected != null); i++)
			Game.Do("key Escape");
		Assert.False(Game.Scene<SScenePause>().Active);
	}

	static CItem Item(string codeName) => GItems.items.First(i => i?.codeName == codeName);

	static void Build(CItem item, int2 c)
	{
		PickItem(item);
		Game.Do(ClickOn(c));
		Assert.Same(item, World.GetContent(c));
	}

	// The player clicks the item (or recipe output) in the open pick popup.
	static void PickInPopup(CItem item)
	{
		Assert.True(Game.Scene<SScenePopup>().Active);
		CUiItem ui = Game.Scene<SScenePopup>().GetComponentsInChildren<CUiItem>(false).First(u => u.item == item);
		ui.button.onClick.Invoke();
		Game.Do("frames 1");
	}

	[Fact] // J44
	public void ExtractorDepotAndFactoryTurnOreIntoGoods()
	{
		Clear("extractor 2", "depot 2", "factory 2");
		CItem iron = Item("iron"), goods = Item("goods");
		int2 ore = HexesNear(GCamera.focusCoords, 25, c => World.GetGround(c) == iron && World.GetContent(c) == null && GHexes.groundData[c.x, c.y] > 20).First();
		int2 dep = HexesNear(ore, 2, FreeLand).First();
		int2 fac = HexesNear(dep, 2, c => FreeLand(c) && !(c == ore)).First();
		Build(Item("extractor"), ore);
		Unpick();
		Build(Item("depot"), dep);  // it takes the item of the extractor in range, else asks for it
		if (Game.Scene<SScenePopup>().Active)
			PickInPopup(iron);
		Unpick();
		Build(Item("factory"), fac);
		Unpick();
		Assert.Same(iron, ((CItem_ContentDepot)World.GetContent(dep)).GetStack(dep).item);
		int oreLeft = GHexes.groundData[ore.x, ore.y];
		int produced = goods.nbProduced;
		Game.Fast(1200);
		Assert.True(GHexes.groundData[ore.x, ore.y] < oreLeft || GPlanetOptions.MineralsInfinite);
		Assert.True(goods.nbProduced > produced, "goods produced");
	}

	[Fact] // J40: the depot's item is changed from its selection panel
	public void DepotItemIsPickedFromTheSelectionPanelPopup()
	{
		Clear("depot 2");
		CItem goods = Item("goods"), depot = Item("depot");
		int2 spot = HexesNear(GCamera.focusCoords, 8, c => FreeLand(c) && World.GetNeighborsCoordsRange(c, 3, false).All(n => World.GetContent(n) == null)).First();
		Build(depot, spot);
		Unpick();   // nothing in range to take the item from: the popup asked, the player closed it
		Game.Do(ClickOn(spot));
		if (Game.Scene<SScenePopup>().Active)
			Game.Do("key Escape");
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == spot);
		Game.Scene<SSceneHud_Selection>().uiSelection.item.uiItem.button.onClick.Invoke();  // the item button of the panel
		Game.Do("frames 1");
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
		CUiBarElement card = Game.Scene<SSceneHud_ItemsBars>().GetComponentsInChildren<CUiBarElement>().First(e => e.Item == depot);
		card._numberBt.onClick.Invoke();
		Game.Do("frames 1");
		var popup = Game.Scene<SSceneUIOverlay>().popup;
		Assert.True(popup.goRoot.activeSelf);
		popup.inputField.text = "3";
		popup.buttonConfirm.onClick.Invoke();
		Game.Do("frames 1");
		Assert.Equal(3, depot.nbOwnedMax);
		card._numberBt.onClick.Invoke();
		Game.Do("press SSceneUIOverlay.OnClickInfinite");
		popup.buttonConfirm.onClick.Invoke();
		Game.Do("frames 1");
		Assert.Equal(-1, depot.nbOwnedMax);
		Unpick();
	}

	[Fact] // J43: cities grow when all their needs are met (here made optional, as creative mode does) and shrink when not
	public void ACitySuppliedGrowsThenShrinksWithoutSupplies()
	{
		Clear();
		CCity city = GGame.cities.First();
		double pop = city.population;
		try
		{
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
		int level = GGame.level.levelNumber;
		Game.Console("/level 3");
		try
		{
			CItem ghg = Item("ghgFactory"), nf3 = Item("nf3");
			int2 fac = HexesNear(GCamera.focusCoords, 8, FreeLand).First();
			Build(ghg, fac);
			PickInPopup(nf3);
			Assert.Equal(1, ((CItem_ContentFactory)ghg).dataRecipe.GetValue(fac));
			Assert.Same(nf3, ((CItem_ContentFactory)ghg).GetRecipe(fac).outputs[0].item);
			Unpick();

			var pump = (CItem_ContentDamPump)Item("damPump");
			int2 spot = HexesNear(GCamera.focusCoords, 8, FreeLand).First();
			Build(pump, spot);
			Unpick();
			Game.Do(ClickOn(spot));
			int dir = pump.dataDirection.GetValue(spot);
			Game.Scene<SSceneHud_Selection>().uiSelection.rotate.buttonClockwise.onClick.Invoke();
			Assert.Equal((dir + 5) % 6, pump.dataDirection.GetValue(spot) % 6);
			Game.Do("key Escape");
		}
		finally { Game.Console("/level " + level); }
	}
}
