/*
 * Gives each SScene subclass a static Inst handle, set in Awake to the instance that woke last,
 * and loads an EventSystem prefab when none exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// Scene singleton
public class SSceneSingleton<T> : SScene where T : SScene {
    static T _inst;

    public static T Inst {
        get {
            // Returns null after logging when no instance has woken.
            if (SSceneSingleton<T>._inst == null) {
                Debug.LogError(typeof(T) + " was not found. Please check the scene is in the 'Scenes in Build' in the build settings.");
            }
            return SSceneSingleton<T>._inst;
        }
    }

    protected override void Awake() {
        base.Awake();
        SSceneSingleton<T>._inst = this as T;
        if (FindObjectOfType<EventSystem>() == null) {
            Instantiate(Resources.Load<EventSystem>("Engine/Prefabs/EventSystem"));
        }
    }
}
