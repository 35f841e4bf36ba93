/*
 * Holds scene Transform references for a silo's in/out points and their tops.
 */
using UnityEngine;

public class CSiloModel : MonoBehaviour
{
    public Transform siloIn;
    public Transform siloOut;

    public Transform siloInTop;
    public Transform siloOutTop;
}
