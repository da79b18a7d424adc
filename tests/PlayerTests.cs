/*
 * Drives PlayerScene with the same command strings the start reads, then checks what the player's
 * scripts did to the body, the move and camera states, the cameras' masks, orbit and gains, and
 * the animator. Each command runs one frame of 0.02 s, so "wait 50" is one second of play. Several
 * facts first send "Look 90 0" so that moving forward runs along +x. Results are read straight off
 * the scene's public fields, and one private setting is changed through PlayerScene.Set.
 */
using System;
using UnityEngine;
using Xunit;

// Each test builds the start's scene and drives it with the start's commands. The stand-in engine is
// shared, so the tests of this one class run one at a time.
public class PlayerTests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, and the PlayerScene constructor calls
    /// Engine.NewScene, so every fact starts from an emptied scene and no running coroutines.
    /// </summary>
    readonly PlayerScene scene = new PlayerScene();

    void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            scene.Command(command);
        }
    }

    /// <summary>
    /// Horizontal speed only: the y part is dropped so that jumping or falling does not count, the
    /// same figure Status prints as speed.
    /// </summary>
    float Speed => new Vector3(scene.Body.linearVelocity.x, 0f, scene.Body.linearVelocity.z).magnitude;

    [Fact]
    public void StartUpShowsFirstPersonLocksCursorRaisesEyesAndIdles()
    {
        // Cursor.lockState is static and outlives a fact, so it is reset here; the Locked check
        // below then shows the new scene's start-up set it.
        Cursor.lockState = CursorLockMode.None;
        // Built after the field's scene, whose objects NewScene drops from the engine's list, so
        // only this scene runs frames.
        PlayerScene fresh = new PlayerScene();
        Assert.True(fresh.FirstPersonCamera.activeSelf);
        Assert.False(fresh.ThirdPersonCamera.activeSelf);
        // ~(1 << 3) is -9, all layers but the player's. No frame has run yet, so the player's
        // Awake, called by SetActive(true), already applied the first-person mask.
        Assert.Equal(~(1 << PlayerScene.PlayerLayer), fresh.MainCamera.cullingMask);
        // PlayerScene leaves the orbit's range at its zero default, so the -80..70 here also comes
        // from the player's Awake.
        Assert.Equal(-80f, fresh.Orbit.VerticalAxis.Range.x);
        Assert.Equal(70f, fresh.Orbit.VerticalAxis.Range.y);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        fresh.Command("wait 10");
        Assert.Equal(1.657f, fresh.Eyes.transform.localPosition.y, 0.0005f);
        Assert.Equal("Idle", fresh.Animator.currentState);
        Assert.Equal(0, fresh.Animator.crossFadeCount);
    }

    [Fact]
    public void FirstPersonMoveFollowsTheCameraYawUnderTheJogCap()
    {
        // In first person, Frame turns the eye's yaw by 90 times the pan gain of 1; the body's yaw
        // matches within that same frame.
        Run("Look 90 0");
        Assert.Equal(90f, scene.Player.transform.eulerAngles.y, 0.01f);
        // Fifty frames to reach full speed, then the loop below samples the top over fifty more.
        Run("Move 0 1", "wait 50");
        float top = 0f;
        for (int i = 0; i < 50; i++)
        {
            Run("wait 1");
            top = MathF.Max(top, Speed);
        }
        Assert.InRange(top, 4f, 5f);
        Assert.True(scene.Body.position.x > 6f);
        // Facing yaw 90, forward (0, 0, 1) turns to (1, 0, 0), so z stays at 0 while x grows.
        Assert.Equal(0f, scene.Body.position.z, 0.01f);
        Assert.True(scene.Movement._playerIsGrounded);
    }

    [Fact]
    public void ThirdPersonMoveFollowsTheMainCameraAndTurnsTheBody()
    {
        // Switching first makes Look turn the orbit's horizontal axis and the main camera to yaw
        // 90; moving then runs along +x and turns the body to face it.
        Run("SwitchView", "Look 90 0", "Move 0 1", "wait 60");
        Assert.True(scene.Body.position.x > 3f);
        Assert.Equal(0f, scene.Body.position.z, 0.01f);
        Assert.Equal(90f, scene.Player.transform.eulerAngles.y, 0.1f);
    }

    [Fact]
    public void SprintIsFasterAndToggleSwitchesBetweenJogAndWalk()
    {
        Run("Look 90 0", "Move 0 1", "wait 50");
        float jog = Speed;
        // "Sprint 1" holds the button (1 reaches InputValue's 0.5 threshold) and "Sprint 0"
        // releases it.
        Run("Sprint 1", "wait 50");
        Assert.Equal(PlayerManager.PlayerMoveStates.Sprinting, scene.Manager.currentPlayerMoveState);
        Assert.True(Speed > jog + 1f);
        Run("Sprint 0");
        Assert.Equal(PlayerManager.PlayerMoveStates.Jogging, scene.Manager.currentPlayerMoveState);
        Run("ToggleMovementMode", "wait 50");
        Assert.Equal(PlayerManager.PlayerMoveStates.Walking, scene.Manager.PlayerDefaultMoveState);
        Assert.Equal(PlayerManager.PlayerMoveStates.Walking, scene.Manager.currentPlayerMoveState);
        Assert.True(Speed < 2f);
        // With walking as the default, pressing and releasing sprint leaves the player walking.
        Run("Sprint 1", "Sprint 0");
        Assert.Equal(PlayerManager.PlayerMoveStates.Walking, scene.Manager.currentPlayerMoveState);
        Run("ToggleMovementMode");
        Assert.Equal(PlayerManager.PlayerMoveStates.Jogging, scene.Manager.PlayerDefaultMoveState);
        Assert.Equal(PlayerManager.PlayerMoveStates.Jogging, scene.Manager.currentPlayerMoveState);
    }

    [Fact]
    public void CrouchLowersCapsuleAndEyesAndStandsOnlyWhereThereIsRoom()
    {
        // Ten frames settle the player on the ground before the crouch.
        Run("wait 10", "Crouch 1", "wait 10");
        Assert.Equal(1.2f, scene.Capsule.height, 0.0001f);
        Assert.Equal(1.05f, scene.Eyes.transform.localPosition.y, 0.0005f);
        Run("Crouch 0", "wait 10");
        Assert.False(scene.Movement.playerIsCrouching);
        Assert.Equal(2f, scene.Capsule.height);
        Assert.Equal(1.657f, scene.Eyes.transform.localPosition.y, 0.0005f);

        // Under the low ceiling (z 2 to 4), crouch-walking forward.
        Run("Crouch 1", "Move 0 1", "wait 250");
        Assert.InRange(Speed, 0.3f, 1f);
        Assert.InRange(scene.Body.position.z, 2.2f, 3.8f);
        // Releasing crouch under the ceiling leaves the player crouched at 1.2 m.
        Run("Move 0 0", "Crouch 0", "wait 20");
        Assert.True(scene.Movement.playerIsCrouching);
        Assert.Equal(1.2f, scene.Capsule.height, 0.0001f);
        // No new Crouch command is sent: past z 4.5 the player stands up on the released button
        // alone.
        Run("Move 0 1", "wait 200");
        Assert.True(scene.Body.position.z > 4.5f);
        Assert.False(scene.Movement.playerIsCrouching);
        Assert.Equal(2f, scene.Capsule.height);

        // At 35 percent the resized height rounds just above the crouched height it is checked against.
        PlayerScene.Set(scene.Movement, "crouchPercentage", 35f);
        // The crouch still completes, with the eyes at the same 1.05 as before.
        Run("Move 0 0", "Crouch 1", "wait 10");
        Assert.Equal(1.05f, scene.Eyes.transform.localPosition.y, 0.0005f);
    }

    [Fact]
    public void JumpLiftsOffAndLandsButNotAgainWithinCooldownOrInTheAir()
    {
        // Five frames ground the player first; five frames after the jump the body is above 0.5 m.
        Run("wait 5", "Jump", "wait 5");
        Assert.False(scene.Movement._playerIsGrounded);
        Assert.True(scene.Body.position.y > 0.5f);
        float rising = scene.Body.linearVelocity.y;
        // A second jump in the air adds no lift: the y velocity only keeps falling.
        Run("Jump");
        Assert.True(scene.Body.linearVelocity.y < rising);
        Run("wait 35");
        Assert.True(scene.Movement._playerIsGrounded);
        Assert.Equal(0f, scene.Body.position.y, 0.02f);
        // A jump right after landing leaves the player on the ground at y 0.
        Run("Jump", "wait 5");
        Assert.True(scene.Movement._playerIsGrounded);
        Assert.Equal(0f, scene.Body.position.y, 0.02f);
    }

    [Fact]
    public void IdleOnTheRampHoldsStillMovingRestoresGravityAndAirFallsByTwiceGravity()
    {
        Transform ramp = scene.Ramp.transform;
        // The ramp's centre (-8, 0.5, 0) plus its half-height (0, 0.5, 0) tilted by -20 degrees
        // about x, (0, 0.47, -0.17), plus 0.1 m up starts the body at about (-8, 1.07, -0.17),
        // just over the sloped top.
        scene.Body.position = ramp.position + ramp.rotation * new Vector3(0f, 0.5f, 0f) + Vector3.up * 0.1f;
        Run("wait 30");
        Assert.True(scene.Movement._playerIsGrounded);
        // Gravity is off while idle and grounded on the slope, which is why the body then drifts
        // less than 1 cm in fifty frames.
        Assert.False(scene.Body.useGravity);
        Vector3 rest = scene.Body.position;
        Run("wait 50");
        Assert.True((scene.Body.position - rest).magnitude < 0.01f);
        Run("Move 0 1");
        Assert.True(scene.Body.useGravity);

        Run("Move 0 0", "wait 20", "Jump", "wait 3");
        float before = scene.Body.linearVelocity.y;
        Run("wait 1");
        // One more airborne frame lowers the y velocity by 2 × 9.81 × 0.02 = 0.3924 m/s, twice
        // gravity.
        Assert.Equal(before - 2f * 9.81f * 0.02f, scene.Body.linearVelocity.y, 0.001f);
    }

    [Fact]
    public void SwitchViewSwapsCamerasAndCarriesPitchAndYaw()
    {
        // Pan -90 gives yaw -90, and tilt 10 times the gain of -1 gives pitch -10 (looking up);
        // the switch carries both onto the orbit's axes.
        Run("Look -90 10", "SwitchView");
        Assert.Equal(PlayerManager.CameraMode.ThirdPerson, scene.Manager.currentCameraMode);
        Assert.False(scene.FirstPersonCamera.activeSelf);
        Assert.True(scene.ThirdPersonCamera.activeSelf);
        // -1 has every bit set, so the third-person mask shows every layer.
        Assert.Equal(-1, scene.MainCamera.cullingMask);
        Assert.Equal(-10f, scene.Orbit.VerticalAxis.Value, 0.01f);
        Assert.Equal(-90f, scene.Orbit.HorizontalAxis.Value, 0.01f);
        Run("SwitchView");
        Assert.Equal(PlayerManager.CameraMode.FirstPerson, scene.Manager.currentCameraMode);
        Assert.True(scene.FirstPersonCamera.activeSelf);
        Assert.False(scene.ThirdPersonCamera.activeSelf);
        Assert.Equal(~(1 << PlayerScene.PlayerLayer), scene.MainCamera.cullingMask);

        // -85 is set directly, past the -80 that Frame clamps first-person pitch to; after the
        // switch the vertical axis sits at -80, the bottom of its range, which each third-person
        // Frame also clamps to.
        scene.FirstPersonCamera.transform.rotation = Quaternion.Euler(-85f, 0f, 0f);
        Run("SwitchView");
        Assert.Equal(-80f, scene.Orbit.VerticalAxis.Value, 0.01f);

        // In cutscene mode the switch changes nothing: the mode stays and the third-person camera
        // from the last switch stays live.
        scene.Manager.currentCameraMode = PlayerManager.CameraMode.Cutscene;
        Run("SwitchView");
        Assert.Equal(PlayerManager.CameraMode.Cutscene, scene.Manager.currentCameraMode);
        Assert.True(scene.ThirdPersonCamera.activeSelf);
        Assert.False(scene.FirstPersonCamera.activeSelf);
    }

    [Fact]
    public void ZoomStepsTheOrbitAndSwitchesViewAtEitherEnd()
    {
        // At radius 0.6, zooming in switches to first person; zooming out from first person
        // switches back with the radius still 0.6.
        Run("SwitchView", "CameraZoom 1");
        Assert.Equal(PlayerManager.CameraMode.FirstPerson, scene.Manager.currentCameraMode);
        Run("CameraZoom -1");
        Assert.Equal(PlayerManager.CameraMode.ThirdPerson, scene.Manager.currentCameraMode);
        Assert.Equal(0.6f, scene.Orbit.RadialAxis.Value);
        for (int level = 1; level <= 10; level++)
        {
            Run("CameraZoom -1", "wait 4");
            // Each step adds 0.1 to the radius and to the target's height, capped after nine
            // steps: at level 10, Min(10, 9) gives 0.6 + 0.9 = 1.5 and 1.3 + 0.9 = 2.2.
            Assert.Equal(0.6f + 0.1f * Math.Min(level, 9), scene.Orbit.RadialAxis.Value, 0.0001f);
            Assert.Equal(1.3f + 0.1f * Math.Min(level, 9), scene.Composer.TargetOffset.y, 0.0001f);
        }
        Run("CameraZoom 1", "wait 4");
        // One step in from the 1.5 cap gives 1.4 and stays in third person.
        Assert.Equal(1.4f, scene.Orbit.RadialAxis.Value, 0.0001f);
        Assert.Equal(PlayerManager.CameraMode.ThirdPerson, scene.Manager.currentCameraMode);
    }

    [Fact]
    public void InvertMouseFlipsOnlyTheVerticalGains()
    {
        Run("Look 0 10");
        // Tilt 10 at the normal gain of -1 gives pitch -10.
        Assert.Equal(-10f, PlayerScene.Signed(scene.FirstPersonCamera.transform.localEulerAngles.x), 0.01f);
        // InvertMouse sets both cameras' vertical gains to 1; two looks then take pitch from -10
        // through 0 to 10.
        Run("InvertMouse", "Look 0 10", "Look 0 10");
        Assert.Equal(10f, PlayerScene.Signed(scene.FirstPersonCamera.transform.localEulerAngles.x), 0.01f);
        // The gains are listed in Controllers order: pan then tilt, and for third person orbit X,
        // orbit Y, then scale, which stays 1 throughout.
        Assert.Equal(new[] { 1f, 1f }, scene.FirstPersonInput.Controllers.ConvertAll(c => c.Input.Gain));
        Assert.Equal(new[] { 1f, 1f, 1f }, scene.ThirdPersonInput.Controllers.ConvertAll(c => c.Input.Gain));
        // Inverting again restores -1, so tilt 10 brings pitch from 10 back to 0.
        Run("InvertMouse", "Look 0 10");
        Assert.Equal(0f, PlayerScene.Signed(scene.FirstPersonCamera.transform.localEulerAngles.x), 0.01f);
        Assert.Equal(new[] { 1f, -1f }, scene.FirstPersonInput.Controllers.ConvertAll(c => c.Input.Gain));
        Assert.Equal(new[] { 1f, -1f, 1f }, scene.ThirdPersonInput.Controllers.ConvertAll(c => c.Input.Gain));
    }

    [Fact]
    public void AnimationFollowsTheStateAndCrossfadesOncePerChange()
    {
        Run("wait 2");
        // Idle was set on the animator by the scene, so starting idle costs no crossfade.
        Assert.Equal("Idle", scene.Animator.currentState);
        Run("Look 90 0", "Move 0 1", "wait 10");
        Assert.Equal("JogForwardMale", scene.Animator.currentState);
        Assert.Equal(1, scene.Animator.crossFadeCount);
        Run("ToggleMovementMode");
        Assert.Equal("WalkForwardMale", scene.Animator.currentState);
        Run("ToggleMovementMode", "Sprint 1");
        Assert.Equal("SprintForwardMale", scene.Animator.currentState);
        Run("Crouch 1");
        Assert.Equal("CrouchIdleMale", scene.Animator.currentState);
        Run("Move 0 0", "Crouch 0", "wait 10");
        Assert.Equal("Idle", scene.Animator.currentState);
        Run("Jump", "wait 5");
        Assert.Equal("FallingIdleMale", scene.Animator.currentState);
        // Jog, Walk, Jog after the second toggle, Sprint, crouch idle, Idle, then falling gives
        // the seven crossfades, one for each change of state.
        Assert.Equal(7, scene.Animator.crossFadeCount);
    }
}
