/*
 * Change detectors for one to four values. IsChanged stores its arguments and returns true on the
 * first call, or whenever any value differs from the previous call; values are compared with
 * EqualityComparer.Default. Because these are structs, they must live in a field and be called in
 * place. A copy keeps its own last values.
 */
using System.Collections.Generic;

public struct controlValue<T>
{
    bool _set;
    T _v;

    public bool IsChanged(T v)
    {
        // _set starts false, so the first call always reports a change, even with default values.
        // For example, IsChanged(0) followed by IsChanged(0) returns true, then false.
        if (_set && EqualityComparer<T>.Default.Equals(_v, v))
            return false;
        _set = true;
        _v = v;
        return true;
    }
}

public struct controlValue<T1, T2>
{
    bool _set;
    T1 _v1;
    T2 _v2;

    public bool IsChanged(T1 v1, T2 v2)
    {
        if (_set && EqualityComparer<T1>.Default.Equals(_v1, v1) && EqualityComparer<T2>.Default.Equals(_v2, v2))
            return false;
        _set = true;
        _v1 = v1;
        _v2 = v2;
        return true;
    }
}

public struct controlValue<T1, T2, T3>
{
    bool _set;
    T1 _v1;
    T2 _v2;
    T3 _v3;

    public bool IsChanged(T1 v1, T2 v2, T3 v3)
    {
        if (_set && EqualityComparer<T1>.Default.Equals(_v1, v1) && EqualityComparer<T2>.Default.Equals(_v2, v2) && EqualityComparer<T3>.Default.Equals(_v3, v3))
            return false;
        _set = true;
        _v1 = v1;
        _v2 = v2;
        _v3 = v3;
        return true;
    }
}

public struct controlValue<T1, T2, T3, T4>
{
    bool _set;
    T1 _v1;
    T2 _v2;
    T3 _v3;
    T4 _v4;

    public bool IsChanged(T1 v1, T2 v2, T3 v3, T4 v4)
    {
        if (_set && EqualityComparer<T1>.Default.Equals(_v1, v1) && EqualityComparer<T2>.Default.Equals(_v2, v2) && EqualityComparer<T3>.Default.Equals(_v3, v3) && EqualityComparer<T4>.Default.Equals(_v4, v4))
            return false;
        _set = true;
        _v1 = v1;
        _v2 = v2;
        _v3 = v3;
        _v4 = v4;
        return true;
    }
}
