/*
 * Shows a character portrait built from separate face, eye and mouth images. SetSprites must run
 * first, because it caches the open and closed sprites that SetMouth, SetEyes, EyesOpened and
 * MouthOpened use.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiCharacter : MonoBehaviour
{
	public Image face;

	public Image eyes;

	public Image mouth;

	private Sprite eyeOpen;

	private Sprite eyeClosed;

	private Sprite mouthOpen;

	private Sprite mouthClosed;

	public bool EyesOpened => eyes.sprite == eyeOpen;

	public bool MouthOpened => mouth.sprite == mouthOpen;

	public void SetSprites(CCharacter character, int faceId)
	{
		CCharacter.FaceElements faceElements = character.faceTypeElements[faceId];
		face.sprite = faceElements.face.Asset;
		eyes.sprite = faceElements.eyes.Asset;
		// The mouth always starts closed, and the eyes start on the open sprite of the chosen
		// face.
		mouth.sprite = character.mouthClosed.Asset;
		eyes.gameObject.SetActive(character.animate);
		mouth.gameObject.SetActive(character.animate);
		eyeOpen = faceElements.eyes.Asset;
		eyeClosed = character.eyeClosed.Asset;
		mouthOpen = faceElements.mouth.Asset;
		mouthClosed = character.mouthClosed.Asset;
	}

	public void SetMouth(bool isOpen)
	{
		mouth.sprite = ((!isOpen) ? mouthClosed : mouthOpen);
	}

	public bool SetEyes(bool isOpen)
	{
		return eyes.sprite = ((!isOpen) ? eyeClosed : eyeOpen);
	}
}
