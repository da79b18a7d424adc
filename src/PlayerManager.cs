using UnityEngine;

/// <summary>
/// Shared state read and written by the camera, movement and animation controllers.
/// </summary>
public class PlayerManager : MonoBehaviour
{

    // ================================= CAMERA VALUES ================================= //

    //  Variables that assists in switching between special camera modes 
    public enum CameraMode
    {
        FirstPerson,
        ThirdPerson,
        Cutscene
    }

    public CameraMode currentCameraMode;

    // ================================= MOVEMENT VALUES ================================= //

    // Variables that assists in movement speed
    public enum PlayerMoveStates
    {
        Walking,
        Jogging,
        Sprinting
    }

    // The player's base movement mode, defaulted at Jogging
    public PlayerMoveStates currentPlayerMoveState = PlayerMoveStates.Jogging;

    /// <summary>
    /// The state sprint returns to on release; toggled between Jogging and Walking.
    /// </summary>
    public PlayerMoveStates PlayerDefaultMoveState = PlayerMoveStates.Jogging;
}
