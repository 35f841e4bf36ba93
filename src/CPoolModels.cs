/*
 * Gives each drawn target a pooled model. Draw reuses the model recorded in the target's
 * PoolModelId, or claims a free one, or instantiates a new one under a shared parent. On the first
 * Draw of each new frame, models that were not drawn in the previous frame are hidden and freed. A
 * target must therefore be drawn every frame to keep its model.
 */
using System.Collections.Generic;
using UnityEngine;

public class CPoolModels<T> where T : class, IPoolTarget
{
	private string _name;

	private Transform _parent;

	private List<CPoolModel> _models = new List<CPoolModel>();

	private int _frame = -1;

	public CPoolModels(string name)
	{
		_name = name;
	}

	public Transform GetModelsParent()
	{
		if (_parent == null)
		{
			_models.Clear(); // parent destroyed with its models (new scene)
			_parent = new GameObject("Pool " + _name).transform;
		}
		return _parent;
	}

	public void Draw(T target, CTransform tr)
	{
		Transform parent = GetModelsParent();
		int frame = Time.frameCount;
		if (frame != _frame)
		{
			for (int i = 0; i < _models.Count; i++)
			{
				if (_models[i].target != null && _models[i].lastFrameDrawn < _frame)
				{
					_models[i].transform.gameObject.SetActive(false);
					_models[i].target = null;
				}
			}
			_frame = frame;
		}

		int id = target.PoolModelId;
		// The stored id is stale when it is out of range or when that model now serves another
		// target.
		if (id < 0 || id >= _models.Count || _models[id].target != target)
		{
			id = _models.FindIndex((CPoolModel x) => x.target == null);
			if (id < 0)
			{
				CPoolModel model = new CPoolModel();
				target.InstantiateModel(model, parent);
				ApplyFxOption(model);
				_models.Add(model);
				id = _models.Count - 1;
			}
			_models[id].target = target;
			_models[id].transform.gameObject.SetActive(true);
			target.PoolModelId = id;
		}
		_models[id].transform.SetPositionAndRotation(tr.pos, tr.rot);
		_models[id].lastFrameDrawn = frame;
	}

	public void ApplyModelsFxOption()
	{
		for (int i = 0; i < _models.Count; i++)
		{
			ApplyFxOption(_models[i]);
		}
	}

	private void ApplyFxOption(CPoolModel model)
	{
		if (model.fxOnItem != null)
		{
			model.fxOnItem.UpdateParticlesToggle(GOptions.itemsFx.value);
		}
	}
}
