/*
 * Keeps one loaded model instance matching an integer variant, rebuilds it when the variant
 * changes and destroys it on dispose.
 */
using Mineria.Data;
using UnityEngine;

public sealed class ModelVariant : DisposableObject
{
    private GameObject _parent;
    private GameObject _instance;
    private int _variant;

    public ModelVariant(GameObject parent, int variant)
    {
        _parent = parent;
        _variant = variant;
        RebuildInstance();
    }

    public GameObject GetInstance()
    {
        return _instance;
    }

    public int GetVariant()
    {
        return _variant;
    }

    public void SetVariant(int variant)
    {
        // Setting the same value does nothing, so repeated calls don't reload the resource.
        if (_variant != variant)
        {
            _variant = variant;
            RebuildInstance();
        }
    }

    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear(ref _instance);
    }

    private void RebuildInstance()
    {
        // The old instance is destroyed first so only one copy exists.
        ResourceHelper.DestroyAndClear(ref _instance);
        switch (_variant)
        {
            case 0:
                _instance = ResourceHelper.LoadInstance(StringTable.Get(-474632605));
                break;
            case 1:
                _instance = ResourceHelper.LoadInstance(StringTable.Get(-474632629));
                break;
            // Unknown variants fall back to the same resource as variant 0.
            default:
                _instance = ResourceHelper.LoadInstance(StringTable.Get(-474632605));
                break;
        }
        if (null != _parent)
        {
            _instance.transform.parent = _parent.transform;
        }
        // With a parent this offset is relative to the parent; without one it is a world position.
        _instance.transform.localPosition = new Vector3(12.53032f, -20.02944f, 12.53031f);
    }
}
