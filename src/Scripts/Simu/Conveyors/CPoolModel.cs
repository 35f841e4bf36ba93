/*
 * One pooled model instance, with its animation state and the target it was last lent to.
 */
using UnityEngine;

public class CPoolModel{
    public Transform transform;
    public Animator animator;
    public bool animOn;
    public CFxOnItem fxOnItem;
    public IPoolTarget target;      // who used it last
    public int lastFrameDrawn = -1;
}
