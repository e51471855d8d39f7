/*
 * UI marker rotated 45 degrees clockwise and stretched 1.47 times vertically, placed relative to a
 * stored mark. UpdatePosition moves it by four times the difference between the mark and a given
 * position. It hides the marker outside a 200-unit box and reports whether it is visible.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed class RotatedMarker : UIControl
{
    // Fields
    private Vector2 mPositionMark;

    // Methods
    public RotatedMarker(string name, GameObject parent, Vector2 position)
        : base(name, parent)
    {
        this.mPositionMark = new Vector2(position.x, position.y);
        this.UIObject.transform.localScale = new Vector3(1f, 1.47f, 1f);
        this.UIObject.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);
    }

    public Vector2 GetOffset()
    {
        return this.mPositionMark;
    }

    public void SetOffset(Vector2 value)
    {
        this.mPositionMark = value;
    }

    public bool UpdatePosition(Vector2 position)
    {
        float v1 = (this.mPositionMark.x - position.x) * 4f;
        float v2 = (this.mPositionMark.y - position.y) * 4f;
        this.UIObject.transform.localPosition = new Vector3(v1, v2, 0f);
        // Example: mark (100,100) and position (60,120) give (160,-80), visible. An x difference
        // of 50 gives 200, which is not below 200, so the marker hides.
        this.UIObject.SetActive(Math.Abs(v1) < 200f && Math.Abs(v2) < 200f);
        return this.UIObject.activeSelf;
    }
}
