/*
 * Builds a row of equal-width tabs under an owner object from an array of labels and tracks which
 * tab is selected. Each tab gets a click context that calls SelectTab. SelectTab resets every
 * tab's normal and hover sprites, copies the pressed sprite onto the chosen tab, records its index
 * and raises the selection event. Handlers added through AddSelectionHandler receive the chosen
 * IndexedControl, and disposal releases the event and every tab.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

public sealed partial class TabBar : DisposableObject {
	private GameObject _Owner;

	private List<IndexedControl> _Children;

	private DisposableEvent _SelectionEvent = new DisposableEvent();

	/// <summary>
	/// Stays -1 until a click or SelectIndex; construction selects no tab.
	/// </summary>
	private int _SelectedIndex = -1;

	public  TabBar(
		GameObject owner,
		String[]   labels
	) {
		this._Owner = owner;
		this._Children = new System.Collections.Generic.List<IndexedControl>();
		// A null array produces no tabs, but the owner's anchors are still reset.
		if( labels != null ) {
			for( Int32 i = 0; i < labels.Length; i++ ) {
				TabClickContext context = new TabClickContext();
				context.owner = this;
				context.tab = new IndexedControl( this._Owner, i );
				context.tab.UIObject.GetChild<UILabel>( "Description" ).text = labels[i];
				context.tab.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate( context.OnTabClicked );
				UISprite sprite = context.tab.UIObject.GetComponent<UISprite>();
				if( sprite != null ) {
					sprite.leftAnchor.target = this._Owner.transform;
					sprite.rightAnchor.target = this._Owner.transform;
					sprite.topAnchor.target = this._Owner.transform;
					sprite.bottomAnchor.target = this._Owner.transform;
					// Tab i starts at i/n of the owner's width; with 4 labels, tab 1 starts at
					// 0.25 and ends at 0.5.
					sprite.leftAnchor.Set( 1.0f / (Single)labels.Length * (Single)i, 1.0f );
					// A single label takes this first-tab branch, so it is neither flipped nor
					// inset.
					if( i == 0 ) {
						sprite.flip = UIBasicSprite.Flip.Nothing;
						sprite.rightAnchor.Set( 1.0f / (Single)labels.Length * (Single)( i + 1 ), 1.0f );
					}
					else
					if( i + 1 < labels.Length ) {
						sprite.flip = UIBasicSprite.Flip.Nothing;
						sprite.rightAnchor.Set( 1.0f / (Single)labels.Length * (Single)( i + 1 ), 1.0f );
					}
					else {
						// The last of two or more tabs is mirrored and stops 8 units short of the
						// right edge.
						sprite.flip = UIBasicSprite.Flip.Horizontally;
						sprite.rightAnchor.Set( 1.0f, -8.0f );
					}
					sprite.topAnchor.Set( 1.0f, -2.0f );
					sprite.bottomAnchor.Set( 0.0f, 8.0f );
				}
				UIButton button = context.tab.UIObject.GetComponent<UIButton>();
				if( button != null ) {
					button.normalSprite = (String)"Storage_Button_09";
					button.hoverSprite = (String)"Storage_Button_09";
					// The first and last tabs use the plain pressed sprite, and middle tabs use
					// the _Mid variant.
					if( i == 0 ) {
						button.pressedSprite = (String)"Storage_Button_09_Down";
						button.disabledSprite = (String)"Storage_Button_09_Down";
					}
					else
					if( i + 1 < labels.Length ) {
						button.pressedSprite = (String)"Storage_Button_09_Down_Mid";
						button.disabledSprite = (String)"Storage_Button_09_Down_Mid";
					}
					else {
						button.pressedSprite = (String)"Storage_Button_09_Down";
						button.disabledSprite = (String)"Storage_Button_09_Down";
					}
				}
				// Only the first tab's Highlighted child is hidden; sprite is reused here for that
				// child.
				if( i == 0 ) {
					sprite = context.tab.UIObject.GetChild<UISprite>( "Highlighted" );
					if( sprite != null ) {
						sprite.gameObject.SetActive( false );
					}
				}
				this._Children.Add( context.tab );
			}
		}
		WidgetLayoutHelper.ResetAnchors( owner );
	}

	public  void AddSelectionHandler(
		ValueCallback<IndexedControl> handler
	) {
		this._SelectionEvent.Register( handler );
	}

	public  void RemoveSelectionHandler(
		ValueCallback<IndexedControl> handler
	) {
		this._SelectionEvent.Unregister( handler );
	}

	public  Int32 GetSelectedIndex() {
		return this._SelectedIndex;
	}

	public  void SelectIndex(
		Int32 index
	) {
		// No range check: an index outside the tabs throws from the list, unlike SetLabelText,
		// which ignores it.
		this.SelectTab( this._Children[index] );
	}

	public  void SetLabelText(
		Int32 index,
		String text
	) {
		// Out-of-range indices are silently ignored.
		if( 0 <= index && index < this._Children.Count ) {
			this._Children[index].UIObject.GetChild<UILabel>( "Description" ).text = text;
		}
	}

	public  void SetLabelWithEffect(
		Int32 index,
		String text,
		Boolean withEffect
	) {
		if( 0 <= index && index < this._Children.Count ) {
			UILabel label;
			label = this._Children[index].UIObject.GetChild<UILabel>( "Description" );
			((UIRect)label).bottomAnchor.Set( 0.5f, 5.0f );
			label = this._Children[index].UIObject.GetChild<UILabel>( "ActiveNotificationDescription" );
			label.gameObject.SetActive( true );
			label.text = text;
			UILabel target = label;
			if( withEffect ) {
				target.effectStyle = UILabel.Effect.Shadow;
			}
			else {
				target.effectStyle = UILabel.Effect.None;
			}
			WidgetLayoutHelper.ResetAnchors( this._Children[index].UIObject );
		}
	}

	/// <summary>
	/// Releases the event first, then disposes and drops each tab.
	/// </summary>
	protected override void _DisposeInternal() {
		this._SelectionEvent.Dispose();
		for( Int32 i = 0; i < this._Children.Count; ++i ) {
			this._Children[i].Dispose();
		}
		this._Children.Clear();
	}

	private void SelectTab(
		IndexedControl tab
	) {
		UIButton button;
		foreach( IndexedControl child in this._Children ) {
			// Every tab must carry a UIButton here, whereas the constructor skipped tabs without
			// one.
			button = (UIButton)child.UIObject.GetComponent( "UIButton" );
			button.normalSprite = (String)"Storage_Button_09";
			button.hoverSprite = (String)"Storage_Button_09";
		}
		button = (UIButton)tab.UIObject.GetComponent( "UIButton" );
		// The chosen tab's normal look becomes its pressed sprite, which was set according to its
		// position.
		button.normalSprite = button.pressedSprite;
		button.hoverSprite = button.pressedSprite;
		this._SelectedIndex = tab.GetIndex();
		// The index is recorded before handlers run, so GetSelectedIndex inside a handler already
		// returns the new value.
		this._SelectionEvent.Invoke( tab );
	}

	private sealed partial class TabClickContext {
		internal IndexedControl tab;

		internal TabBar owner;

		internal void OnTabClicked( GameObject sender ) {
			this.owner.SelectTab( this.tab );
		}
	}

}
