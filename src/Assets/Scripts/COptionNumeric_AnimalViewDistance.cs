/*
 * Shows the animal view distance as a whole-number slider limited to 20–200, with the label
 * showing the value rounded to an integer.
 */
using UnityEngine;
using UnityEngine.UI;

public class COption_AnimalViewDistance : COptionFloat
{
    public override void InstantiateUI(Transform uiOptionsContainer, bool isInLauncher = false)
    {
        base.InstantiateUI(uiOptionsContainer, isInLauncher);

        _slider.wholeNumbers = true;
        _slider.maxValue = 200;
        _slider.minValue = 20;
        _slider.value = GetSavedValue();
    }
    public override void RefreshUI()
    {
        _slider.value = value;
        _textValue.text = Mathf.RoundToInt(value).ToString();
    }
}
