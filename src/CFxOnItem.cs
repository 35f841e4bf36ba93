/*
 * Drives an item's visual effects: it clears its trail renderers, shows or hides a model effect
 * parent, and plays or stops particle systems to match a working flag, either all of them or one
 * by index. It also remembers the last progress value it was given, so a caller can compare the
 * old and new values on each update.
 */
using UnityEngine;

public class CFxOnItem : MonoBehaviour
{
    public ParticleSystem[] particlesToggle;
    public GameObject fxSpawnedAtProgressEnd;

    /// <summary>
    /// Starts at 0, so the first UpdateProgress call returns 0.
    /// </summary>
    int progressLastValue = 0;
    public GameObject modelParentFx;
    public TrailRenderer[] trails;

    public void ClearTrails()
    {
        if(trails != null)
        {
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].Clear();
            }
        }
    }

    public void SetModelFxActive(bool active)
    {
        if(modelParentFx != null)
            modelParentFx.SetActive(active);
    }

    /// <summary>
    /// Swaps in the new value and hands back the previous one, e.g. calls with 3 then 5 return 0
    /// then 3; the local copy is read before the field is overwritten.
    /// </summary>
    public int UpdateProgress(int progressNewValue)
    {
        int progressLastValue = this.progressLastValue;
        this.progressLastValue = progressNewValue;
        return progressLastValue;
    }
    public void UpdateParticlesToggle(bool isWorking)
    {
        // particlesToggle must be assigned; Play or Stop is issued only when a system's state
        // differs from isWorking, so calling this every frame changes nothing once they match.
        for (int i = 0; i < particlesToggle.Length; i++)
        {
            if (isWorking && !particlesToggle[i].isPlaying)
                particlesToggle[i].Play();
            else if (!isWorking && particlesToggle[i].isPlaying)
                particlesToggle[i].Stop();
        }
    }
    public void UpdateParticlesToggle(bool isWorking, int index)
    {
        // An index at or past the array length is ignored.
        if(index < particlesToggle.Length)
        {
            if (isWorking && !particlesToggle[index].isPlaying)
                particlesToggle[index].Play();
            else if (!isWorking && particlesToggle[index].isPlaying)
                particlesToggle[index].Stop();
        }
    }
}
