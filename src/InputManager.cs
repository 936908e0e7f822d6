/*
 * Translates logical input names into axis and button names for whichever device was used most
 * recently. Keyboard use produces "Windows_Keyboard_" names and controller use produces
 * "Windows_Xbox_" names. Device detection looks for button presses, axis changes since the
 * previous check, or mouse movement, with the keyboard checked first. Update forces a detection
 * pass every frame, and query calls can trigger one more pass until LateUpdate clears the
 * per-frame flag. A static instance set in Awake lets the static helpers and GetIconTextureOf read
 * the current device.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    /// <summary>
    /// Prevents repeated detection passes within one frame. It is reset in LateUpdate.
    /// </summary>
    private bool mHasUpdatedControllerThisFrame;
    /// <summary>
    /// Holds the last reading of each kInputAxis entry, by index, so that changes can be detected.
    /// </summary>
    private float[] mKeyboardAxes = new float[4];
    private float[] mControllerAxes = new float[4];
    private Vector3 mMousePosition = Vector3.zero;
    private bool mIsKeyboard = true;

    public enum InputAction
    {
        Retry,
        Accept,
        Cancel,
        Pause
    }

    [SerializeField]
    private Texture XboxRetryActionTexture;
    [SerializeField]
    private Texture XboxAcceptActionTexture;
    [SerializeField]
    private Texture XboxCancelActionTexture;
    [SerializeField]
    private Texture XboxPauseActionTexture;

    [SerializeField]
    private Texture KeyboardRetryActionTexture;
    [SerializeField]
    private Texture KeyboardAcceptActionTexture;
    [SerializeField]
    private Texture KeyboardCancelActionTexture;
    [SerializeField]
    private Texture KeyboardPauseActionTexture;

    static readonly string[] kInputButtons = { "Reset", "Submit", "Cancel", "Pause"};
    /// <summary>
    /// Both arrays have four entries to match the stored-axis arrays.
    /// </summary>
    static readonly string[] kInputAxis = { "Horizontal", "Vertical", "Throttle", "Brake"};

    // Awake runs before any Start, so the instance is set before other scripts query input.
    void Awake()
    {
        instance = this;
    }
    void Start()
    {
    }

    void Update()
    {
        UpdateUsedController(true);
    }

    void LateUpdate()
    {
        mHasUpdatedControllerThisFrame = false;
    }

    private void UpdateUsedController(bool forceCheck = false)
    {
        if(forceCheck || !mHasUpdatedControllerThisFrame)
        {
            // If both devices are active in one frame the keyboard wins. If neither is active, the
            // previous choice stays.
            if(IsKeyboardBeingUsed())
            {
                mIsKeyboard = true;
            }
            else if(IsControllerBeingUsed())
            {
                mIsKeyboard = false;
            }

            mHasUpdatedControllerThisFrame = true;
        }
    }

    private bool IsKeyboardBeingUsed()
    {
        for(int i = 0; i < kInputButtons.Length; ++i)
        {
            if(Input.GetButtonDown(KeyboardActionName(kInputButtons[i])))
            {
                return true;
            }
        }
        for(int i = 0; i < kInputAxis.Length; ++i)
        {
            float axis = Input.GetAxis(KeyboardActionName(kInputAxis[i]));
            float prevAxis = mKeyboardAxes[i];
            // Stored before comparing. An early return leaves the later axes holding values from
            // an earlier pass, so their next change is measured from those values.
            mKeyboardAxes[i] = axis;
            if(Mathf.Abs(axis - prevAxis) > 0.01f)
            {
                return true;
            }
        }

        Vector3 mouseMovement = Input.mousePosition - mMousePosition;
        mMousePosition = Input.mousePosition;
        // Mouse movement over 4 pixels since the last pass also counts as keyboard use.
        if(mouseMovement.magnitude > 4f)
        {
            return true;
        }

        return false;
    }

    private bool IsControllerBeingUsed()
    {
        for(int i = 0; i < kInputButtons.Length; ++i)
        {
            if(Input.GetButtonDown(XboxActionName(kInputButtons[i])))
            {
                return true;
            }
        }
        for(int i = 0; i < kInputAxis.Length; ++i)
        {
            float axis = Input.GetAxis(XboxActionName(kInputAxis[i]));
            float prevAxis = mControllerAxes[i];
            mControllerAxes[i] = axis;
            if(Mathf.Abs(axis - prevAxis) > 0.01f)
            {
                return true;
            }
        }

        return false;
    }

    public static Texture GetIconTextureOf(InputAction action)
    {
        // Needs the instance from Awake to exist.
        bool isKeyboard = instance.mIsKeyboard;

        switch(action)
        {
            case InputAction.Retry:
                return (isKeyboard) ? instance.KeyboardRetryActionTexture : instance.XboxRetryActionTexture;
            case InputAction.Accept:
                return (isKeyboard) ? instance.KeyboardAcceptActionTexture : instance.XboxAcceptActionTexture;
            case InputAction.Cancel:
                return (isKeyboard) ? instance.KeyboardCancelActionTexture : instance.XboxCancelActionTexture;
            case InputAction.Pause:
                return (isKeyboard) ? instance.KeyboardPauseActionTexture : instance.XboxPauseActionTexture;
        }

        // Reached only for values outside the enum.
        return null;
    }

    public static bool GetButtonDown(string actionName)
    {
        return Input.GetButtonDown(ActionName(actionName));
    }

    public static float GetAxis(string actionName)
    {
        return Input.GetAxis(ActionName(actionName));
    }

    public static float GetAxisRaw(string actionName)
    {
        return Input.GetAxisRaw(ActionName(actionName));
    }

    public static string KeyboardActionName(string actionName)
    {
        return ActionName(actionName, "Keyboard_");
    }

    public static string XboxActionName(string actionName)
    {
        return ActionName(actionName, "Xbox_");
    }

    /// <summary>
    /// Names containing "Interface" skip the device prefix. Otherwise "Throttle" on a controller
    /// becomes "Windows_Xbox_Throttle".
    /// </summary>
    private static string ActionName(string actionName, string type)
    {
        const string kStringPlatform = "Windows_";

        if(actionName.Contains("Interface"))
        {
            return kStringPlatform + actionName;
        }
        else
        {
            return kStringPlatform + type + actionName;
        }
    }

    public static string ActionName(string actionName)
    {
        // Without an instance, keyboard names are used.
        bool keyboard = true;
        if(null != instance)
        {
            instance.UpdateUsedController();
            keyboard = instance.mIsKeyboard;
        }
        return (keyboard) ? KeyboardActionName(actionName) : XboxActionName(actionName);
    }
}
