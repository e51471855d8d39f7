/*
 * Holds static view state shared by the UI: the root object and a content child derived from it, a
 * cached camera, a one-shot startup action and a text mesh used for measuring. It also supplies
 * fixed palette colors and camera direction vectors, with constant fallbacks when there is no main
 * camera. Two checks report whether the current scene or an open dialog should block other UI.
 * GetRootObject and GetSceneContentRoot return null until SetRootObject has run.
 */
using UnityEngine;

public sealed class GameViewHelper
{
    private static GameObject _rootObject;
    private static GameObject _sceneContentRoot;
    public static Material SharedMaterial;
    private static Camera _camera;
    private static IRefreshable2 _startupAction;
    private static TextMesh _measureTextMesh;

    /// <summary>
    /// The palette is stored as byte channels, and the getters convert it implicitly to Color, so a
    /// channel of 187 becomes about 0.733.
    /// </summary>
    private static Color32 _lightGrayColor = new Color32(187, 187, 187, 255);
    private static Color32 _grayColor = new Color32(158, 158, 158, 255);
    private static Color32 _orangeColor = new Color32(255, 97, 49, 255);
    private static Color32 _deepOrangeColor = new Color32(255, 50, 0, 255);
    private static Color32 _redColor = new Color32(255, 0, 0, 255);
    private static Color32 _greenColor = new Color32(156, 255, 0, 255);
    private static Color32 _blueColor = new Color32(60, 202, 255, 255);
    private static Color32 _goldColor = new Color32(255, 211, 115, 255);
    private static Color32 _purpleColor = new Color32(184, 77, 241, 255);
    private static Color32 _amberColor = new Color32(238, 124, 9, 255);
    private static Color32 _paleYellowColor = new Color32(255, 255, 214, 255);
    private static Vector3 _defaultCameraForward = new Vector3(0.4685431f, -0.7489558f, 0.468543f);
    private static Vector3 _defaultCameraUp = new Vector3(0.5295918f, 0.6626199f, 0.5295917f);

    public static Color GetLightGrayColor()
    {
        return _lightGrayColor;
    }

    public static Color GetGrayColor()
    {
        return _grayColor;
    }

    public static Color GetOrangeColor()
    {
        return _orangeColor;
    }

    public static Color GetDeepOrangeColor()
    {
        return _deepOrangeColor;
    }

    public static Color GetRedColor()
    {
        return _redColor;
    }

    public static Color GetGreenColor()
    {
        return _greenColor;
    }

    public static Color GetBlueColor()
    {
        return _blueColor;
    }

    public static Color GetGoldColor()
    {
        return _goldColor;
    }

    public static Color GetPurpleColor()
    {
        return _purpleColor;
    }

    public static Color GetAmberColor()
    {
        return _amberColor;
    }

    public static Color GetPaleYellowColor()
    {
        return _paleYellowColor;
    }

    public static Vector3 GetCameraForward()
    {
        Vector3 forward;
        // Falls back to a fixed vector when Camera.main is null, such as before a scene camera
        // exists.
        if (Camera.main != null)
        {
            forward = Camera.main.transform.forward;
        }
        else
        {
            forward = _defaultCameraForward;
        }
        return forward;
    }

    public static Vector3 GetCameraUp()
    {
        Vector3 up;
        if (Camera.main != null)
        {
            up = Camera.main.transform.up;
        }
        else
        {
            up = _defaultCameraUp;
        }
        return up;
    }

    public static Camera GetCamera()
    {
        // Camera.main is read again whenever the cache compares equal to null. Under Unity's
        // overloaded equality this also covers a camera destroyed since it was cached.
        if (_camera == null)
        {
            _camera = Camera.main;
        }
        return _camera;
    }

    public static void SetCamera(Camera camera)
    {
        _camera = camera;
    }

    public static GameObject GetRootObject()
    {
        return _rootObject;
    }

    public static void SetRootObject(GameObject root)
    {
        _rootObject = root;
        // Clearing the root also clears the derived content root, so the two stay in step.
        if (_rootObject != null)
        {
            _sceneContentRoot = MineriaExtensions.GetChild(_rootObject, StringTable.Get(-474673547));
        }
        else
        {
            _sceneContentRoot = null;
        }
    }

    public static GameObject GetSceneContentRoot()
    {
        return _sceneContentRoot;
    }

    public static void SetStartupAction(IRefreshable2 action)
    {
        _startupAction = action;
    }

    public static void RunStartupAction()
    {
        if (_startupAction != null)
        {
            // The field is cleared before Refresh runs. The action therefore runs once, and an
            // action set during Refresh is kept for the next call.
            IRefreshable2 action = _startupAction;
            _startupAction = null;
            action.Refresh();
        }
        else
        {
            // With no pending action, the call goes to the splash scene instead.
            SH.Scene.SplashScene.ShowSplashIfIdle();
        }
    }

    public static Vector2 MeasureTextSize(string text)
    {
        // The measuring TextMesh is looked up by name once and then cached. The named object must
        // exist in the scene.
        if (_measureTextMesh == null)
        {
            GameObject measureObject = GameObject.Find(StringTable.Get(-474627603));
            _measureTextMesh = measureObject.GetComponent<TextMesh>();
        }

        _measureTextMesh.text = text;
        // Renderer bounds are in world space, so the size depends on the mesh's scale. The Vector2
        // conversion drops z, and the text is emptied again afterwards.
        Vector2 size = _measureTextMesh.GetComponent<Renderer>().bounds.size;
        _measureTextMesh.text = string.Empty;
        return size;
    }

    public static bool IsBlockingScene()
    {
        // The scene blocks while a loading overlay is visible or a battle scene is current. With
        // no current scene the result is false.
        bool blocking = false;
        if (Mineria.GUI.SceneManager.CurrentScene != null)
        {
            if (Mineria.GUI.SceneManager.CurrentScene.IsLoadingVisible)
            {
                blocking = true;
            }
            else if (Mineria.GUI.SceneManager.CurrentScene is SH.Scene.BattleScene)
            {
                blocking = true;
            }
        }
        return blocking;
    }

    public static bool HasFullScreenDialog()
    {
        return Mineria.GUI.UIDialog.GetFirstDialogOfType(typeof(SH.GUI.Dialog.FullScreenDialog)) != null;
    }
}
