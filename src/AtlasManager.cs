/*
 * Keeps a reference-counted cache of UIAtlas assets loaded from Resources by name. The cache lives
 * on a singleton GameObject that is created lazily and kept across scene loads. GetAtlas
 * increments an entry's count or loads a new entry. Decrease decrements the count, and at zero or
 * below it removes the entry and unloads its texture. Each GetAtlas call should be balanced by one
 * Decrease.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class AtlasManager : MonoBehaviour
{
    private class AtlasInstance
    {
        public string atlasName;
        public UIAtlas atlas;
        public int count;
    }
    
    private static AtlasManager _instance;
    
    private List<AtlasInstance> _instances = new List<AtlasInstance>();
    private CompositeDisposable _subscriptions = new CompositeDisposable();
    
    protected AtlasManager()
    {
    }

    public static AtlasManager Instance
    {
        get { return _instance; }
    }
    
    public static bool HasInstance
    {
        // Unity's overloaded bool and != treat a destroyed component as absent.
        get { return _instance && _instance != null;  }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static UIAtlas GetAtlas(string atlasName)
    {
        if (!HasInstance)
        {
            // AddComponent runs Awake right away, so the new object is already marked
            // DontDestroyOnLoad.
            _instance = new GameObject("AtlasManager").AddComponent<AtlasManager>();
        }

        AtlasInstance instance = _instance._instances.FirstOrDefault(x => x.atlasName == atlasName);
        
        if (instance != null)
        {
            instance.count++;
            return instance.atlas;
        }

        AtlasInstance newInstance = new AtlasInstance()
        {
            atlasName = atlasName,
            count = 1,
            atlas = Resources.Load<UIAtlas>(atlasName)
        };

        _instance._instances.Add(newInstance);

        return newInstance.atlas;
    }

    public static void Decrease(string atlasName)
    {
        if (!HasInstance)
        {
            return;
        }

        _instance.DecreaseCount(atlasName);
    }

    private void DecreaseCount(string atlasName)
    {
        AtlasInstance instance = _instances.FirstOrDefault(x => x.atlasName == atlasName);
        if (instance != null)
        {
            instance.count--;
        }

        // A name that is not cached passes null here, and CheckDestroy ignores it.
        CheckDestroy(instance);
    }

    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    private void CheckDestroy(AtlasInstance atlas)
    {
        if (!HasInstance || atlas == null)
        {
            return;
        }

        // For example, two GetAtlas calls followed by two Decrease calls take the count 2→1→0,
        // which removes the entry. The next GetAtlas then loads the atlas again.
        if (atlas.count <= 0)
        {
            _instances.Remove(atlas);
            // Only the atlas texture is unloaded.
            Resources.UnloadAsset(atlas.atlas.texture);
        }
    }
}
