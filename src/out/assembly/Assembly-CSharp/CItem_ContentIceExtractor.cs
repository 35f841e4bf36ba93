/// <summary>
/// A factory that works only on hexes whose ice value is at least 0.5: it refuses to be built below
/// that with its own message and skips the base 0.1-second update there. While visible, it animates
/// its model from a per-hex animation step. The arm swings between two per-hex angles, the fan
/// spins and moves up and down, and particles toggle on and off. The step advances while the
/// extractor is working, or otherwise until the cycle reaches its rest phase.
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentIceExtractor : CItem_ContentFactory
{
    public CItemData dataAnimationStep = new CItemData(14, 16383);
    
    public override void Update01s(int2 coords)
    {
        if (SSingleton<SWorld>.Inst.GetIceValue(coords) >= 0.5f)
        {
            base.Update01s(coords);
        }
    }
    
    public override string GetBuildFailedInfosMessageId(int2 coords)
    {
        // A failure message from the base check takes priority over the ice message.
        string msg = base.GetBuildFailedInfosMessageId(coords);
        if (!string.IsNullOrEmpty(msg))
        {
            return msg;
        }
        return SSingleton<SWorld>.Inst.GetIceValue(coords) < 0.5f ? "Message_BuildableOnIce" : null;
    }
    
    public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
    {
        return base.IsBuildable(coords, simulateShift, isRecursiveCall) && SSingleton<SWorld>.Inst.GetIceValue(coords) >= 0.5f;
    }
    
    public override void Update_IfVisible(int2 coords, System.Collections.Generic.List<UnityEngine.Transform> modelsTrs, bool updateAtSpawn = false)
    {
        float angleMinBefore;
        float angleMaxBefore;
        float angleMinAfter;
        float angleMaxAfter;
        // A fixed per-hex draw picks the swing ranges, and then each angle is a start value plus a
        // random share of its range.
        float f = SMisc.Random(coords.x, coords.y);
        if (f < 0.4f)
        {
            angleMinBefore = -140f;
            angleMaxBefore = 50f;
            angleMinAfter = -30f;
            angleMaxAfter = 50f;
        }
        else if (f < 0.4f)
        {
            angleMinBefore = -70f;
            angleMaxBefore = 60f;
            angleMinAfter = 60f;
            angleMaxAfter = 50f;
        }
        else
        {
            angleMinBefore = 60f;
            angleMaxBefore = 20f;
            angleMinAfter = 120f;
            angleMaxAfter = 20f;
        }
        float angleMin = angleMinBefore + angleMaxBefore * SMisc.Random(coords.x, coords.y, 1);
        float angleMax = angleMinAfter + angleMaxAfter * SMisc.Random(coords.x, coords.y, 2);
        // anim runs from 0 to 1 over one cycle, and remap runs from 0 to 1 twice per cycle. In the
        // first half the arm swings from angleMin to angleMax, and in the second half it swings
        // back; for example, anim 0.45 gives remap 0.9 with dir true.
        float anim = (float)dataAnimationStep.GetValue(coords) / (float)dataAnimationStep.valueMax;
        float remap = (anim * 2f) % 1f;
        bool dir = anim < 0.5f;
        float angle = SMisc.RemapClamped(remap, 0.8f, 1f, dir ? angleMin : angleMax, dir ? angleMax : angleMin);
        UnityEngine.Transform trExtractor = modelsTrs[0].GetChild(0);
        trExtractor.localEulerAngles = new UnityEngine.Vector3(0f, angle, 0f);
        float rotateDeg = (remap < 0.1f) ? SMisc.RemapClamped(remap, 0f, 0.1f, 0f, 1000f) : SMisc.RemapClamped(remap, 0.7f, 0.8f, 1000f, 0f);
        UnityEngine.Transform trFan = trExtractor.GetChild(0);
        trFan.Rotate(UnityEngine.Vector3.up, UnityEngine.Time.deltaTime * rotateDeg, UnityEngine.Space.Self);
        float height = (remap < 0.3f) ? SMisc.RemapClamped(remap, 0.1f, 0.3f, 0.55f, -0.4f) : SMisc.RemapClamped(remap, 0.5f, 0.7f, -0.4f, 0.55f);
        trFan.localPosition = new UnityEngine.Vector3(trFan.localPosition.x, height, trFan.localPosition.z);
        // A full cycle takes 60 seconds. When not extracting, the step still advances until remap
        // reaches 0.8, so the animation rests in its swing phase.
        if (IsExtracting(coords) || remap < 0.8f)
        {
            anim += UnityEngine.Time.deltaTime / 60f;
            anim %= 1f;
            dataAnimationStep.SetValue(coords, (int)((anim * dataAnimationStep.valueMax)));
        }
        modelsTrs[0].GetComponent<CFxOnItem>().UpdateParticlesToggle((remap > 0.13f) && (remap < 0.67f));
    }
    
    private bool IsExtracting(int2 coords)
    {
        // Extraction counts only when the hex is not flooded, is on ice, and has progress strictly
        // between 0 and its maximum.
        return GHexes.water[coords.x, coords.y] < this.waterLevelStopBuildings && SSingleton<SWorld>.Inst.GetIceValue(coords) >= 0.5f && dataProgress.GetValue(coords) != 0 && dataProgress.GetValue(coords) != dataProgress.valueMax;
    }
}
