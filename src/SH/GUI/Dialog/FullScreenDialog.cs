/*
 * Provides a full-screen frame with a title, a loading spinner and the player's name, hosting one
 * IHostedDialog at a time below the title. HostDialog pushes the current dialog's back action to
 * the front of _backHistory before swapping. The back arrow asks the hosted dialog's OnBack; if
 * allowed, it rebuilds the dialog from the newest action, or closes the frame when the history is
 * empty. _DestroyDialog removes the hosted dialog, unsubscribes from the player and disposes every
 * stored action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

namespace SH.GUI.Dialog
{
	public class FullScreenDialog : UIDialog, IHostingDialog
	{
		#region Private vars
		UILabel _labelTitle;
		UISprite _spriteTitleLoading;
		
		Rect _viewRect;
		IHostedDialog _hosted;
		/// <summary>
		/// Index 0 always holds the most recently replaced dialog's action.
		/// </summary>
		List<IHostedDialogBackAction> _backHistory; 
		#endregion

		#region Public functions
		public void HostDialog(IHostedDialog hosted)
		{
			if (_hosted != null){
				_backHistory.Insert(0, _hosted.BackAction);
			}
			_SetHostedDialog(hosted);
		}
		
		public void CloseHostedDialogOfType(Type type)
		{
			// i advances only when nothing is removed, so adjacent matches are not skipped;
			// matches are disposed as well as dropped.
			for (int i=0; i < _backHistory.Count;)
			{
				if (_backHistory[i].DialogType.Equals(type))
				{
					_backHistory[i].Dispose();
					_backHistory.RemoveAt(i);
				}
				else {
					i++;
				}
			}
			
			// Backing out repeats while the visible dialog is still of this type. If its OnBack
			// refuses, _hosted never changes and the loop stops.
			while (_hosted != null)
			{
				if (_hosted.GetType().Equals(type)) {
					var current = _hosted;
					_OnBackClicked();
					if (_hosted == current) {
						break;
					}
				}
				else {
					break;
				}
			}
		}
		
		public void CloseHostedDialog(IHostedDialog hosted)
		{
			// Only the visible dialog goes through the back path; any other is disposed directly.
			if (_hosted == hosted) {
				_OnBackClicked();
			}
			else {
				hosted.Dialog.Dispose();
			}
		}
		#endregion
		
		#region Public properties
		public String Title {
			get { return _labelTitle.text; }
			set {
				_labelTitle.text = value;
				// Re-anchors the loading sprite after the text changes, but only while it is
				// visible.
				if (IsLoading) {
					WidgetLayoutHelper.ResetAnchors(_spriteTitleLoading.gameObject);
				}
			}
		}
		
		public Color TitleColor {
			get { return _labelTitle.color; }
			set { _labelTitle.color = value; }
		}
		
		public Rect ViewRect {
			get { return _viewRect; }
		}
		
		public Boolean IsLoading {
			get { return _spriteTitleLoading.gameObject.activeSelf; }
			set { 
				_spriteTitleLoading.gameObject.SetActive(value); 
				if (value) {
					WidgetLayoutHelper.ResetAnchors(_spriteTitleLoading.gameObject);
				}
			}
		}
		
		public IHostedDialog Hosted {
			get { return _hosted; }
		}
		
		public UIDialog Dialog {
			get { return this; }
		}
		#endregion
		
		#region Initialization
		protected void _InitializeDialog(string shadow)
		{
			_backgroundMode = BackgroundMode.Blocked;
			_fullScreenEffect = FullScreenEffect.Blur;
			_shadowPrefab = shadow;
			
			var screen = AppEnvironment.GetManualScreenSize();
			
			var spriteTitle = DialogObject.GetChild<UISprite>("TitleSprite");
			_hosted = null;
			_backHistory = new List<IHostedDialogBackAction>();
			_labelTitle = spriteTitle.GetChild<UILabel>("Label Title");
			_spriteTitleLoading = spriteTitle.GetChild<UISprite>("Big_Sprite_LoadingImg");
			// The area below the title plus 10: with a 1280 by 720 screen and a title 80 high,
			// this gives (0, 90, 1280, 630).
			_viewRect = new Rect(0, spriteTitle.height + 10, screen.x, screen.y - spriteTitle.height - 10);
			
			if (Player.Current != null)
			{
				// Unsubscribed in _DestroyDialog; the direct call sets the name label now.
				Player.Current.PropertyChanged += _HandlePlayerDataUpdated;
				_HandlePlayerDataUpdated();
			}
			
			GetEventListner("Right_Arrow").onClick = _HandleRightArrowClicked;
			GetEventListner("Title_Close").onClick = _HandleCloseBtnClicked;
		}

		private void _HandlePlayerDataUpdated(System.Object sender, PropertyChangedEventArgs e)
		{
			var props = new PropertyNameCollection(e);
			// Only a Name change refreshes the label.
			if (props.Contains("Name"))
			{
				_HandlePlayerDataUpdated();
			}
		}
		
		private void _HandlePlayerDataUpdated()
		{
			if (Player.Current != null) {
				DialogObject.GetChild<UILabel>("TitleSprite", "Name").text = String.Format(Localization.Get("Title_Name"), Player.Current.Name);
			}
		}
		
		protected override void _DestroyDialog()
		{
			ClearLightDismissDialogs();
			
			_SetHostedDialog(null);
			if (Player.Current != null) {
				Player.Current.PropertyChanged -= _HandlePlayerDataUpdated;
			}
			
			for (int i=0; i < _backHistory.Count; i++) {
				_backHistory[i].Dispose();
			}
			_backHistory.Clear();
			
			base._DestroyDialog();
		}
		
		private void _OnBackClicked()
		{
			// A null hosted dialog always allows going back.
			Boolean fGoBack = (_hosted == null || _hosted.OnBack(this));
			if (fGoBack)
			{
				ClearLightDismissDialogs();
				if (_backHistory.Count > 0)
				{
					var next = _backHistory[0];
					_backHistory.RemoveAt(0);
					
					// Clearing first sends OnRemoved(this, null) to the current dialog before the
					// old one is rebuilt, which also means GoBack always receives null as its
					// second argument.
					_SetHostedDialog(null);
					_SetHostedDialog(next.GoBack(this, _hosted));
				}
				else {
					// With no history left, going back closes the whole frame.
					_OnCloseClicked();
				}
			}
		}
		
		private void _OnCloseClicked()
		{
			CloseDialog();
		}
		
		private void _SetHostedDialog(IHostedDialog dialog)
		{
			if (_hosted != null) {
				// The old dialog is told which dialog replaces it, or null.
				_hosted.OnRemoved(this, dialog);
			}
			
			_hosted = dialog;
			
			if (_hosted != null)
			{
				var dWidget = _hosted.Dialog.DialogObject.GetComponent<UIWidget>();
				if (dWidget != null)
				{
					dWidget.bottomAnchor.target = DialogObject.transform;
					dWidget.leftAnchor.target = DialogObject.transform;
					dWidget.rightAnchor.target = DialogObject.transform;
					dWidget.topAnchor.target = DialogObject.transform;
					
					dWidget.bottomAnchor.Set(0f, 0f);
					dWidget.leftAnchor.Set(0f, 0f);
					dWidget.rightAnchor.Set(1f, 0f);
					// Fills the frame edge to edge, except the top stops _viewRect.y below it to
					// leave the title bar clear.
					dWidget.topAnchor.Set(1f, _viewRect.y * -1f);
					
					WidgetLayoutHelper.ResetAnchors(dWidget.gameObject);
				}
				
				AdjustPanelDepth(_hosted.Dialog.DialogObject);
			}
		}
		#endregion
		
		#region Static c'tors
		public static FullScreenDialog Show()
		{
			return Show("Prefabs/GUI/dialog/FullScreenDialog_Gray");
		}

		public static FullScreenDialog ShowRed()
		{
			return Show("Prefabs/GUI/dialog/FullScreenDialog_Red");
		}
		
		public static FullScreenDialog ShowBlue()
		{
			return Show("Prefabs/GUI/dialog/FullScreenDialog_Blue");
		}
		
		/// <summary>
		/// Each preset differs only in the shadow prefab path passed to CreateDialog.
		/// </summary>
		public static FullScreenDialog Show(string shadow)
		{
			return CreateDialog<FullScreenDialog>(GameViewHelper.GetRootObject(), "Prefabs/GUI/dialog/FullScreenDialog", shadow);
		}
		#endregion
		
		#region UI events
		void _HandleCloseBtnClicked(GameObject sender)
		{
			_OnCloseClicked();
		}
		
		void _HandleRightArrowClicked(GameObject sender)
		{
			_OnBackClicked();
		}
		#endregion
	}
}
