using UnityEngine;

// One model instance of a CPoolModels, lent to a target each frame it is drawn.
public class CPoolModel{
    public Transform transform;
    public Animator animator;
    public bool animOn;
    public CFxOnItem fxOnItem;
    public IPoolTarget target;      // who used it last
    public int lastFrameDrawn = -1;
}
