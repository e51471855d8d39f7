using System;
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Represents a panel-like dialog that displays a description.
/// </summary>
public class PositionedDialog : HintDialog
{
    #region Protected Methods

    /// <summary>
    /// Sets the title and content and positions the dialog beside the given rectangle.
    /// </summary>
    protected void SetContent(Rect rect, string title, string content)
    {
        _resetAnchors = false;

        // grab the dialog panel elements
        UILabel tempLabel = DialogObject.GetChild<UILabel>(StringTable.Get(-474648822), StringTable.Get(-474656800), StringTable.Get(-474642339));

        // limit the length of the title to prevent dialog corruption
        tempLabel.text = title.LimitLengthTo(25);
        // The title is measured after truncation to 25 characters. Content is wrapped to at least
        // 500 units, or wider if the title needs it.
        float titleWidth = (int)Math.Max(500f, tempLabel.printedSize.x);
        tempLabel = DialogObject.GetChild<UILabel>(StringTable.Get(-474636089));
        tempLabel.width = (int)titleWidth;
        tempLabel.text = content;
        Vector3 tempPosition = DialogObject.transform.localPosition;
        Vector2 mScreenSize = AppEnvironment.GetManualScreenSize();
        Vector2 tempSize = tempLabel.printedSize;

        // Grow the box if too small, but only horizontally.
        tempSize.x = Math.Max(titleWidth, tempSize.x);

        // Add the padding around the content.
        tempSize += new Vector2(80, 150);

        // Position tooltip horizontally as close to ideal (to the right of target) as possible.
        if ((rect.xMax + tempSize.x) <= mScreenSize.x)
        {
            // Fits on the right side.
            tempPosition.x = rect.xMax - (mScreenSize.x / 2) + 40;
        }
        else
        {
            // Doesn't fit on the right side.
            tempPosition.x = rect.xMin - tempSize.x - (mScreenSize.x / 2) + 40;
        }

        // Position tooltip vertically.
        if ((rect.yMax) >= tempSize.y)
        {
            // Fits above center point.
            tempPosition.y = rect.yMax - (mScreenSize.y / 2) - 110;
        }
        else
        {
            // Doesn't fit above center point, show below.
            tempPosition.y = rect.yMin + tempSize.y - (mScreenSize.y / 2) - 110;
        }

        DialogObject.transform.localPosition = tempPosition;
    }

    #endregion
}
