using UnityEngine;

/// <summary>
/// Shrinks its object to nothing over Seconds and then destroys it.
/// </summary>
public class ShrinkAndDestroy : MonoBehaviour
{
    public float Seconds = 0.3f;

    private float _progress;
    private Vector3 _originScale;

    void Start ()
    {
        _progress = 0;
        _originScale = gameObject.transform.localScale;
    }

    void Update ()
    {
        _progress += Time.deltaTime;
        if (_progress < Seconds)
        {
            gameObject.transform.localScale = _originScale * (1 - _progress / Seconds);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
