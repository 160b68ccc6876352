// Stand-in for Unity (UnityEngine): ParticleSystem with its module structs as holders of the settings the code sets; play state and emitted particle count are kept, nothing is simulated or drawn. Unity is not on these machines; see README.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private sealed class Settings
        {
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public float simulationSpeed = 1f;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxGradient colorOverLifetime = new MinMaxGradient(Color.white);
        }

        private readonly Settings settings = new Settings();

        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(settings);

        public void Play() => isPlaying = true;

        public void Stop() => Stop(true);

        /// <summary>
        /// withChildren is ignored and the count drops to zero at once; Unity's Stop by default
        /// only stops emitting and lets living particles run out their lifetime.
        /// </summary>
        public void Stop(bool withChildren)
        {
            isPlaying = false;
            particleCount = 0;
        }

        /// <summary>
        /// emitParams is ignored and the count only grows until Stop, since particles never die
        /// here.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => particleCount += count;

        public struct MainModule
        {
            private readonly Settings s;

            internal MainModule(object settings)
            {
                s = (Settings)settings;
            }

            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly Settings s;

            internal EmissionModule(object settings)
            {
                s = (Settings)settings;
            }

            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly Settings s;

            internal ColorOverLifetimeModule(object settings)
            {
                s = (Settings)settings;
            }

            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set
                {
                    constantMin = value;
                    constantMax = value;
                }
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }

            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public Color color
            {
                get => colorMax;
                set
                {
                    colorMin = value;
                    colorMax = value;
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
        }
    }
}
