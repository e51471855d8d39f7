/*
 * A component that lifts and enlarges its GameObject along Direction and then brings it back,
 * before restoring the exact start pose. Bump attaches one with preset values, and with AutoRemove
 * set it removes itself when done.
 */
using UnityEngine;

public class BumpSelection : MonoBehaviour
{
    public float Height;
    public float Scale;
    public float Seconds;
    public Vector3 Direction;
    public bool AutoRemove;

    private float _progress;
    private Vector3 _originPosition;
    private Vector3 _originScale;

    // Use this for initialization
    void Start ()
    {
        _progress = 0;
        _originPosition = gameObject.transform.position;
        _originScale = gameObject.transform.localScale;
    }
	
    // Update is called once per frame
    void Update ()
    {
        // Dividing by timeScale undoes the scaling already in deltaTime, so game slow-down or
        // speed-up does not stretch the bump.
        _progress += Time.deltaTime / Time.timeScale;
        if (_progress < Seconds)
        {
            float w;
            // Weight w rises linearly from 0 to 1 over the first half and falls back over the
            // second; with Seconds 0.2, progress 0.05 gives w 0.5 and progress 0.1 gives 1.
            if (_progress < Seconds / 2)
            {
                w = _progress * 2 / Seconds;
            }
            else
            {
                w = (Seconds - _progress) * 2 / Seconds;
            }
            gameObject.transform.position = _originPosition + Direction * Height * w;
            gameObject.transform.localScale = _originScale * (1 + (Scale - 1) * w);
        }
        else
        {
            // Restores the stored pose exactly, since the last animated frame rarely lands on w 0.
            gameObject.transform.position = _originPosition;
            gameObject.transform.localScale = _originScale;
            if (AutoRemove)
            {
                // Removes only this component; the GameObject stays.
                DestroyImmediate(this);
            }
        }
	}

    /// <summary>
    /// Lifts go upward by height and scales it to 1.05 at the peak, over 0.2 seconds.
    /// </summary>
    public static BumpSelection Bump(GameObject go, float height)
    {
        var selection = go.AddComponent<BumpSelection>();
        selection.Height = height;
        selection.Scale = 1.05f;
        selection.Seconds = 0.2f;
        selection.Direction = new Vector3(0,1,0);
        selection.AutoRemove = true;
        return selection;
    }
}
