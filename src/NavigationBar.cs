/*
 * Drives a drill-down menu built from a stack of levels, each a key and an array of TileInfo
 * entries. Push and Pop change the stack and call Rebuild. Rebuild lays out buttons for the top
 * level only, reusing plain buttons and destroying styled ones. It sets the back label from the
 * level below and resizes the background. Clicks, Pop and ActivateByKey go through ActivateButton,
 * which moves the single selection and raises selectionChanged. Every Rebuild raises refreshed.
 * SelectByKey and ClearSelection change the selection without raising any event.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using UnityEngine;

public sealed class NavigationBar : DisposableObject
{
    /// <summary>
    /// fromBack is true only when Pop activates the first button of the level it reveals.
    /// </summary>
    public delegate void SelectionHandler(NavigationBar sender, TileInfo item, bool fromBack);

    /// <summary>
    /// Parallel to levels: keys[i] names the level at levels[i], and Push and Pop always change
    /// both together.
    /// </summary>
    private List<string> keys;

    /// <summary>
    /// The last element is the visible level; earlier ones are the path back to the root.
    /// </summary>
    private List<TileInfo[]> levels;

    /// <summary>
    /// Buttons for the visible level, in the same order as its entries.
    /// </summary>
    private List<ActionButtonControl> buttons;

    private UISprite background;

    private GameObject backButton;

    /// <summary>
    /// Either null or one of buttons; Rebuild restores it when the previously selected TileInfo is
    /// still present.
    /// </summary>
    private ActionButtonControl selectedButton;

    private DisposableEvent selectionChanged = new DisposableEvent();

    private DisposableEvent refreshed = new DisposableEvent();

    public NavigationBar(GameObject background)
    {
        this.background = background.GetComponent<UISprite>();
        this.backButton = background.GetChild("BackButton");
        this.buttons = new List<ActionButtonControl>();
        this.levels = new List<TileInfo[]>();
        this.keys = new List<string>();
        // With no levels yet, this call only raises refreshed.
        this.Rebuild();
    }

    public ActionButtonControl GetSelectedButton()
    {
        return this.selectedButton;
    }

    public void AddSelectionHandler(NavigationBar.SelectionHandler act)
    {
        this.selectionChanged.Register(act);
    }

    public void RemoveSelectionHandler(NavigationBar.SelectionHandler act)
    {
        this.selectionChanged.Unregister(act);
    }

    public void AddRefreshHandler(EventHandler act)
    {
        this.refreshed.Register(act);
    }

    public void RemoveRefreshHandler(EventHandler act)
    {
        this.refreshed.Unregister(act);
    }

    public GameObject GetRootObject()
    {
        return this.background.gameObject;
    }

    public int GetDepth()
    {
        return this.levels.Count;
    }

    public void Rebuild()
    {
        if (this.levels.Count > 0)
        {
            // The top level's key is matched against entries of the level below to find the entry
            // that led here.
            string backKey = this.keys[this.keys.Count - 1];
            TileInfo[] array = null;
            this.background.GetChild("HeadingButton").SetActive(true);
            this.backButton.GetChild("BackLabel").SetActive(false);
            // Back label and sprite start hidden and the heading shown; the loop below swaps them
            // only when a matching entry is found.
            this.backButton.GetChild("BackSprite").SetActive(false);
            // The back label and sprite come from the entry in the level below whose Key equals
            // the top level's key; when no entry matches, the heading stays visible.
            if (!string.IsNullOrEmpty(backKey) && this.levels.Count > 1)
            {
                array = this.levels[this.levels.Count - 2];
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Key == backKey)
                    {
                        this.background.GetChild("HeadingButton").SetActive(false);
                        UILabel child = this.backButton.GetChild<UILabel>("BackLabel");
                        child.gameObject.SetActive(true);
                        child.text = array[i].OptionalString;
                        UISprite child2 = this.backButton.GetChild<UISprite>("BackSprite");
                        child2.gameObject.SetActive(true);
                        child2.spriteName = array[i].IconName;
                        // Optional2DVector holds the back sprite size; its components are
                        // truncated to whole pixels.
                        child2.width = (int)array[i].Optional2DVector.x;
                        child2.height = (int)array[i].Optional2DVector.y;
                        break;
                    }
                }
            }
            array = this.levels[this.levels.Count - 1];
            List<ActionButtonControl> list = new List<ActionButtonControl>();
            for (int j = 0; j < this.buttons.Count; j++)
            {
                ActionButtonControl button = this.buttons[j];
                // Only plain buttons, those whose state Style is empty, are kept for reuse; buttons
                // made from a custom prefab are destroyed.
                if (string.IsNullOrEmpty(button.GetState().Style))
                {
                    list.Add(button);
                }
                else
                {
                    // Styled buttons are not reused because their prefab was chosen from the
                    // Style.
                    ResourceHelper.DestroyAndClear<ActionButtonControl>(ref button);
                }
            }
            this.buttons.Clear();
            TileInfo act = null;
            // The old selection's state is remembered so that the same entry, compared with ==, is
            // selected again after the rebuild.
            if (this.selectedButton != null)
            {
                act = this.selectedButton.GetState();
                this.selectedButton = null;
            }
            GameObject gameObject = this.backButton;
            for (int k = 0; k < array.Length; k++)
            {
                ActionButtonControl entryButton = null;
                // Only entries without a Style can take a reused button. Reused buttons keep the
                // OnButtonClick handler they were given when created, so only new buttons have it
                // attached here.
                if (list.Count > 0 && string.IsNullOrEmpty(array[k].Style))
                {
                    entryButton = list[0];
                    list.RemoveAt(0);
                }
                else
                {
                    // Entries without a Style fall back to the "sBackgroundButtonEntry" prefab.
                    string id = (!string.IsNullOrEmpty(array[k].Style)) ? array[k].Style : "sBackgroundButtonEntry";
                    entryButton = new ActionButtonControl(id, this.background.gameObject);
                    entryButton.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnButtonClick);
                }
                entryButton.SetState(array[k]);
                entryButton.SetSelected(false);
                // Only the last entry of the level is grayed.
                entryButton.SetGrayed(k + 1 == array.Length);
                entryButton.SetBadgeHidden(false);
                if (entryButton.GetState() == act)
                {
                    entryButton.SetSelected(true);
                    this.selectedButton = entryButton;
                }
                UIWidget component = entryButton.UIObject.GetComponent<UIWidget>();
                if (component != null)
                {
                    // Each button is anchored to the previous one, starting at the back button. It
                    // spans the full width of the object above it and extends 128 units below it,
                    // so the buttons stack in a column.
                    component.bottomAnchor.target = gameObject.transform;
                    component.leftAnchor.target = gameObject.transform;
                    component.rightAnchor.target = gameObject.transform;
                    component.topAnchor.target = gameObject.transform;
                    component.leftAnchor.Set(0f, 0f);
                    component.rightAnchor.Set(1f, 0f);
                    component.topAnchor.Set(0f, 0f);
                    component.bottomAnchor.Set(0f, -128f);
                    WidgetLayoutHelper.ResetAnchors(component.gameObject);
                }
                gameObject = entryButton.UIObject;
                this.buttons.Add(entryButton);
            }
            // Reusable buttons not claimed by an entry are destroyed so none stay orphaned in the
            // hierarchy.
            while (list.Count > 0)
            {
                ActionButtonControl unused = list[0];
                list.RemoveAt(0);
                ResourceHelper.DestroyAndClear<ActionButtonControl>(ref unused);
            }
            // Height grows 128 per button plus 100 for the header area. For example, 3 buttons
            // give 484.
            this.background.height = 128 * this.buttons.Count + 100;
        }
        // refreshed fires on every call, including the empty-stack case.
        this.refreshed.Invoke(this, null);
    }

    public void Push(string key, TileInfo[] entries)
    {
        this.keys.Add(key);
        this.levels.Add(entries);
        // The first level appears in place. Deeper levels start one background width to the right
        // and slide to x = 0 over 0.2 seconds.
        if (this.levels.Count > 1)
        {
            this.Rebuild();
            this.background.transform.localPosition = new Vector3((float)this.background.width, this.background.transform.localPosition.y, this.background.transform.localPosition.z);
            TweenPosition.Begin(this.background.gameObject, 0.2f, new Vector3(0f, this.background.transform.localPosition.y, this.background.transform.localPosition.z));
        }
        else
        {
            this.Rebuild();
        }
    }

    public void Pop()
    {
        // The root level is never popped; with one level or none, Pop does nothing.
        if (this.levels.Count > 1)
        {
            this.keys.RemoveAt(this.keys.Count - 1);
            this.levels.RemoveAt(this.levels.Count - 1);
            this.Rebuild();
            // Going back mirrors Push: the bar starts one width to the left and slides to x = 0.
            this.background.transform.localPosition = new Vector3((float)this.background.width * -1f, this.background.transform.localPosition.y, this.background.transform.localPosition.z);
            TweenPosition.Begin(this.background.gameObject, 0.2f, new Vector3(0f, this.background.transform.localPosition.y, this.background.transform.localPosition.z));
            // After going back, the first button is activated with fromBack set to true.
            this.ActivateButton(this.buttons[0].UIObject, true);
        }
    }

    /// <summary>
    /// Selects without raising selectionChanged; ActivateByKey raises it.
    /// </summary>
    public void SelectByKey(string key)
    {
        ActionButtonControl button = this.FindButton(key);
        if (button != null)
        {
            this.SelectButton(button.UIObject);
        }
    }

    public void ClearSelection(string key)
    {
        // Clears the selection only when the selected button's key equals the given key.
        if (this.selectedButton != null && this.selectedButton.GetState() != null && this.selectedButton.GetState().Key == key)
        {
            this.selectedButton.SetSelected(false);
            this.selectedButton = null;
        }
    }

    public void ActivateByKey(string key)
    {
        ActionButtonControl button = this.FindButton(key);
        if (button != null)
        {
            this.ActivateButton(button.UIObject, false);
        }
    }

    /// <summary>
    /// Searches only the visible level and returns the first match, or null.
    /// </summary>
    public ActionButtonControl FindButton(string key)
    {
        ActionButtonControl result = null;
        for (int i = 0; i < this.buttons.Count; i++)
        {
            if (this.buttons[i].GetState().Key == key)
            {
                result = this.buttons[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Searches every level from the root upward and returns the first entry with the key, or null.
    /// </summary>
    public TileInfo FindItem(string key)
    {
        TileInfo result = null;
        for (int i = 0; i < this.levels.Count && result == null; i++)
        {
            for (int j = 0; j < this.levels[i].Length && result == null; j++)
            {
                if (this.levels[i][j].Key == key)
                {
                    result = this.levels[i][j];
                }
            }
        }
        return result;
    }

    public void UpdateItem(TileInfo entry)
    {
        // Only the first button of the visible level with the same key receives the entry; if no
        // button matches, nothing changes.
        for (int i = 0; i < this.buttons.Count; i++)
        {
            if (this.buttons[i].GetState().Key == entry.Key)
            {
                this.buttons[i].SetState(entry);
                break;
            }
        }
    }

    protected override void _DisposeInternal()
    {
        // Events are disposed first, so handlers are not called while the buttons are destroyed.
        this.selectionChanged.Dispose();
        this.refreshed.Dispose();
        for (int i = 0; i < this.buttons.Count; i++)
        {
            ActionButtonControl button = this.buttons[i];
            ResourceHelper.DestroyAndClear<ActionButtonControl>(ref button);
        }
    }

    private void SelectButton(GameObject hButton)
    {
        ActionButtonControl button = null;
        for (int i = 0; i < this.buttons.Count; i++)
        {
            // An object that matches no button leaves the selection null after the old one is
            // cleared.
            if (this.buttons[i].UIObject.Equals(hButton))
            {
                button = this.buttons[i];
                break;
            }
        }
        if (this.selectedButton != null)
        {
            this.selectedButton.SetSelected(false);
            this.selectedButton = null;
        }
        this.selectedButton = button;
        if (this.selectedButton != null)
        {
            this.selectedButton.SetSelected(true);
        }
    }

    private void ActivateButton(GameObject hButton, bool fromBack)
    {
        this.SelectButton(hButton);
        if (this.selectedButton != null)
        {
            // The event fires only when the object matched a button, passing that button's
            // TileInfo.
            this.selectionChanged.Invoke(this, this.selectedButton.GetState(), fromBack);
        }
    }

    private void OnButtonClick(GameObject hButton)
    {
        this.ActivateButton(hButton, false);
    }
}
