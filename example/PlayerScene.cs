// The host's part, which Unity and the scene file do in the game: builds the player's scene with its
// references set, plays Cinemachine's own part (the look input turns the live camera, and the main
// camera faces the way it does), and hands each command to the player as PlayerInput does in Send
// Messages mode, one frame a command.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerScene
{
    public const int PlayerLayer = 3;
    public const int GroundLayer = 8;
    public const int ObstacleLayer = 9;

    public readonly GameObject Player, Eyes, FirstPersonCamera, ThirdPersonCamera, Ramp;
    public readonly PlayerManager Manager;
    public readonly PlayerMovementController Movement;
    public readonly Rigidbody Body;
    public readonly CapsuleCollider Capsule;
    public readonly Animator Animator;
    public readonly Camera MainCamera;
    public readonly CinemachineOrbitalFollow Orbit;
    public readonly CinemachineRotationComposer Composer;
    public readonly CinemachineInputAxisController FirstPersonInput, ThirdPersonInput;
    public int Frames;
    Vector2 look;

    public PlayerScene()
    {
        Engine.NewScene();
        Box("Ground", GroundLayer, new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f), Quaternion.identity);
        // Its underside at 1.5 m leaves room for a crouched player (1.2 m) and not for a standing one.
        Box("Low Ceiling", ObstacleLayer, new Vector3(0f, 2f, 3f), new Vector3(4f, 1f, 2f), Quaternion.identity);
        // Rises at 20 degrees towards +z, from the ground to 2 m.
        Ramp = Box("Ramp", GroundLayer, new Vector3(-8f, 0.5f, 0f), new Vector3(4f, 1f, 6f), Quaternion.Euler(-20f, 0f, 0f));

        // Pitch grows downwards, so the Y controllers take a negative gain: the mouse up looks up.
        FirstPersonCamera = new GameObject("First Person Camera");
        FirstPersonCamera.AddComponent<CinemachineCamera>();
        FirstPersonInput = Controllers(FirstPersonCamera, ("Look X (Pan)", 1f), ("Look Y (Tilt)", -1f));

        ThirdPersonCamera = new GameObject("Third Person Camera");
        CinemachineCamera thirdPerson = ThirdPersonCamera.AddComponent<CinemachineCamera>();
        Orbit = ThirdPersonCamera.AddComponent<CinemachineOrbitalFollow>();
        Orbit.RadialAxis.Value = 0.6f;
        Composer = ThirdPersonCamera.AddComponent<CinemachineRotationComposer>();
        Composer.TargetOffset = new Vector3(0f, 1.3f, 0f);
        ThirdPersonInput = Controllers(ThirdPersonCamera, ("Look Orbit X", 1f), ("Look Orbit Y", -1f), ("Orbit Scale", 1f));

        MainCamera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        Player = new GameObject("Player") { layer = PlayerLayer };
        Player.SetActive(false);
        Manager = Player.AddComponent<PlayerManager>();
        Body = Player.AddComponent<Rigidbody>();
        Body.mass = 1f;
        Capsule = Player.AddComponent<CapsuleCollider>();
        Capsule.height = 2f;
        Capsule.radius = 0.5f;
        Capsule.center = new Vector3(0f, 1f, 0f);
        Movement = Player.AddComponent<PlayerMovementController>();
        PlayerCameraController cameras = Player.AddComponent<PlayerCameraController>();
        PlayerAnimationController animation = Player.AddComponent<PlayerAnimationController>();
        Animator = Player.AddComponent<Animator>();
        Animator.currentState = "Idle"; // the animator controller's entry state
        Eyes = new GameObject("Eyes");
        Eyes.transform.parent = Player.transform;
        Eyes.transform.localPosition = new Vector3(0f, 1f, 0f);

        Set(Movement, "PlayerManager", Manager);
        Set(Movement, "EyesPositionObject", Eyes);
        Set(Movement, "firstPersonCamera", FirstPersonCamera.transform);
        Set(Movement, "groundLayer", (LayerMask)(1 << GroundLayer));
        Movement.obstacleLayer = 1 << ObstacleLayer;
        Set(cameras, "PlayerManager", Manager);
        Set(cameras, "TProtationComposer", Composer);
        Set(cameras, "mainCamera", MainCamera);
        Set(cameras, "firstPersonCamera", FirstPersonCamera.transform);
        Set(cameras, "thirdPersonCamera", thirdPerson);
        // First person hides the player's own body; third person shows every layer.
        Set(cameras, "firstPersonMask", (LayerMask)~(1 << PlayerLayer));
        Set(cameras, "thirdPersonMask", (LayerMask)~0);
        Set(animation, "playerMovementController", Movement);
        Set(animation, "PlayerManager", Manager);
        Set(animation, "playerAnimator", Animator);
        Player.SetActive(true);
    }

    // "Action x y", "Action x" or "Action" (a pressed button), sent as PlayerInput sends it, then one
    // frame; "wait N" runs N frames. Returns the status line.
    public string Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = words.Skip(1).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
        if (words[0] == "wait")
        {
            for (int i = 0; i < numbers[0]; i++)
            {
                Frame();
            }
        }
        else
        {
            object value = numbers.Length >= 2 ? new Vector2(numbers[0], numbers[1]) : numbers.Length == 1 ? numbers[0] : 1f;
            if (words[0] == "Look")
            {
                look = (Vector2)value;
            }
            Player.SendMessage("On" + words[0], new InputValue(value));
            Frame();
        }
        return Status();
    }

    // Cinemachine's part, then one frame of the engine. A look input is a mouse's movement: it turns
    // the live camera once, by its controllers' gains.
    public void Frame()
    {
        if (FirstPersonCamera.activeSelf)
        {
            Transform eye = FirstPersonCamera.transform;
            float pitch = Mathf.Clamp(Signed(eye.localEulerAngles.x) + look.y * Gain(FirstPersonInput, "Look Y (Tilt)"), -80f, 70f);
            eye.rotation = Quaternion.Euler(pitch, eye.localEulerAngles.y + look.x * Gain(FirstPersonInput, "Look X (Pan)"), 0f);
            MainCamera.transform.rotation = eye.rotation;
        }
        else
        {
            Vector2 range = Orbit.VerticalAxis.Range;
            Orbit.HorizontalAxis.Value += look.x * Gain(ThirdPersonInput, "Look Orbit X");
            Orbit.VerticalAxis.Value = Mathf.Clamp(Orbit.VerticalAxis.Value + look.y * Gain(ThirdPersonInput, "Look Orbit Y"), range.x, range.y);
            MainCamera.transform.rotation = Quaternion.Euler(Orbit.VerticalAxis.Value, Orbit.HorizontalAxis.Value, 0f);
        }
        look = new Vector2(0f, 0f);
        Engine.RunFrame();
        Frames++;
    }

    public string Status()
    {
        Vector3 position = Body.position;
        Vector3 velocity = Body.linearVelocity;
        Vector3 eye = FirstPersonCamera.transform.localEulerAngles;
        return string.Format(CultureInfo.InvariantCulture,
            "t={0:0.00} pos=({1:0.00}, {2:0.00}, {3:0.00}) speed={4:0.00} grounded={5} state={6} crouching={7} height={8:0.00} eyes={9:0.000} " +
            "anim={10} mode={11} live={12} mask={13} radius={14:0.00} offsetY={15:0.00} pitch={16:0.0} yaw={17:0.0} body={18:0.0}",
            Frames * Time.deltaTime, position.x, position.y, position.z, new Vector3(velocity.x, 0f, velocity.z).magnitude,
            Movement._playerIsGrounded, Manager.currentPlayerMoveState, Movement.playerIsCrouching, Capsule.height,
            Eyes.transform.localPosition.y, Animator.currentState, Manager.currentCameraMode,
            FirstPersonCamera.activeSelf ? "first" : ThirdPersonCamera.activeSelf ? "third" : "none", MainCamera.cullingMask,
            Orbit.RadialAxis.Value, Composer.TargetOffset.y, Signed(eye.x), eye.y, Player.transform.eulerAngles.y);
    }

    public static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;

    static float Gain(CinemachineInputAxisController input, string name) => input.Controllers.Find(c => c.Name == name).Input.Gain;

    static GameObject Box(string name, int layer, Vector3 position, Vector3 size, Quaternion rotation)
    {
        GameObject box = new GameObject(name) { layer = layer };
        box.transform.position = position;
        box.transform.rotation = rotation;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static CinemachineInputAxisController Controllers(GameObject camera, params (string name, float gain)[] axes)
    {
        CinemachineInputAxisController input = camera.AddComponent<CinemachineInputAxisController>();
        foreach ((string name, float gain) in axes)
        {
            CinemachineInputAxisController.Controller controller = new CinemachineInputAxisController.Controller { Name = name };
            controller.Input.Gain = gain;
            input.Controllers.Add(controller);
        }
        return input;
    }

    // What the inspector sets: a serialized field, private ones included.
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
