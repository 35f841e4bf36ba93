/*
 * One row in the mod list UI. It shows a mod, and each frame it syncs the store and upload buttons
 * and the toggle state from the mod. Clicks, drags and hover go to the mods scene, and the active
 * flag is stored in PlayerPrefs keyed by the mod's path.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
			

public class CUiMod : MonoBehaviour, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public Toggle toggle;
	public Text title;
	public Text textId;
	public Text textOwnerId;
	public CTooltipTarget[] tooltips;
	public Button buttonStore;
	public Button buttonFolder;
	public Button buttonUpload;
	public Button buttonDelete;
	public GameObject ownerActions;
	public CMod mod;

	public void OnInit()
	{
		foreach (var t in tooltips)
		{
			// Tooltip texts hold localization keys and are replaced in place with the translated
			// strings.
			t.text = SLoc.Get(t.text);
		}

		// The toggle is set without firing OnToggle, so initialization does not change mod.active
		// or PlayerPrefs. Update does the same.
		toggle.SetIsOnWithoutNotify(false);
	}

	public void Update()
	{
		if (mod != null)
		{
			buttonStore.gameObject.SetActive(mod.IsInStore());
			buttonUpload.gameObject.SetActive(mod.IsOwnedByUser());
			toggle.SetIsOnWithoutNotify(mod.active);
		}
	}

	public void OnToggle(bool state)
	{
		mod.active = state;
		PlayerPrefs.SetInt(mod.path, state ? 1 : 0);
	}

	public void OnEdit()
	{
		SSceneSingleton<SSceneMods>.Inst.OnUpdateItemClick(mod);
	}

	public void OnDelete()
	{
		// Deletion runs only from the popup's confirm callback.
		SSceneSingleton<SSceneUIOverlay>.Inst.popup.Show(SLoc.Get("CHOOSE_LOAD_DELETE"), "COMMON_CONFIRM", "COMMON_CANCEL", () => {
			SSceneSingleton<SSceneMods>.Inst.DeleteMod(mod);
		}, null, false);
	}

	public void OnClickLink()
	{
		// Opens the mod's store page by its store id, using a custom URL scheme.
		Application.OpenURL($"steam://url/CommunityFilePage/{mod.storeInfos.id}");
	}

	public void OnClickFolder()
	{
		Application.OpenURL("file://" + mod.path);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		SSceneSingleton<SSceneMods>.Inst.OnModDrag(this, true);
	}

	public void OnDrag(PointerEventData data)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		SSceneSingleton<SSceneMods>.Inst.OnModDrag(this, false);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		SSceneSingleton<SSceneMods>.Inst.OnModMouseEnter(this);
	}
}
