/*
 * Panel with two buttons that set the header of the MainMenuDialog passed in to a research or a
 * construction information key.
 */
using SH.GUI.Dialog;
using Mineria.GUI;
using UnityEngine;

public sealed class DialogButtonsPanel : UIControl
{
   #region Fields

   private MainMenuDialog menuDialog;

   #endregion

   #region Constructor

   public DialogButtonsPanel(GameObject parent, UIDialog dialog) : base("Technology_Building_Panel", parent)
   {
      // Null when the dialog is not a MainMenuDialog; both click handlers use this field.
      menuDialog = dialog as MainMenuDialog;
      UIObject.GetEventListener("Technology_Btn").onClick = OnTechnologyClicked;
      UIObject.GetEventListener("Building_Btn").onClick = OnBuildingClicked;
   }

   #endregion
   #region Event Handler

   private void OnTechnologyClicked(GameObject obj)
   {
      menuDialog.SetHeader("Guild_Research_Information");
   }

   private void OnBuildingClicked(GameObject go)
   {
      menuDialog.SetHeader("Guild_Construct_Information");
   }

   #endregion
}
