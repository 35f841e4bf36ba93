/*
 * Holds two mesh renderer references, a badge and a city panel, with no behavior.
 */
using UnityEngine;

public class CBadgeSetup : MonoBehaviour
{
    public MeshRenderer badgeMesh;
    public MeshRenderer cityPanel;
}
