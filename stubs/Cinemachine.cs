// Stand-in for the Cinemachine package (Unity.Cinemachine): the components hold the values that the
// scripts read and write. They drive no camera themselves; the start turns the live camera by the
// look input and points the main camera (see example/PlayerScene.cs).
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
    }

    public struct InputAxis
    {
        public float Value;
        public Vector2 Range;
    }

    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public InputAxis HorizontalAxis;
        public InputAxis VerticalAxis;
        public InputAxis RadialAxis;
    }

    public class CinemachineRotationComposer : MonoBehaviour
    {
        public Vector3 TargetOffset;
    }

    public class CinemachineInputAxisController : MonoBehaviour
    {
        public List<Controller> Controllers = new List<Controller>();

        public class Controller
        {
            public string Name;
            public InputSettings Input = new InputSettings();
        }

        public class InputSettings
        {
            public float Gain = 1f;
        }
    }
}
