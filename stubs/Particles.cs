// Stand-in for UnityEngine's particle system and UnityEngine.ParticleSystemJobs, so that Brivatia
// builds and runs outside Unity. It is not Unity: it holds only the types and members that src/, the
// example and the tests call. The system keeps its particles and their streams itself and does the
// engine's part in Simulate; the collisions and trigger particles that the physics engine would
// report come from lists that the host fills.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.ParticleSystemJobs;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2,
    }

    public enum ParticleSystemCustomData
    {
        Custom1 = 0,
        Custom2 = 1,
    }

    public enum ParticleSystemTriggerEventType
    {
        Inside = 0,
        Outside = 1,
        Enter = 2,
        Exit = 3,
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection;
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public uint randomSeed { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        /// <summary>Writes through to the system it came from.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public int maxParticles
            {
                get => m_System.m_MaxParticles;
                set => m_System.m_MaxParticles = value;
            }

            public float startLifetime
            {
                get => m_System.m_StartLifetime;
                set => m_System.m_StartLifetime = value;
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get => m_System.m_SimulationSpace;
                set => m_System.m_SimulationSpace = value;
            }

            public Transform customSimulationSpace
            {
                get => m_System.m_CustomSimulationSpace;
                set => m_System.m_CustomSimulationSpace = value;
            }
        }

        private int m_MaxParticles = 1000;
        private float m_StartLifetime = 5f;
        private ParticleSystemSimulationSpace m_SimulationSpace;
        private Transform m_CustomSimulationSpace;

        private readonly List<Particle> m_Particles = new List<Particle>();
        // The custom data 2 w stream and the alive time stream, one slot for each particle.
        private NativeArray<float> m_CustomData2W;
        private NativeArray<float> m_AliveTimePercent;

        /// <summary>What the physics engine would report, filled by the host.</summary>
        public readonly List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
        public readonly Dictionary<ParticleSystemTriggerEventType, List<Particle>> triggerParticles = new Dictionary<ParticleSystemTriggerEventType, List<Particle>>();

        ~ParticleSystem()
        {
            m_CustomData2W.Dispose();
            m_AliveTimePercent.Dispose();
        }

        public MainModule main => new MainModule(this);
        public int particleCount => m_Particles.Count;

        public void AllocateCustomDataAttribute(ParticleSystemCustomData stream)
        {
        }

        public void Emit(int count) => Emit(default, count);

        /// <summary>Adds up to count particles, as many as maxParticles leaves room for, with custom data 0.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            if (!m_CustomData2W.IsCreated)
            {
                m_CustomData2W = new NativeArray<float>(m_MaxParticles, Allocator.Persistent);
                m_AliveTimePercent = new NativeArray<float>(m_MaxParticles, Allocator.Persistent);
            }
            for (int i = 0; i < count && m_Particles.Count < m_CustomData2W.Length; i++)
            {
                m_CustomData2W[m_Particles.Count] = 0;
                m_AliveTimePercent[m_Particles.Count] = 0;
                m_Particles.Add(new Particle { position = emitParams.position, startLifetime = m_StartLifetime, remainingLifetime = m_StartLifetime });
            }
        }

        /// <summary>
        /// Removes the particles whose life ended in an earlier step (the last particle moves into the
        /// freed slot), ages the rest, then tells the components that the particle update job runs.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                if (m_Particles[i].remainingLifetime <= 0)
                {
                    int last = m_Particles.Count - 1;
                    m_Particles[i] = m_Particles[last];
                    m_CustomData2W[i] = m_CustomData2W[last];
                    m_Particles.RemoveAt(last);
                }
            }
            for (int i = 0; i < m_Particles.Count; i++)
            {
                Particle particle = m_Particles[i];
                particle.remainingLifetime -= deltaTime;
                m_Particles[i] = particle;
                // A particle whose life ends in this step shows 100 percent for this step.
                m_AliveTimePercent[i] = Math.Min(100f, 100f * (1f - particle.remainingLifetime / particle.startLifetime));
            }
            gameObject.SendMessage("OnParticleUpdateJobScheduled");
        }

        public int GetParticles(NativeArray<Particle> particles)
        {
            int count = Math.Min(particles.Length, m_Particles.Count);
            for (int i = 0; i < count; i++)
            {
                particles[i] = m_Particles[i];
            }
            return count;
        }

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            collisionEvents.AddRange(this.collisionEvents);
            return collisionEvents.Count;
        }

        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear();
            if (triggerParticles.TryGetValue(type, out var reported))
            {
                particles.AddRange(reported);
            }
            return particles.Count;
        }

        internal ParticleSystemJobData jobData => new ParticleSystemJobData(m_Particles.Count, m_CustomData2W, m_AliveTimePercent);
    }
}

namespace UnityEngine.ParticleSystemJobs
{
    public struct ParticleSystemNativeArray4
    {
        public NativeArray<float> w;
    }

    /// <summary>The system's own streams: writes reach its particles.</summary>
    public struct ParticleSystemJobData
    {
        internal ParticleSystemJobData(int count, NativeArray<float> customData2W, NativeArray<float> aliveTimePercent)
        {
            this.count = count;
            customData2 = new ParticleSystemNativeArray4 { w = customData2W };
            this.aliveTimePercent = aliveTimePercent;
        }

        public int count { get; }
        public ParticleSystemNativeArray4 customData2 { get; }
        public NativeArray<float> aliveTimePercent { get; }
    }

    public interface IJobParticleSystem
    {
        void Execute(ParticleSystemJobData jobData);
    }

    public interface IJobParticleSystemParallelForBatch
    {
        void Execute(ParticleSystemJobData jobData, int startIndex, int count);
    }

    public static class IJobParticleSystemExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, ParticleSystem ps, JobHandle dependsOn = default) where T : struct, IJobParticleSystem
        {
            jobData.Execute(ps.jobData);
            return dependsOn;
        }
    }

    public static class IJobParticleSystemParallelForBatchExtensions
    {
        public static JobHandle ScheduleBatch<T>(this T jobData, ParticleSystem ps, int innerLoopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParticleSystemParallelForBatch
        {
            ParticleSystemJobData data = ps.jobData;
            for (int start = 0; start < data.count; start += innerLoopBatchCount)
            {
                jobData.Execute(data, start, Math.Min(innerLoopBatchCount, data.count - start));
            }
            return dependsOn;
        }
    }
}
