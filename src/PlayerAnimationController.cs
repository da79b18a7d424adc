/*
 * Each physics step, this controller reads the movement flags from the movement controller and the
 * move state from PlayerManager, picks one animator state name from them, and crossfades to that
 * state. The crossfade only happens when the chosen name differs from the last one requested, so a
 * held state is never restarted.
 */
using UnityEngine;

public class PlayerAnimationController : MonoBehaviour
{

    [SerializeField] private PlayerMovementController playerMovementController;
    [SerializeField] private PlayerManager PlayerManager;
    [SerializeField] private Animator playerAnimator;
    /// <summary>
    /// Holds the name last sent to the animator; changeAnimation compares against it so that a
    /// state already requested is not crossfaded again on every step.
    /// </summary>
    [SerializeField] private string currentAnimation;

    /// <summary>
    /// These are refreshed in FixedUpdate and read only by UpdateAnimation in the same step.
    /// </summary>
    private bool isMoving;
    private bool isCrouching;
    private bool isGrounded;


    // Animation constants to make sure consistent naming between animation classes
    private const string IdleAnimation = "Idle";
    private const string WalkForwardAnimation = "WalkForwardMale";
    private const string JogForwardAnimation = "JogForwardMale";
    private const string SprintForwardAnimation = "SprintForwardMale";
    private const string CrouchIdleAnimation = "CrouchIdleMale";
    private const string FallingIdleAnimation = "FallingIdleMale";
    private const string JumpUpAnimation = "JumpUpMale";

    void Start()
    {
        // Set the default animation
        currentAnimation = IdleAnimation;
    }

    /// <summary>
    /// isMoving is true when either horizontal input axis is nonzero, so backing up with input (0,
    /// 0, -1) counts as moving and plays the forward clip of the current move state.
    /// </summary>
    void FixedUpdate()
    {
        // Check if the player is moving, crouching, or grounded based on the movement controller
        isMoving = playerMovementController._playerMoveInput.x != 0 || playerMovementController._playerMoveInput.z != 0;
        isCrouching = playerMovementController.playerIsCrouching;
        isGrounded = playerMovementController._playerIsGrounded;

        // Call the appropriate animation based on the state
        UpdateAnimation();
    }

    /// <summary>
    /// Airborne is checked before anything else, then crouch, then movement. Crouching while moving
    /// therefore plays the crouch idle, and leaving the ground while sprinting plays the falling
    /// idle.
    /// </summary>
    private void UpdateAnimation()
    {
        if (isGrounded)
        {
            if (isCrouching)
            {
                changeAnimation(CrouchIdleAnimation);
            }
            else if (isMoving)
            {
                // The clip follows PlayerManager's shared move state, which the movement
                // controller changes on sprint and toggle input. A value outside the three cases
                // leaves the current animation playing.
                switch (PlayerManager.currentPlayerMoveState)
                {
                    case PlayerManager.PlayerMoveStates.Walking:
                        changeAnimation(WalkForwardAnimation);
                        break;
                    case PlayerManager.PlayerMoveStates.Jogging:
                        changeAnimation(JogForwardAnimation);
                        break;
                    case PlayerManager.PlayerMoveStates.Sprinting:
                        changeAnimation(SprintForwardAnimation);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                changeAnimation(IdleAnimation);
            }
        }
        else
        {
            changeAnimation(FallingIdleAnimation);
        }
    }

    /// <summary>
    /// crossfade is the blend time in seconds and defaults to 0.2.
    /// </summary>
    private void changeAnimation(string animation, float crossfade=0.2f)
    {
        // Only change animation if it's different to the current animation
        if (currentAnimation != animation)
        {
            currentAnimation = animation;
            // CrossFadeInFixedTime measures the blend in seconds rather than as a fraction of the
            // clip, so the blend length is the same for every state.
            playerAnimator.CrossFadeInFixedTime(animation, crossfade);
        }
    }
}
