/*
 * Each late frame, turns this object to face the camera's way, sharing its up.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	public Camera m_Camera;
	void LateUpdate() {
        transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.forward, m_Camera.transform.rotation * Vector3.up);
    }
}
