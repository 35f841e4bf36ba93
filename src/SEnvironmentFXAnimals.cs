/*
 * Drives ambient animals: one bird plus ground animals spawned near the view. The bird is created
 * lazily from the first flying animal that has a model. Ground animals spawn on a timer while the
 * camera is zoomed close and fewer than animalsMax are alive. Each animal is destroyed once it
 * reports it should be, unless it is controlled. The _neis scratch array is shared with every
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SEnvironmentFXAnimals : SSingleton<SEnvironmentFXAnimals>
{
    public Bird bird;

    readonly List<AnimalInstance> _animals = new List<AnimalInstance>();
    readonly int2[] _neis = new int2[7];
    float _spawnTimer;

    public void Reset()
    {
        foreach (AnimalInstance animal in _animals)
            Object.Destroy(animal.gameObject);
        _animals.Clear();
        if (bird != null)
            Object.Destroy(bird.gameObject);
        bird = null;
        _spawnTimer = 0;
    }

    public void Update()
    {
        if (bird == null)
        {
            AnimalInfos infos = GEnvironmentFX.animals.Find(x => x != null && x.canFly && x.model != null);
            if (infos != null)
                bird = new Bird(infos, _neis);
        }
        bird?.Update();

        // Iterates backwards so RemoveAt does not skip the next element.
        for (int i = _animals.Count - 1; i >= 0; i--)
        {
            AnimalInstance animal = _animals[i];
            animal.Update();
            if (!animal.animal.isControlled && animal.NeedsToBeDestroyed())
            {
                Object.Destroy(animal.gameObject);
                _animals.RemoveAt(i);
            }
        }

        _spawnTimer -= Time.deltaTime;
        if (_spawnTimer <= 0 && _animals.Count < GEnvironmentFX.animalsMax && SSingleton<SCamera>.Inst.GetZoom() == GCamera.Zoom.Close)
        {
            // The timer is reset only when a spawn is attempted, even if TrySpawn then adds
            // nothing.
            _spawnTimer = GEnvironmentFX.animalsSpawnPeriod;
            TrySpawn();
        }
    }

    void TrySpawn()
    {
        RectArea win = SSingleton<SViewArea>.Inst.Rect;
        if (win.width <= 0)
            return;

        float o2 = SSingleton<SPlanet>.Inst.GetO2Pressure();
        List<AnimalInfos> candidates = GEnvironmentFX.animals.FindAll(x => x != null && !x.canFly && x.model != null && o2 >= x.o2Minimum);
        if (candidates.Count == 0)
            return;

        AnimalInfos infos = candidates[Random.Range(0, candidates.Count)];
        // Wraps x around the world width, since the view can cross the seam.
        int x = (win.xMin + Random.Range(0, win.width)) % GWorld.size.x;
        // Unity's integer Random.Range excludes its maximum, so y runs from YMin up to YMax minus
        // one.
        int2 coords = new int2(x, Random.Range(SSingleton<SViewArea>.Inst.YMin[x], SSingleton<SViewArea>.Inst.YMax[x]));
        if (infos.IsValidHex(coords))
            _animals.Add(new AnimalInstance(infos, coords, _neis));
    }
}
