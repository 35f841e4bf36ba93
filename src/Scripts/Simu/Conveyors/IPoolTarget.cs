using UnityEngine;

public interface IPoolTarget{
    int PoolModelId{ get; set; } // index of the model lent by the pool
    void InstantiateModel(CPoolModel model, Transform parent);
}
