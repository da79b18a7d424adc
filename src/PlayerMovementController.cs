/*
 * Moves a Rigidbody capsule player with forces. Input System messages store the raw move, sprint,
 * crouch and jump input, and FixedUpdate acts on it in a fixed order: ground check and slope,
 * crouch resize, movement force, rotation, then the jump cooldown. It shares state with
 * PlayerManager for the move state and camera mode, and exposes the move input, crouch and
 * grounded fields that the animation controller reads. Crouching shrinks the collider and tweens a
 * child eye object down. Standing up happens only when the full-height capsule has room against
 * the obstacle layers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerMovementController : MonoBehaviour
{

    [Header("Movement")]
    [SerializeField] private float currentPlayerSpeed = 0;
    /// <summary>
    /// Whole degrees between world up and the ground normal; set to 0 while airborne.
    /// </summary>
    [SerializeField] private float currentSlopeAngle = 0;
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private LayerMask groundLayer;
    /// <summary>
    /// Each acceleration is applied in ForceMode.Acceleration while currentPlayerSpeed is below the
    /// paired maximum speed.
    /// </summary>
    [SerializeField] private float walkSpeedAcceleration = 25f;
    [SerializeField] private float walkMaximumSpeed = 2f;
    [SerializeField] private float jogSpeedAcceleration = 30f;
    [SerializeField] private float jogMaximumSpeed = 5f;
    [SerializeField] private float sprintSpeedAcceleration = 35f;
    [SerializeField] private float sprintMaximumSpeed = 10f;
    [SerializeField] private float crouchSpeedAcceleration = 25f;
    [SerializeField] private float crouchMaximumSpeed = 1f;
    /// <summary>
    /// In the air this is divided by 100 and multiplied by the Rigidbody mass.
    /// </summary>
    [SerializeField] private float floatSpeedAcceleration = 1f; // speed at which the player moves while in air
    [SerializeField] private float preventSlopeSlidingAngle = 45f; // The angle at which the player can slide on a slope. Prevents sliding on slopes
    /// <summary>
    /// Raw crouch button state. playerIsCrouching turns on as soon as the button is pressed, but
    /// turns off only when Uncrouch finds room to stand.
    /// </summary>
    [SerializeField] private bool playerPressesCrouch = false;
    public bool playerIsCrouching = false;
    public LayerMask obstacleLayer; // Specify which layers are obstacles
    /// <summary>
    /// The world-space direction last passed to applyForceToPlayer; OnJump adds it as the forward
    /// part of the jump.
    /// </summary>
    private Vector3 _playerMoveDirection = Vector3.zero;
    [SerializeField] private GameObject EyesPositionObject;
    private Coroutine eyesPositionCoroutine;
    /// <summary>
    /// Extra gravity, added only while airborne, on top of the Rigidbody's own gravity.
    /// </summary>
    public float gravityMultiplier = 1f; // Multiplier 1

    [Header("Ground Check")]
    public bool _playerIsGrounded = true;

    [Header("Crouching")]
    [SerializeField] private float crouchPercentage = 60; // percentage for computing crouch height
    /// <summary>
    /// The margin used when comparing the collider height with the crouched and standing heights.
    /// </summary>
    [SerializeField] private float _playercrouchedHeightTolerance = 0.05f;
    /// <summary>
    /// Local y positions of the eye object when standing and when crouched.
    /// </summary>
    [SerializeField] private float eyesCrouchDefaultOffset = 1.657f;
    [SerializeField] private float eyesCrouchOffset = 1.05f;

    [Header("Jumping")]
    [SerializeField] private float jumpForce = 8f; // jump power
    [SerializeField] private float jumpCooldown = 1f; // cooldown between jumps
    /// <summary>
    /// Counts down by Time.deltaTime each step; a jump is allowed once it reaches 0 or below.
    /// </summary>
    private float jumpCooldownTimer = 0f;

    private Rigidbody _rigidbody;
    private CapsuleCollider _capsuleCollider;

    // Dependencies
    [Header("Dependencies")]
    [SerializeField] private PlayerManager PlayerManager;
    [SerializeField] private Transform firstPersonCamera;
    /// <summary>
    /// The collider centre in world space, recomputed each step; used as the origin of the debug
    /// ray.
    /// </summary>
    private Vector3 _playerCenterPoint = Vector3.zero;
    /// <summary>
    /// x is strafe and z is forward, taken from the stick or keys in OnMove.
    /// </summary>
    public Vector3 _playerMoveInput = Vector3.zero;
    private Vector3 _groundNormal;
    /// <summary>
    /// Taken in Awake before any crouch resize, and used as the standing size afterwards.
    /// </summary>
    private float originalCharacterHeight;
    private float originalCapsuleColliderYaxisCenter;
    /// <summary>
    /// True while any move axis is nonzero; PreventSlidingOnSlope reads it.
    /// </summary>
    private bool _isPlayerPressingMove;


    void Awake()
    {
        _capsuleCollider = GetComponent<CapsuleCollider>();
        _rigidbody = GetComponent<Rigidbody>();
        originalCharacterHeight = this._capsuleCollider.height;
        originalCapsuleColliderYaxisCenter = this._capsuleCollider.center.y;
        SetEyesPosition(eyesCrouchDefaultOffset, 0.2f);
    }

    /// <summary>
    /// Grounding and the ground normal are computed first so that crouch, movement and slope
    /// handling all use this step's values. The crouch runs before the movement, so the crouch
    /// speed limits apply in the same step.
    /// </summary>
    void FixedUpdate()
    {
        PlayerVariables();
        PlayerCrouch();
        MoveCharacter();
        RotateCharacter();
        UpdateJumpCooldown();
    }

    /// <summary>
    /// Stops any running eye tween first, so two coroutines never write the eye position at once.
    /// </summary>
    private void SetEyesPosition(float targetPosition, float duration = 0.2f)
    {
        if (eyesPositionCoroutine != null)
        {
            StopCoroutine(eyesPositionCoroutine);
        }
        eyesPositionCoroutine = StartCoroutine(SmoothTransition(targetPosition, duration));
    }

    /// <summary>
    /// Only y is lerped; x and z keep their starting values. The final step sets y exactly and
    /// clears the handle.
    /// </summary>
    private IEnumerator SmoothTransition(float targetPosition, float duration)
    {
        float elapsed = 0f;
        Vector3 startLocalPosition = EyesPositionObject.transform.localPosition;
        Vector3 targetLocalPosition = startLocalPosition;
        targetLocalPosition.y = targetPosition;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            EyesPositionObject.transform.localPosition = Vector3.Lerp(startLocalPosition, targetLocalPosition, t);
            yield return null;
        }

        Vector3 finalPosition = EyesPositionObject.transform.localPosition;
        finalPosition.y = targetPosition;
        EyesPositionObject.transform.localPosition = finalPosition;

        eyesPositionCoroutine = null;
    }


    public void OnJump(InputValue value)
    {
        if (_playerIsGrounded && jumpCooldownTimer <= 0)
        {
            // Standing still gives a straight-up impulse. Sprinting forward at 10 with a sprint
            // maximum of 10 gives (up + forward) × 8 × mass, about 45 degrees. Multiplying by mass
            // makes the velocity change independent of mass.
            Vector3 jumpDirection = (Vector3.up + (_playerMoveDirection * currentPlayerSpeed / sprintMaximumSpeed)) * jumpForce * _rigidbody.mass;
            _rigidbody.AddForce(jumpDirection, ForceMode.Impulse);
            jumpCooldownTimer = jumpCooldown;
        }
    }


    private void UpdateJumpCooldown()
    {
        // The timer may end slightly below zero; the jump check uses <= 0, so that is harmless.
        if (jumpCooldownTimer > 0)
        {
            jumpCooldownTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Runs every step. Crouch and Uncrouch each check the collider height, so the collider is only
    /// changed on a transition.
    /// </summary>
    private void PlayerCrouch()
    {
        if (playerPressesCrouch)
        {
            Crouch();
        }
        else
        {
            Uncrouch();
        }
    }


    private void Crouch()
    {
        float crouchedHeight = (this.originalCharacterHeight * this.crouchPercentage) / 100;
        // Only a capsule taller than the crouched height by more than the tolerance (a standing one)
        // is resized, so rounding in the resize cannot restart the eye tween every step.
        if (this._capsuleCollider.height > crouchedHeight + _playercrouchedHeightTolerance)
        {
            // Height minus the difference is the crouched height, so with 2 and 1.2 the collider
            // becomes 1.2.
            float displacementDifference = this.originalCharacterHeight - crouchedHeight;
            this._capsuleCollider.height = this.originalCharacterHeight - displacementDifference;
            // Setting the centre to half the height keeps the capsule's bottom at local y 0 while
            // it shrinks.
            float newYAxisCenter = this._capsuleCollider.height / 2f;
            this._capsuleCollider.center = new Vector3(this._capsuleCollider.center.x, newYAxisCenter, this._capsuleCollider.center.z);
            SetEyesPosition(eyesCrouchOffset, 0.2f);
        }
    }

    /// <summary>
    /// Acts only when the collider is shorter than standing height by more than the tolerance, then
    /// tests whether a full-height capsule overlaps anything on obstacleLayer.
    /// </summary>
    private void Uncrouch()
    {
        // Uncrouch.
        if (this._capsuleCollider.height < (this.originalCharacterHeight - _playercrouchedHeightTolerance))
        {
            Vector3 standingCenter = this._rigidbody.position + new Vector3(0f, this.originalCharacterHeight / 2, 0f);
            // p1 and p2 are the centres of the capsule's end spheres, set in by the radius from
            // each end. p1 is raised by a hundredth of the height (0.02 for a height of 2).
            Vector3 p1 = standingCenter - Vector3.up * (this.originalCharacterHeight / 2 - this._capsuleCollider.radius) + new Vector3(0f, ((this.originalCharacterHeight) / 100), 0f);
            Vector3 p2 = standingCenter + Vector3.up * (this.originalCharacterHeight / 2 - this._capsuleCollider.radius);

            // If the space is blocked, the player stays crouched with playerIsCrouching still
            // true, and the test repeats every step while crouch is released.
            if (Physics.OverlapCapsule(p1, p2, this._capsuleCollider.radius, this.obstacleLayer).Length == 0)
            {
                // Player is no longer crouched.
                this._capsuleCollider.height = this.originalCharacterHeight;
                this._capsuleCollider.center = new Vector3(0f, this.originalCharacterHeight / 2f, 0f);
                playerIsCrouching = false;
                SetEyesPosition(eyesCrouchDefaultOffset, 0.2f);
            }
        }
    }


    private void PlayerVariables()
    {
        _playerCenterPoint = _rigidbody.position + _capsuleCollider.center;
        _playerIsGrounded = PlayerIsGrounded();

        if (_playerIsGrounded)
        {
            // Rounded to whole degrees; for example, 12.4 becomes 12.
            currentSlopeAngle = Mathf.Round(Vector3.Angle(Vector3.up, _groundNormal));
        }
        else
        {
            currentSlopeAngle = 0;
            // PlayerIsGrounded turns Rigidbody gravity back on when airborne, so this force adds
            // to it.
            _rigidbody.AddForce(Physics.gravity * gravityMultiplier, ForceMode.Acceleration);
        }
    }

    private void MoveCharacter()
    {
        currentPlayerSpeed = Mathf.Round(new Vector3(_rigidbody.linearVelocity.x, 0f, _rigidbody.linearVelocity.z).magnitude);
        if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.FirstPerson)
        {
            // In first person the input is turned by the body rotation, which RotateCharacter
            // matches to the camera yaw.
            Vector3 movementForce = transform.TransformDirection(_playerMoveInput);
            applyForceToPlayer(movementForce);
        }
        else if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.ThirdPerson)
        {
            // The camera axes are flattened onto the horizontal plane and normalised, so camera
            // pitch does not slow or lift the movement.
            Vector3 cameraForward = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up).normalized;
            Vector3 cameraRight = Vector3.ProjectOnPlane(Camera.main.transform.right, Vector3.up).normalized;
            Vector3 moveDirection = _playerMoveInput.z * cameraForward + _playerMoveInput.x * cameraRight;

            // The threshold of 0.01 squared magnitude (0.1 length) keeps very small input from
            // turning or pushing the body.
            if (moveDirection.sqrMagnitude > 0.01f)
            {
                Quaternion targetRotation = Quaternion.LookRotation(moveDirection, Vector3.up);
                // Each step turns a deltaTime × rotationSpeed share of the remaining angle; with
                // 0.02 × 10, that is 20 percent.
                _rigidbody.MoveRotation(Quaternion.Slerp(_rigidbody.rotation, targetRotation, Time.deltaTime * rotationSpeed));
                applyForceToPlayer(moveDirection);
            }
        }
        if (_playerIsGrounded)
        {
            PreventSlidingOnSlope();
            // Damps the whole velocity, vertical included, by deltaTime × 5 each grounded step;
            // with a 0.02 step, 10 percent is lost per step.
            _rigidbody.linearVelocity = Vector3.Lerp(_rigidbody.linearVelocity, Vector3.zero, Time.deltaTime * 5f);
        }

    }

    private void PreventSlidingOnSlope()
    {

        // Gravity is turned off only while the player is idle on a slope steeper than 0 and no
        // steeper than preventSlopeSlidingAngle; flat ground at 0 keeps gravity.
        if (!_isPlayerPressingMove && currentSlopeAngle <= preventSlopeSlidingAngle && currentSlopeAngle > 0)
        {
            _rigidbody.useGravity = false;
        }
        else
        {
            _rigidbody.useGravity = true;
        }
    }



    private bool PlayerIsGrounded()
    {
        RaycastHit hit;
        // uses sphere cast to determine ground normal, grounded status, and handle collision
        if (Physics.SphereCast(_rigidbody.position + Vector3.up, _capsuleCollider.radius, Vector3.down, out hit, _capsuleCollider.radius * 1.1f, groundLayer))
        {
            _groundNormal = hit.normal;
            return true;
        }
        else
        {
            _groundNormal = Vector3.up; // Default to up if not grounded
            // Turns gravity back on in the air in case slope handling had turned it off.
            _rigidbody.useGravity = true;
            return false;
        }
    }

    private void applyForceToPlayer(Vector3 direction)
    {
        _playerMoveDirection = direction;

        // Projecting onto the ground plane makes the push follow the slope. Normalising makes the
        // force strength independent of the input size.
        Vector3 adjustedDirection = Vector3.ProjectOnPlane(direction, _groundNormal).normalized;

        float currentSpeedAcceleration = 0;
        float currentMaximumSpeed = 0;

        Debug.DrawRay(_playerCenterPoint, adjustedDirection, Color.blue, 0.5f);


        if (_playerIsGrounded)
        {
            // The shared move state picks the acceleration and cap; a crouch then overrides both.
            switch (PlayerManager.currentPlayerMoveState)
            {
                case PlayerManager.PlayerMoveStates.Walking:
                    currentSpeedAcceleration = walkSpeedAcceleration;
                    currentMaximumSpeed = walkMaximumSpeed;
                    break;

                case PlayerManager.PlayerMoveStates.Jogging:
                    currentSpeedAcceleration = jogSpeedAcceleration;
                    currentMaximumSpeed = jogMaximumSpeed;
                    break;

                case PlayerManager.PlayerMoveStates.Sprinting:
                    currentSpeedAcceleration = sprintSpeedAcceleration;
                    currentMaximumSpeed = sprintMaximumSpeed;
                    break;
            }

            if (playerIsCrouching)
            {
                currentSpeedAcceleration = crouchSpeedAcceleration;
                currentMaximumSpeed = crouchMaximumSpeed;
            }

            // For example, jogging at a rounded speed of 5 against a cap of 5 adds no force in
            // that step.
            if (currentPlayerSpeed < currentMaximumSpeed)
            {
                _rigidbody.AddForce(adjustedDirection * currentSpeedAcceleration, ForceMode.Acceleration);
            }

        }
        else
        {
            // For example, 1 / 100 × a mass of 70 gives an acceleration of 0.7.
            currentSpeedAcceleration = (floatSpeedAcceleration / 100) * _rigidbody.mass;
            _rigidbody.AddForce(adjustedDirection * currentSpeedAcceleration, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Only first person turns the body here; in third person the body turns in MoveCharacter
    /// toward the movement.
    /// </summary>
    private void RotateCharacter()
    {
        if (PlayerManager.currentCameraMode == PlayerManager.CameraMode.FirstPerson)
        {
            // Only the camera's world yaw is used; its pitch does not tilt the body.
            float playerBodyRotationAngleY = firstPersonCamera.eulerAngles.y;
            Quaternion targetRotation = Quaternion.Euler(0f, playerBodyRotationAngleY, 0f);
            _rigidbody.MoveRotation(targetRotation);
        }
    }

    public void OnMove(InputValue value)
    {
        Vector2 inputVector = value.Get<Vector2>();
        _playerMoveInput = new Vector3(inputVector.x, 0f, inputVector.y);

        _isPlayerPressingMove = inputVector.x != 0 || inputVector.y != 0;
    }

    /// <summary>
    /// Sprint lasts while the button is held; release returns to the default state, walking or
    /// jogging.
    /// </summary>
    public void OnSprint(InputValue value)
    {
        PlayerManager.currentPlayerMoveState = value.isPressed
        ? PlayerManager.PlayerMoveStates.Sprinting
        : PlayerManager.PlayerDefaultMoveState;
    }

    /// <summary>
    /// A press sets both flags. A release clears only playerPressesCrouch, and Uncrouch clears
    /// playerIsCrouching once there is room.
    /// </summary>
    public void OnCrouch(InputValue value)
    {
        playerPressesCrouch = value.isPressed;

        if (playerPressesCrouch)
        {
            playerIsCrouching = true;
        }
    }

    /// <summary>
    /// Swaps the default between jogging and walking and also sets the current state to it, so
    /// pressing this during a sprint ends the sprint.
    /// </summary>
    public void OnToggleMovementMode(InputValue value)
    {
        if (PlayerManager.PlayerDefaultMoveState == PlayerManager.PlayerMoveStates.Jogging)
        {
            PlayerManager.PlayerDefaultMoveState = PlayerManager.PlayerMoveStates.Walking;
            PlayerManager.currentPlayerMoveState = PlayerManager.PlayerMoveStates.Walking;
        }
        else
        {
            PlayerManager.PlayerDefaultMoveState = PlayerManager.PlayerMoveStates.Jogging;
            PlayerManager.currentPlayerMoveState = PlayerManager.PlayerMoveStates.Jogging;
        }
    }
}
