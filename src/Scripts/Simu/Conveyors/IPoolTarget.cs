using UnityEngine;

// Something drawn with a pooled model (CPoolModels): it creates its model once, the pool lends it frame after frame.
public interface IPoolTarget{
    int PoolModelId{ get; set; } // index of the model lent by the pool
    void InstantiateModel(CPoolModel model, Transform parent);
}
