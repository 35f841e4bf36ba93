/*
 * Singleton that holds the registered assets and the GameObjects spawned for them. Load starts
 * every asset's loading. WaitForLoadingAssets is a coroutine that polls until the assets flagged
 * waitForLoad report loaded or a timeout passes, then logs each asset not successfully loaded.
 * Reset destroys the spawned objects and clears both lists.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Object;
using UnityEngine.SceneManagement;

public class SAssets : SSingleton<SAssets>
{
    public List<CAssetBase> assets = new List<CAssetBase>();

    public List<GameObject> instantiatedGameObjects = new List<GameObject>();

    public void Reset()
    {
        assets.Clear();
        instantiatedGameObjects.ForEach((GameObject go) => { Destroy(go); });
        instantiatedGameObjects.Clear();
    }
    public void Load()
    {
        assets.ForEach((CAssetBase asset) => { asset.Load(); });
    }

    float _timer = 0;
    public void ResetLoadingTimeout()
    {
        _timer = 0;
    }
    public IEnumerator WaitForLoadingAssets()
    {
        ResetLoadingTimeout();
        // The timer grows by a fixed 0.05 per poll rather than by measured time, giving a limit of
        // 200 polls. Calling ResetLoadingTimeout during the wait restarts that count.
        while(_timer < 10 && assets.Any((CAssetBase asset) => {  return !asset.IsLoaded() && asset.waitForLoad; }))
        {
            yield return new WaitForSeconds(.05f);
            _timer += .05f;
        }
        // Checks every asset, including those with waitForLoad off, so those can also produce an
        // error line.
        for(int i=0; i< assets.Count; i++)
        {
            CAssetBase asset = assets[i];
            if(!asset.IsSuccessfullyLoaded())
            {
                Debug.LogError(string.Format("Error loading asset: {0} ({1})\n", asset.codeName, asset));
            }
        }
    }
}
