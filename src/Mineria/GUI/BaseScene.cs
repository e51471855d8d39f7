/*
 * An abstract base for scene controllers. Start registers the controller with SceneManager and
 * saves PlayerPrefs. It can also show one loading panel under the scene's UICamera, hide it, and
 * raise a dialog's panel above it.
 */
using UnityEngine;
using Mineria.Data;

namespace Mineria.GUI
{
    public abstract class BaseScene : DisposableMonoBehavior
    {
        public BaseScene()
        {
            DebugLog.LogError("[{0}] is created", new object[] { GetType().Name });
        }

        protected GameObject LoadingObject
        {
            get { return _loadingObject; }
        }

        public bool IsLoadingVisible
        {
            get { return (_loadingObject != null); }
        }

        /// Make the dialog to be above the LOADING panel
        public void MoveDialogOverLoading(UIDialog dlg)
        {
            if (_loadingObject != null)
            {
                UIPanel loadingPanel = _loadingObject.GetComponent<UIPanel>();
                if (loadingPanel != null)
                {
                    UIPanel dialogPanel = dlg.DialogObject.GetComponent<UIPanel>();
                    if (dialogPanel != null)
                    {
                        // The dialog panel is set one depth above the loading panel; nothing
                        // changes when either has no UIPanel.
                        dialogPanel.depth = loadingPanel.depth + 1;
                    }
                }
            }
        }

        public void ShowLoading(string loadingPrefab)
        {
            // At most one loading object exists; a second call while it is shown, or a call with
            // an empty prefab name, does nothing.
            if (_loadingObject == null && !string.IsNullOrEmpty(loadingPrefab))
            {
                // Parents the panel under the first UICamera found in this object's children.
                GameObject root = GetComponentInChildren<UICamera>().gameObject;
                _loadingObject = ResourceHelper.AddResourceChild(loadingPrefab, root);
                DebugLog.LogError("[{0}] shows loading panel", new object[] { GetType().Name });
            }
        }

        public void HideLoading()
        {
            if (_loadingObject != null)
            {
                ResourceHelper.DestroyAndClear(ref _loadingObject);
                DebugLog.LogError("[{0}] hides loading panel", new object[] { GetType().Name });
            }
        }

        protected virtual void Start()
        {
            SceneManager.RegisterCurrent(this);
            PlayerPrefs.Save();

            DebugLog.LogError("[{0}] starts processing", new object[] { GetType().Name });
        }

        protected override void _DisposeInternal()
        {
            DebugLog.LogError("[{0}] stops processing", new object[] { GetType().Name });
        }

        private GameObject _loadingObject;
    }
}
