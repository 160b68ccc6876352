// Stand-in for Cinemachine (Cinemachine): virtual cameras, the brain and blend definitions as plain holders of their values. See README.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style
        {
            Cut,
            EaseInOut,
        }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        /// <summary>
        /// Field of view starts at 60 here, while Cinemachine's default lens uses 40.
        /// </summary>
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
        public int m_Priority = 10;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
    }
}
