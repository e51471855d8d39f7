/*
 * Runs the startup sequence behind a loading bar and then moves on to the next scene. Start sets
 * the root object, creates a startup controller, subscribes to its progress and state callbacks,
 * and starts it. Progress updates feed the loading bar, and the state callback navigates away.
 */
using UnityEngine;
using Mineria.GUI;
using Mineria.Audio;
using System;

namespace SH.Scene
{
    public sealed class RegisterScene : BaseScene, ILoadingProgress
    {
        protected override void Start( )
        {
            base.Start( );

            GameViewHelper.SetRootObject( this.FindChildByName( StringTable.Get( -474689908 ) ) );

            startupController = new StartupController( );
            // Both listeners are added before Start is called on the controller.
            startupController.AddProgressListener( new StartupController.ProgressCallback( OnProgressUpdated ) );
            startupController.AddStateListener( new ValueCallback<bool>( OnFinishLoading ) );
            startupController.Start( true );
        }

        private void OnFinishLoading( bool hiddenLoading )
        {
            // Navigates whatever flag is passed in.
            SceneManager.NavigateTo( StringTable.Get( -474689621 ) );
        }

        void OnProgressUpdated( float nowStep, float totalStep )
        {
            // Steps map straight onto the bar: the current step becomes Progress and the total
            // becomes Target, so step 3 of 8 sets 3 and 8.
            Progress = nowStep;
            Target = totalStep;
        }
        #region ILoadingProgress Members

        /// <summary>
        /// Left empty because navigation happens in OnFinishLoading.
        /// </summary>
        public void FinishLoading( )
        {
        }

        public float Progress
        {
            get
            {
                // Without a loading bar, the getters return 0 and the setters do nothing.
                SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
                return ( bar != null ) ? bar.Progress : 0f;
            }
            set
            {
                SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
                if (( bar != null ))
                    bar.Progress = value;
            }
        }

        public float Target
        {
            get
            {
                SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
                return ( bar != null ) ? bar.Target : 0f;
            }
            set
            {
                SH.GUI.Control.LoadingBar bar = GetComponentInChildren<SH.GUI.Control.LoadingBar>( );
                if (( bar != null ))
                    bar.Target = value;
            }
        }

        #endregion
        private StartupController startupController;
    }
}
