/*
 * A position and a rotation, with interpolation between two of them.
 */
using UnityEngine;

public struct CTransform
{
    public Vector3 pos;
    public Quaternion rot;

    /// <summary>
    /// Its rotation is the all-zero quaternion, not the identity.
    /// </summary>
    public static readonly CTransform zero = new CTransform();

    public CTransform(Vector3 pos_, Quaternion rot_){
        pos = pos_;
        rot = rot_;
    }

    /// <summary>
    /// Only the position is tested: a transform at the origin counts as zero whatever its rotation.
    /// </summary>
    public bool Zero => pos == Vector3.zero;
    public bool NotZero => !Zero;

    public void Reset(){
        this = zero;
    }

    public static CTransform Lerp(CTransform a, CTransform b, float t){
        return new CTransform(Vector3.Lerp(a.pos, b.pos, t), Quaternion.Lerp(a.rot, b.rot, t));
    }
}
