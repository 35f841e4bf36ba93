/*
 * Links a spawned animal object to its definition and runtime instance.
 */
using UnityEngine;

public class CAnimal : MonoBehaviour
{
    public AnimalInfos infos;
    public AnimalInstance instance;
    public bool isControlled;
}
