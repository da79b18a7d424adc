/*
 * Switches the player view between a first-person camera object and a Cinemachine third-person
 * orbit camera, and stores the active mode in the shared PlayerManager, which the movement
 * controller reads to pick movement axes. Input System messages drive it: look, mouse inversion,
 * view switch and scroll zoom. In third person, zoom steps through a table of orbit radius and aim
 * offset pairs, and each step is tweened by two coroutines whose handles are kept so a new step
 * stops the old tweens. Scrolling past the nearest level, or out from first person, switches the
 * view instead. On entering third person, the orbit axes are set from the current first-person
 * pitch and body yaw so the view does not jump.
 */
using Unity.Cinemachine;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerCameraController : MonoBehaviour
{
    // Struct for dynamic zoom settings
    public struct ZoomLevel
    {
        /// <summary>
        /// Written to the orbital follow's radial axis by SmoothAdjustRadialAxis.
        /// </summary>
        public float Radius;  // Radius for Orbital Follow
        public float VerticalOffset;  // Vertical Offset for Rotation Composer

        public ZoomLevel(float radius, float verticalOffset)
        {
            Radius = radius;
            VerticalOffset = verticalOffset;
        }
    }

    // Define your zoom levels
    private readonly ZoomLevel[] zoomLevels = {
        new ZoomLevel(0.6f, 1.3f),  // Zoom Level 0
        new ZoomLevel(0.7f, 1.4f),  // Zoom Level 1
        new ZoomLevel(0.8f, 1.5f),  // Zoom Level 2
        new ZoomLevel(0.9f, 1.6f),  // Zoom Level 3
        new ZoomLevel(1.0f, 1.7f),  // Zoom Level 4
        new ZoomLevel(1.1f, 1.8f),  // Zoom Level 5
        new ZoomLevel(1.2f, 1.9f),  // Zoom Level 6
        new ZoomLevel(1.3f, 2.0f),  // Zoom Level 7
        new ZoomLevel(1.4f, 2.1f),  // Zoom Level 8
        new ZoomLevel(1.5f, 2.2f)   // Zoom Level 9
    };


    [Header("Dependencies")]
    [SerializeField] private PlayerManager PlayerManager;
    /// <summary>
    /// Its TargetOffset.y is tweened to each zoom level's VerticalOffset.
    /// </summary>
    [SerializeField] CinemachineRotationComposer TProtationComposer;
    [SerializeField] Camera mainCamera;
    /// <summary>
    /// Awake takes this transform's input axis controller, and AlignThirdPersonCameraWithPlayer
    /// reads its local pitch.
    /// </summary>
    [SerializeField] Transform firstPersonCamera;
    [SerializeField] CinemachineCamera thirdPersonCamera;

    [Header("CameraControls")]
    // layer for each view
    [SerializeField] LayerMask firstPersonMask;
    /// <summary>
    /// One of these two masks is assigned to mainCamera.cullingMask whenever the view changes.
    /// </summary>
    [SerializeField] LayerMask thirdPersonMask;
    /// <summary>
    /// In degrees. These two bounds become the orbit's vertical axis range in Awake and clamp the
    /// copied pitch in AlignThirdPersonCameraWithPlayer.
    /// </summary>
    [SerializeField] float maxLookAngle = 70f;
    [SerializeField] float minLookAngle = -80f;

    /// <summary>
    /// Both are looked up in Awake; OnInvertMouse negates the vertical gain on each of them.
    /// </summary>
    CinemachineInputAxisController FPInputAxisController;
    CinemachineInputAxisController TPInputAxisController;

    Transform thirdPersonCameraTransform;
    CinemachineOrbitalFollow TPorbitalFollow;

    private Vector2 lookInput;
    private bool isMouseInverted = false;
    /// <summary>
    /// Index into zoomLevels, kept within 0 to 9. Each step up adds 0.1 to both radius and vertical
    /// offset, from (0.6, 1.3) at level 0 to (1.5, 2.2) at level 9.
    /// </summary>
    private int currentZoomLevel = 0;
    /// <summary>
    /// Handles of the running tweens, kept so the next zoom step can stop them first.
    /// </summary>
    private Coroutine zoomCoroutine;
    private Coroutine verticalOffsetCoroutine;

    /// <summary>
    /// Caches the Cinemachine components, shows the view that matches PlayerManager's mode as set
    /// in the scene, limits the orbit pitch and locks the cursor. A Cutscene mode matches neither
    /// branch and leaves both camera objects as they are.
    /// </summary>
    void Awake()
    {
        FPInputAxisController = firstPersonCamera.GetComponent<CinemachineInputAxisController>();
        TPInputAxisController = thirdPersonCamera.GetComponent<CinemachineInputAxisController>();
        TPorbitalFollow = thirdPersonCamera.GetComponent<CinemachineOrbitalFollow>();

        if (thirdPersonCamera != null)
        {
            thirdPersonCameraTransform = thirdPersonCamera.transform;
        }

        if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.FirstPerson)
        {
            firstPersonCamera.gameObject.SetActive(true);
            thirdPersonCamera.gameObject.SetActive(false);
            mainCamera.cullingMask = firstPersonMask;
        }
        else if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.ThirdPerson)
        {
            firstPersonCamera.gameObject.SetActive(false);
            thirdPersonCamera.gameObject.SetActive(true);
            mainCamera.cullingMask = thirdPersonMask;
            // Starting in third person also copies the first-person pitch and yaw into the orbit.
            AlignThirdPersonCameraWithPlayer();
        }

        // LIMIT CAMERA VERTICAL RANGE
        if (TPorbitalFollow != null)
        {
            // With the default fields this range is (-80, 70).
            TPorbitalFollow.VerticalAxis.Range = new Vector2(minLookAngle, maxLookAngle);
        }

        // Locks the cursor to the centre of the game view.
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void OnLook(InputValue value)
    {
        lookInput = value.Get<Vector2>();
    }

    /// <summary>
    /// Flips isMouseInverted and negates the gain of the vertical look controller on both cameras,
    /// so both views invert together. For example, a gain of 1 becomes -1, and a second press
    /// restores 1. Only controllers whose names match the strings exactly are changed.
    /// </summary>
    public void OnInvertMouse()
    {
        isMouseInverted = !isMouseInverted;

        // Updates First person vertical axis as well as orbital/3rd-person vertical axis, so there is no input discrepancy

        for (int i = 0; i < FPInputAxisController.Controllers.Count; i++)
        {
            if (FPInputAxisController.Controllers[i].Name == "Look Y (Tilt)")
            {
                FPInputAxisController.Controllers[i].Input.Gain *= -1;
            }
        }

        for (int i = 0; i < TPInputAxisController.Controllers.Count; i++)
        {
            if (TPInputAxisController.Controllers[i].Name == "Look Orbit Y")
            {
                TPInputAxisController.Controllers[i].Input.Gain *= -1;
            }
        }
    }

    /// <summary>
    /// Toggles between the two player views only; a Cutscene mode is left unchanged. The new mode
    /// is written to PlayerManager first, so the movement controller uses the matching axes from
    /// its next step.
    /// </summary>
    public void OnSwitchView()
    {
        if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.FirstPerson)
        {
            PlayerManager.currentCameraMode = PlayerManager.CameraMode.ThirdPerson;
            firstPersonCamera.gameObject.SetActive(false);
            thirdPersonCamera.gameObject.SetActive(true);
            mainCamera.cullingMask = thirdPersonMask;
            // Alignment only runs on entering third person; the first-person camera keeps its own
            // orientation when the view switches back.
            AlignThirdPersonCameraWithPlayer();
        }
        else if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.ThirdPerson)
        {
            PlayerManager.currentCameraMode = PlayerManager.CameraMode.FirstPerson;
            firstPersonCamera.gameObject.SetActive(true);
            thirdPersonCamera.gameObject.SetActive(false);
            mainCamera.cullingMask = firstPersonMask;
        }
    }

    public void OnCameraZoom(InputValue value)
    {
        float scrollDelta = value.Get<float>();
        if (scrollDelta != 0)
        {
            // Scrolling up (a positive delta) zooms in, giving -1; scrolling down zooms out,
            // giving +1.
            int zoomDirection = scrollDelta > 0 ? -1 : 1;

            // if in firstperson mode and player tries to zoom out, switch to third person
            if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.FirstPerson && zoomDirection == 1)
            {
                // The early return means this scroll step only switches the view and does not
                // change currentZoomLevel.
                OnSwitchView();
                return;
            }

            // if in third person mode and player tries to zoom in at zoom level 0, switch to first person
            if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.ThirdPerson && currentZoomLevel == 0 && zoomDirection == -1)
            {
                OnSwitchView();
                return;
            }

            // The branches above already handle zooming in at level 0, so here the clamp only
            // stops the upper end: at level 9 with +1 the index stays 9.
            currentZoomLevel = Mathf.Clamp(currentZoomLevel + zoomDirection, 0, zoomLevels.Length - 1);
            // The running tweens are stopped by their handles, so a new zoom never overlaps them.
            if (zoomCoroutine != null)
            {
                StopCoroutine(zoomCoroutine);
            }
            zoomCoroutine = StartCoroutine(SmoothAdjustRadialAxis(zoomLevels[currentZoomLevel].Radius));
            if (verticalOffsetCoroutine != null)
            {
                StopCoroutine(verticalOffsetCoroutine);
            }
            verticalOffsetCoroutine = StartCoroutine(SmoothAdjustVerticalOffset(zoomLevels[currentZoomLevel].VerticalOffset));
        }
    }

    /// <summary>
    /// Moves the radius to the target over 0.1 seconds of frame time. With a 0.02-second frame, t
    /// goes 0.2, 0.4 and on up to 1.0 over five frames. Mathf.Lerp clamps t, and the final
    /// assignment sets the exact target.
    /// </summary>
    IEnumerator SmoothAdjustRadialAxis(float targetRadius)
    {
        float initialRadius = TPorbitalFollow.RadialAxis.Value;
        float duration = 0.1f;
        float elapsed = 0;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            TPorbitalFollow.RadialAxis.Value = Mathf.Lerp(initialRadius, targetRadius, t);
            yield return null;
        }

        TPorbitalFollow.RadialAxis.Value = targetRadius;
    }

    /// <summary>
    /// Tweens only the y of the composer's target offset, with the same 0.1-second timing as the
    /// radius tween.
    /// </summary>
    IEnumerator SmoothAdjustVerticalOffset(float targetOffsetY)
    {
        float initialOffsetY = TProtationComposer.TargetOffset.y;
        float duration = 0.1f;
        float elapsed = 0;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            TProtationComposer.TargetOffset.y = Mathf.Lerp(initialOffsetY, targetOffsetY, t);
            yield return null;
        }

        TProtationComposer.TargetOffset.y = targetOffsetY;
    }

    /// <summary>
    /// Unity reports local pitch in the range 0 to 360, so values above 180 are shifted down. For
    /// example, 350 becomes -10, which is then clamped to the look range and written to the orbit's
    /// vertical axis.
    /// </summary>
    void AlignThirdPersonCameraWithPlayer()
    {
        if (TPorbitalFollow != null && firstPersonCamera != null)
        {
            // Vertical Axis alignment
            float firstPersonPitch = firstPersonCamera.localEulerAngles.x;
            if (firstPersonPitch > 180f)
            {
                firstPersonPitch -= 360f;
            }

            // clamp the pitch to min and max values
            firstPersonPitch = Mathf.Clamp(firstPersonPitch, minLookAngle, maxLookAngle);

            TPorbitalFollow.VerticalAxis.Value = firstPersonPitch;

            // Horizontal Axis alignment
            Vector3 firstPersonRotation = transform.rotation.eulerAngles;
            // Yaw comes from this object's world rotation, mapped into -180 to 180; for example,
            // 270 becomes -90.
            float firstPersonYaw = firstPersonRotation.y > 180f ? firstPersonRotation.y - 360f : firstPersonRotation.y;

            TPorbitalFollow.HorizontalAxis.Value = firstPersonYaw;

        }
    }
}
