/*
 * Modal popup that lists selectable items or factory recipes, sorted into the groups of
 * GItemsUIGroups, and applies a click to every coordinate gathered in _pickCoords. A Show method
 * records the target coordinates, activates the scene, clears old cells through Refresh, adds one
 * CUiItem per candidate through AddItemToList, highlights entries that nearby depots or factories
 * already involve, and finishes with RefreshItemList to size the layout. Clicking a cell runs
 * OnClickItem, which records history, changes each target's item, recipe or transported item, then
 * tears the popup down as ClosePopup does. Reset must have built itemGroups before any Show call,
 * since every cell is parented under one of those groups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SScenePopup : SSceneSingleton<SScenePopup>
{
    public CItem  ResultItem    { get; set; }
	public int    ResultInteger { get; set; }

    public RectTransform mainPanel;
	public Text         titleText;
	public Button       closeButton;
	
	/// <summary>
	/// x is the minimum and y the maximum scroll view height; RefreshItemList clamps the panel
	/// height into this range.
	/// </summary>
	public Vector2 scrollViewHeightMinMax = new Vector2( 300, 654 );
	/// <summary>
	/// Panel width while the recipe preview is shown; Refresh restores panelWidthItemSelection.
	/// </summary>
	public float   panelWidthItemRecipe   = 1230;
	public float   panelWidthItemSelection= 1190;
	
	/// <summary>
	/// Template objects: Reset clones labelRef and itemsParentRef once per group, AddItemToList
	/// clones uiItemRef per cell, and the templates themselves are kept hidden.
	/// </summary>
	[Serializable]
	public struct ItemList
    {
	    public GameObject panel;
	    public Text       labelRef;
	    public RectTransform itemsParentRef;
	    public CUiItem    uiItemRef;
    }
    /// <summary>
    /// Runtime label and cell container created by Reset for one CItemUIGroup.
    /// </summary>
    public class UiGroup
    {
	    public CItemUIGroup uiGroup; 
	    public Text         label; 
	    public RectTransform itemsParent;
    }
    public ItemList uiItems;
	public GameObject uiRecipeFactory_Parent;
	public CUiRecipe  uiRecipeFactory;
	

	public LayoutElement uiScrollViewLayout;

    List<UiGroup> itemGroups      = new List<UiGroup>();
    /// <summary>
    /// Targets the next click applies to; OnUpdate previews recipes for the first entry, and every
    /// close clears the list.
    /// </summary>
    List<int2>    _pickCoords     = new List<int2>();
    /// <summary>
    /// Scratch lists handed to ApplyOnNeighbors so each recipe pick reuses the same buffers.
    /// </summary>
    List<int2>    _bufferCoords   = new List<int2>();
    List<int>     _bufferIndices  = new List<int>();
    
	
	//========================================================================   
	
	public override bool TryCancel( bool isEscape)
	{
		// Any cancel, escape or not, closes the popup without applying anything and is reported as
		// handled.
		ClosePopup(false);
		return true;
	}
	
	protected override void OnDeactivate()
	{
		GAudio.uiBack.Play();
		base.OnDeactivate();
	}
	
	//========================================================================   
	
	public void ShowItemsPickUp( int2 pickCoords)
	{
		_pickCoords.Add( pickCoords);
		
		titleText.text = SLoc.Get("Popup_ItemPicking");
		Activate();
		Refresh();
		uiItems.panel.SetActive( true);
	
		Dictionary<CItem, CUiItem> itemsShown = new Dictionary<CItem, CUiItem>();
		
		// Offers every ground mineral and every unlocked intermediary; the dictionary maps each
		// item to its cell so SetItemInRange can recolour it.
		for ( int i = 0; i < GItems.items.Count; i++)
		{
			if (( GItems.items[i] is CItem_GroundMineral) || ( GItems.items[i] is CItem_Intermediary && GItems.items[i].IsItemUnlocked()))
				itemsShown[GItems.items[i]] = AddItemToList(GItems.items[i]);
		}
		
		// Only for a depot target: items consumed or produced by factories within contac.range, or
		// held by depots within it, are marked as in range.
		CItem_ContentDepot contac = SSingleton<SWorld>.Inst.GetContent(pickCoords) as CItem_ContentDepot;
		if ( contac != null)
		{
			var inRange = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange( pickCoords, contac.range);
			for ( int i = 0; i < inRange.Count; i++)
			{
				var cnt0 = SSingleton<SWorld>.Inst.GetContent( inRange[i]);
				if ( cnt0 is CItem_ContentFactory fac)
				{
					var recipe = fac.GetRecipe( inRange[i]);
					if (recipe == null)
						continue;
					for ( int j = 0; j < recipe.inputs.Count; j++)
						SetItemInRange( itemsShown, recipe.inputs[j].item);
					for ( int j = 0; j < recipe.outputs.Count; j++)
						SetItemInRange( itemsShown, recipe.outputs[j].item);
				}
				else if ( cnt0 is CItem_ContentDepot depot )
				{
					var item = depot.GetMainStackItem( inRange[i]);
					if ( item != null)
						SetItemInRange( itemsShown, item);
				}
			}
		}
		
		RefreshItemList();
	}
	
	/// <summary>
	/// Requires a non-empty selection; all selected coordinates become targets, while the list
	/// itself is built from the first selected entry.
	/// </summary>
	public void ShowItemsPickUpAllSelection()
	{
		for (int i = 0; i < SSingleton<SSelection>.Inst.selection.Count; i++)
			_pickCoords.Add( SSingleton<SSelection>.Inst.selection[i].coords);
		ShowItemsPickUp( SSingleton<SSelection>.Inst.selection[0].coords);
	}
	
	public void Show_Factory_RecipePickAllSelection()
	{
		for (int i = 0; i < SSingleton<SSelection>.Inst.selection.Count; i++)
			_pickCoords.Add( SSingleton<SSelection>.Inst.selection[i].coords);
		Show_Factory_RecipePick( SSingleton<SSelection>.Inst.selection[0].coords);
	}
	
	/// <summary>
	/// The content at pickCoords must be a factory, since contac is used without a null check.
	/// </summary>
	public void Show_Factory_RecipePick( int2 pickCoords )
	{
		_pickCoords.Add( pickCoords);

		titleText.text = SLoc.Get("Popup_RecipePicking");
		Activate();
		Refresh();
		uiItems.panel.SetActive( true);

		Dictionary<CRecipe, CUiItem> recipesShown = new Dictionary<CRecipe, CUiItem>();
		
		CItem_ContentFactory contac = SSingleton<SWorld>.Inst.GetContent(pickCoords) as CItem_ContentFactory;
		// Only unlocked recipes are listed, each shown by its first output item and carrying its
		// recipe so that a click maps back exactly.
		for ( int i = 0; i < contac.recipes.Length; i++)
		{
			if ( contac.recipes[i].IsUnlocked())
				recipesShown[contac.recipes[i]] = AddItemToList( contac.recipes[i].outputs[0].item, contac.recipes[i]);
		}
		// Visits neighbours up to distance 4; a depot counts only if its range reaches back that
		// far, e.g. a depot 3 away with range 2 is skipped, and recipes using or making its item
		// are highlighted.
		SSingleton<SWorld>.Inst.ApplyOnNeighbors( pickCoords, 4, false,
			( int index, int2 coords, int currentRange) =>
			{
				var depot = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentDepot;
				if ( depot != null && depot.range >= currentRange)
				{
					var itemPicked = depot.GetStack( coords).item;
					foreach (var recipe in recipesShown.Keys)
					{
						for ( int j = 0; j < recipe.inputs.Count; j++)
						{
							if ( itemPicked == recipe.inputs[j].item)
								recipesShown[recipe].imageBackground.color = GColors.colorPopupItemInRange.ColorGamma;
						}
						for ( int j = 0; j < recipe.outputs.Count; j++)
						{
							if ( itemPicked == recipe.outputs[j].item)
								recipesShown[recipe].imageBackground.color = GColors.colorPopupItemInRange.ColorGamma;
						}
					}
				}
			}, _bufferCoords, _bufferIndices
		);
		
		RefreshItemList();

		// The preview starts on the factory's current recipe at pickCoords and is shown with the
		// panel widened to the recipe width.
		uiRecipeFactory_Parent.SetActive( true);
		mainPanel.sizeDelta = new Vector2( panelWidthItemRecipe, mainPanel.sizeDelta.y);
		uiRecipeFactory.SetRecipe( contac.GetRecipe(pickCoords), false, default, true);
	}

	/// <summary>
	/// Destroys every generated cell but keeps the group labels and containers, then hides the list
	/// and the preview and restores the selection width.
	/// </summary>
	public void Refresh()
	{
		uiItems.panel.SetActive( false);
		for ( int i = 0; i < itemGroups.Count; i++)
		{
			for ( int j = itemGroups[i].itemsParent.childCount - 1; j >= 0; j--)
				Destroy(itemGroups[i].itemsParent.GetChild(j).gameObject);
		}
		uiRecipeFactory_Parent.SetActive( false);
		mainPanel.sizeDelta = new Vector2( panelWidthItemSelection, mainPanel.sizeDelta.y);
	}
    
    #region Unity gen OnClicks
    
    //========================================================================
	// Init

	protected override void OnInit()
	{
		// Templates are hidden before Reset clones them, so the clones start hidden until
		// RefreshItemList shows the groups that have cells.
		uiItems.itemsParentRef.gameObject.SetActive(false);
		uiItems.labelRef.     gameObject.SetActive(false);
		Reset();
		
		base.OnInit();
	}
	
	/// <summary>
	/// Assumes the container template has at least one child; the clone's first child is destroyed
	/// so that each group starts with no cells.
	/// </summary>
	public override void Reset()
	{
		for ( int i = 0; i < GItemsUIGroups.uiGroups.Count; i++)
		{
			CItemUIGroup groupData = GItemsUIGroups.uiGroups[i];
			UiGroup group = new UiGroup();
			itemGroups.Add(group);
			
			group.uiGroup = groupData;
			group.label = Instantiate( uiItems.labelRef, uiItems.panel.transform, false);
			group.label.name = $"{groupData.codeName} text";
			group.label.text = SLoc.Get( "ITEMGROUP_NAME_" + groupData.codeName).ToUpper();
			group.itemsParent = Instantiate( uiItems.itemsParentRef, uiItems.panel.transform, false);
			group.itemsParent.name = $"{groupData.codeName} items";
			Destroy( group.itemsParent.GetChild(0).gameObject);
		}
	}

	/// <summary>
	/// Runs only while the recipe preview is visible; it finds the cell under the topmost UI hit
	/// (the last match wins) and previews that cell's recipe for the factory at the first target.
	/// </summary>
	protected override void OnUpdate()
	{
		// Show This recipe on mouse over uiItem. Not perfect because it doesn't really work on mouseover, but works on recipe changed
		if ( uiRecipeFactory_Parent.activeSelf)
		{
			CUiItem itemToShow = null;
			List<RaycastResult> rayCastResults = SSingleton<SScenesManager>.Inst.GetMouseRaycastResults();
			if ( rayCastResults.Count > 0)
			{
				for ( int i = 0; i < itemGroups.Count; i++)
				{
					for (int j = 0;  j < itemGroups[i].itemsParent.childCount; j++)
					{
						var item = itemGroups[i].itemsParent.GetChild(j);
						if ( rayCastResults[0].gameObject.transform.IsChildOf( item))
							itemToShow = item.GetComponent<CUiItem>();
					}
				}
			}
			if ( itemToShow != null)
			{
				var factory = SSingleton<SWorld>.Inst.GetContent( _pickCoords.First()) as CItem_ContentFactory;
				if ( factory == null)
					Debug.LogWarning("- factory null, it should not happen" );
				if ( factory != null)
				{ 
					var recipe = GetRecipeFromUiItem( factory, itemToShow);
					if ( recipe != null)
                        uiRecipeFactory.SetRecipe( recipe, false, default, true);
				}
			}
		}
	}
	
	//========================================================================
	// Events

	public void OnClickOK()
	{
		ClosePopup(true);
	}
	
	public void OnClickCancel()
	{
		ClosePopup(false);
	}
	
	//========================================================================
	
	public void ClosePopup(bool result)
	{
		Deactivate();
		Refresh();
		_pickCoords.Clear();
	}
	
	//========================================================================
	// Private methods

	private void OnClickItem(CUiItem uiItem)
	{
		CItem itemClicked = uiItem.item;
		for ( int k = 0; k < _pickCoords.Count; k++)
		{
			int2 coord = _pickCoords[k];
			
			SSingleton<SHistory>.Inst.historyBuild.doing.Add( new SSelection.SelectedContent( coord), SHistory.ActionType.Modified);

			var cnt0 = SSingleton<SWorld>.Inst.GetContent(coord);
			CItem_ContentDepot contac = cnt0 as CItem_ContentDepot;
			if ( contac != null && itemClicked != null)
			{
				if ( contac.GetStack(coord).item != itemClicked )
				{
					SSingleton<SItems>.Inst.DumpContainersAround( coord, contac.GetStack(coord).item, contac.GetStack(coord).nb);
					contac.SetItem( coord, itemClicked);
				}
			}
			CItem_ContentFactory factory = cnt0 as CItem_ContentFactory;
			if ( factory != null )
			{
				var factoryRecipe = GetRecipeFromUiItem( factory, uiItem);
				if ( factoryRecipe != null && factory.recipes.Contains(factoryRecipe))
					factory.ChangeRecipeIFN( coord, Array.IndexOf(factory.recipes, factoryRecipe ));
				else
					Debug.LogError($"Selected recipe not found {itemClicked?.codeName} in {cnt0.codeName}");
			}
			if ( cnt0 is CItem_WayStop wayStop)
			{
				SSingleton<SWays>.Inst.GetLine(coord).SetItemTransported( itemClicked);
			}
			SSingleton<SViewArea>.Inst.OnChangeHex( coord);
		}
		SSingleton<SHistory>.Inst.historyBuild.AddDoing();
		
		SSceneSingleton<SSceneHud_Selection>.Inst.RefreshSelectionPanel( true);
		
		// In Build mode with nothing selected, the first target becomes the selection and the mode
		// switches to Duplicate.
		if ( GScene3D.actionMode == GScene3D.ActionModes.Build && SSingleton<SSelection>.Inst.selection.Count == 0)
		{
			SSingleton<SSelection>.Inst.selection.Add( new SSelection.SelectedContent( _pickCoords[0]));
			SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
			GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
		}
		
		Deactivate();
		Refresh();
		_pickCoords.Clear();
	}

	/// <summary>
	/// Returns null for a null item or for an item whose uiGroup matches no group, so that item
	/// gets no cell.
	/// </summary>
	private CUiItem AddItemToList( CItem item, CRecipe recipe = null)
	{
		if ( item == null)
			return(null);

		for ( int i = 0; i < itemGroups.Count; i++)
		{
			if ( itemGroups[i].uiGroup == item.uiGroup)
			{
				var cellRow = Instantiate(uiItems.uiItemRef, itemGroups[i].itemsParent, false);
				cellRow.SetCallback(OnClickItem);
				cellRow.item = item;
				cellRow.gameObject.SetActive( true);
				cellRow.textAdditional.text = null;
				cellRow.recipe = recipe;
				return(cellRow);
			}
		}
		return(null);
	}
	
	void RefreshItemList()
	{
		// here quite a quirk to handle Layout Horizontal/Vertical fitters jubilations. Not perfect on firstLoading but works
		LayoutRebuilder.ForceRebuildLayoutImmediate( uiItems.panel.transform as RectTransform);
		for ( int i = 0; i < itemGroups.Count; i++)
		{
			bool hasChildren = itemGroups[i].itemsParent.childCount > 0;
			itemGroups[i].label.       gameObject.SetActive(hasChildren);
			itemGroups[i].itemsParent. gameObject.SetActive(hasChildren);
			foreach(var ui in itemGroups[i].itemsParent.GetComponentsInChildren<CUiItem>())
				ui.Refresh();
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate( uiItems.panel.transform as RectTransform);
		uiItems.itemsParentRef.transform.gameObject.SetActive(false);
		uiItems.labelRef.      transform.gameObject.SetActive(false);
		// The absolute panel height is clamped, e.g. 800 becomes 654 and 120 becomes 300 with the
		// default range.
		uiScrollViewLayout.minHeight = Mathf.Clamp( Mathf.Abs( (uiItems.panel.transform as RectTransform).sizeDelta.y), scrollViewHeightMinMax.x, scrollViewHeightMinMax.y);
	}

	/// <summary>
	/// Prefers the recipe stored on the cell; otherwise it takes the first factory recipe whose
	/// first output is the cell's item, or null when none matches.
	/// </summary>
	private CRecipe GetRecipeFromUiItem( CItem_ContentFactory factory, CUiItem uiItem)
	{
		if ( uiItem.recipe != null)
			return uiItem.recipe;
		int index = Array.FindIndex( factory.recipes, x => x.outputs[0].item == uiItem.item);
		if ( index >= 0)
			return factory.recipes[index];
		return null;
	}

	/// <summary>
	/// Items that have no cell in the list are ignored.
	/// </summary>
	private void SetItemInRange( Dictionary<CItem, CUiItem> itemsShown, CItem item)
	{
		if ( itemsShown.TryGetValue( item, out var ui))
		{
			ui.imageBackground.color = GColors.colorPopupItemInRange.ColorGamma;
			ui.textAdditional.text = SLoc.Get("Popup_ItemInRange");
		}
	}
	
	#endregion
}
