/*
 * Holds the UI scale as a whole-number slider step from 0 to 20 and maps each step to a scale
 * factor of 0.7 + 0.1 × step, so the default step 3 gives 1.0 (100%). On Init, screens taller than
 * 1200 pixels get a larger default, which is applied immediately. While the slider moves, only the
 * stored value and the percentage label change. The scene manager receives the new scale only when
 * the nested DragTrigger reports the end of a drag or a click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class COptionFloat_UiScaling : COptionFloat
{
    public override void Init(string codeName_)
    {
        base.Init(codeName_);
        if (Screen.height > 1200)
        {
            this.value = this.defaultValue = GetDefaultValue(Screen.height);
            Apply();
            Debug.Log("- High resolution (height=" + Screen.height + "): default scale is set to " + (GetScale() * 100).ToString() + "%");
        }
    }
    int GetDefaultValue(int height)
    {
        // Integer arithmetic: the multiplication happens before the division, so height 2160 gives
        // 3 + 9600 / 1200 = 11 (scale 1.8), and height 1440 gives 3 + 2400 / 1200 = 5 (scale 1.2).
        int iDefaultValue = 3 + 10 * (height - 1200) / 1200;
        return iDefaultValue;
    }
    public override void InstantiateUI(Transform uiOptionsContainer, bool isInLauncher=false)
    {
        base.InstantiateUI(uiOptionsContainer, isInLauncher);

        _slider.wholeNumbers = true;
        _slider.maxValue = 20;
        _slider.value = GetSavedValue();

        // The trigger keeps a back-reference to this option, so that finishing a drag or clicking
        // runs Apply and then RefreshUI.
        _slider.gameObject.AddComponent<DragTrigger>()._option = this;

        RefreshUI();
    }
    public override void RefreshUI()
    {
        _slider.value = value;
        _textValue.text = Mathf.RoundToInt(GetScale() * 100).ToString() + "%";
    }
    public override void Apply()
    {
        SSingleton<SScenesManager>.Inst.SetUiScaling(GetScale());
    }
    /// <summary>
    /// Apply is not called here; the new scale reaches the scene manager only through DragTrigger.
    /// </summary>
    protected override void OnToggleChange(float newValue)
    {
        value = newValue;
        RefreshUI();
    }

    float GetScale()
    {
        // Step 0 gives 0.7 and step 20 gives 2.7.
        return 0.7f + .1f * value;
    }
    class DragTrigger : EventTrigger
    {
        public COptionFloat_UiScaling _option;

        public override void OnEndDrag(PointerEventData data)
        {
            _option.Apply();
            _option.RefreshUI();
        }
        public override void OnPointerClick(PointerEventData eventData)
        {
            _option.Apply();
            _option.RefreshUI();
        }
    }
}
