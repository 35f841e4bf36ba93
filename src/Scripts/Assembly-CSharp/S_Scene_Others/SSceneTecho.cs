/*
 * On activation, builds a production chart: each factory recipe output depends on its inputs and
 * its factory, each ground mineral on the extractor, and each silo's output on the silo. Every
 * item gets a Tech whose line is pushed below its deepest dependency and then adjusted by fixed
 * rules for named items. The techs are then sorted by line, by whether they are containers, and by
 * id, and laid out as a grid of CUiItemTech cells under itemsParent. Update draws each dependency
 * link with Debug.DrawLine, lighter for the producer link.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SSceneTech : SSceneSingleton<SSceneTech>
{
	public class Tech
	{
		public CItem item;
		public CItem producer;
		public int line;
		public Vector2 position;
		public CUiItemTech uiItem;
		public RectTransform uiTransform;
		public List<CItem> dependencesItems = new List<CItem>();
		public List<Tech> dependencesTechs = new List<Tech>();
		
		public bool IsContainer()					=> item is CItem_Intermediary || item is CItem_GroundMineral;
		public int GetCompareValue()				=> line * 10000 + ( IsContainer() ? 0 : 1) * 1000 + item.id;
	}

	List<Tech> techs = new List<Tech>();
	public RectTransform itemsParent;
	public CUiItemTech uiItemPrefab;
	
	//========================================================================

	public override bool TryCancel( bool isEscape = false)
	{
		Deactivate();
		return true;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Refresh();
	}
	
	public void OnClickClose()
	{
		Deactivate();
	}

	protected override void OnDeactivate()
	{
		GAudio.uiBack.Play();
		base.OnDeactivate();
	}

	void Update()
	{
		foreach( var techFrom in techs)
		{
			foreach( var techTo in techFrom.dependencesTechs)
			{
				var colorLine = Color.black;
				if ( techTo.item == techFrom.producer)
					colorLine = new Color( 1, 1, 1, 0.5f);
				Debug.DrawLine( techTo.uiTransform.position, techFrom.uiTransform.position, colorLine);
			}
		}
	}

	void Refresh()
	{
		// The first extractor-type item in GItems.items is used as the producer for every mineral.
		var extractor = GItems.items.Find( x => x is CItem_ContentExtractor) as CItem_ContentExtractor;
		foreach( var item in GItems.items)
		{
			if ( item is CItem_ContentFactory fac)
			{
				GetTech( fac);
				foreach( var recipe in fac.recipes)
				{
					foreach( var input in recipe.inputs)
						GetTech( input.item);
					foreach( var output in recipe.outputs)
					{
						var tech = GetTech( output.item);
						// Only the first recipe that produces an output defines its dependencies;
						// later recipes for the same item add nothing.
						if ( tech.dependencesItems.Count == 0)
						{
							foreach( var input in recipe.inputs)
								tech.dependencesItems.Add( input.item);
							tech.dependencesItems.Add( fac);
							tech.producer = fac;
						}
					}
				}
			}
			if ( item is CItem_GroundMineral mineral)
			{
				var tech = GetTech( mineral);
				tech.dependencesItems.Add( extractor);
				tech.producer = extractor;
			}
			if ( item is CItem_ContentSilo silo)
			{
				var tech = GetTech( silo.itemOut);
				tech.dependencesItems.Add( silo);
				tech.producer = silo;
			}
		}
		foreach( var tech in techs)
		{
			Debug.Log( $"{tech.item.codeName}\t {tech.IsContainer()}");
			foreach( var item in tech.dependencesItems)
				tech.dependencesTechs.Add( techs.Find( x => x.item == item));
		}
		
		const int nbLoop = 100;
		for ( int i = 0; i < nbLoop; i++)
		{
			foreach( var tech in techs)
			{
				foreach( var dependence in tech.dependencesTechs)
					tech.line = Mathf.Max( tech.line, dependence.line + 1);
				
				ForceLine( tech, typeof( CItem_GroundMineral), 0);
				
				ForceLine( tech, "steel", 1);
				
				ForceLine( tech, "mechanicalParts", 2);
				ForceLine( tech, "extractor", 2);
				ForceLine( tech, "depot", 2);

				ForceLine( tech, "factoryAssemblyPlant", 3);
				ForceLine( tech, "factory", 3);
				
				ForceLineMin( tech, "spaceliftGroundbase", 10);
				ForceLineMin( tech, "diverseSeeds", 12);
				ForceLineMin( tech, "farmSeeds", 13);
				ForceLineMin( tech, "harvest", 13);
				ForceLineMin( tech, "farm", 13);
				ForceLineMin( tech, "silo", 13);
				ForceLineMin( tech, "factoryAgricultural", 13);

				if ( tech.line > 80)
					Debug.Log( "error in techs line computations");
			}
		}

		techs.Sort( (x,y) => x.GetCompareValue().CompareTo( y.GetCompareValue()));

		SMisc.DestroyChildren( itemsParent);
		int count = 0;
		var cellSize = 60f;
		var lastPos = int2.zero;
		foreach( var tech in techs)
		{
			if ( tech.line > lastPos.y)
			{
				lastPos.y += 1;
				lastPos.x = 0;
			}
			if ( !tech.IsContainer())
				lastPos.x = Mathf.Max( lastPos.x, 6);
			
			tech.uiItem = Instantiate(uiItemPrefab, itemsParent);
			tech.uiItem.SetItem( tech.item);
			tech.uiTransform = tech.uiItem.transform as RectTransform;
			tech.position = new Vector2( (float) (1+lastPos.x), (float) (-1-lastPos.y)) * cellSize;
			tech.uiTransform.anchoredPosition = tech.position;
			count += 1;
			
			lastPos.x += 1;
		}
	}

	/// <summary>
	/// Exact type match only; subclasses of itemClass are not forced.
	/// </summary>
	void ForceLine( Tech tech, System.Type itemClass, int line)
	{
		if ( tech.item.GetType() == itemClass)
			tech.line = line;
	}
	
	void ForceLine( Tech tech, string itemName, int line)
	{
		if ( tech.item.codeName == itemName)
			tech.line = line;
	}
	
	void ForceLineMin( Tech tech, string itemName, int lineMin)
	{
		if ( tech.item.codeName == itemName)
			tech.line = Mathf.Max( tech.line, lineMin);
	}

	/// <summary>
	/// Linear search by reference; an item not found gets a new Tech that is registered, so each
	/// item has a single Tech in techs.
	/// </summary>
	Tech GetTech( CItem item_)
	{
		foreach( var tech in techs)
		{
			if ( tech.item == item_)
				return tech;
		}
		var result = new Tech();
		result.item = item_;
		techs.Add( result);
		return result;
	}
}
