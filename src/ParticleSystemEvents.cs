namespace Brivatia
{
    using System;
    using System.Collections.Generic;
    using Unity.Burst;
    using Unity.Collections;
    using Unity.Jobs;
    using UnityEngine;
    using UnityEngine.Jobs;
    using UnityEngine.ParticleSystemJobs;
    /// <summary>
    /// This class provides birth, death, collision and trigger events for
    /// the particles of a particle system, each identified by a unique id.
    /// </summary>
    public class ParticleSystemEvents : MonoBehaviour
    {
        private const Byte kParticleApproxLifetimeStartThreshold = 2;
        /// <summary>
        /// An arbitrary percentage to check "alive time" against for the
        /// particle.  A particle past it is reported died once and is not
        /// cached again, since an exact 100 may never come with a numerical
        /// delta update.
        /// </summary>
        private const float kParticleLifetimeCompletedThreshold = 99f;
        public struct ParticleEventInfo
        {
            public uint particleUniqueId;
        }
        /// <summary>
        /// This event is sent when either the particle is set to birth without
        /// warning (loop, for example), or when the particle system emits a
        /// particle amidst its other particles.
        /// </summary>
        public event Action<ParticleEventInfo> particleBorn;
        /// <summary>
        /// This event is sent when a particle has died (not including
        /// collisions or triggers, just when the Particle lifetime has been
        /// exceeded.
        /// </summary>
        public event Action<ParticleEventInfo> particleDied;
        public event Action<ParticleCollisionEvent> particleCollision;
        public event Action<ParticleEventInfo> particleEnteredTrigger;
        public event Action<ParticleEventInfo> particleExitedTrigger;
        [Header("Config")]
        [Tooltip("If you want to listen to a specific particle system, reference it here. If left blank it will try to find a particle system on the same GameObject")]
        public ParticleSystem subjectParticleSystem;
        /// <summary>
        /// This number is a dispenser for unique identifiers.  Each time a
        /// particle birth event is detected, the number is assigned to that
        /// particle via the 4-float custom data 2 w channel, and incremented
        /// for the next detected particle.
        /// </summary>
        private UInt32 currentUniqueParticleId = 0x00000001;
        /// <summary>
        /// 28 * 2048 should predict the entire size of allocated structures
        /// for a Particle System, max.
        /// </summary>
        private NativeArray<ParticleSystem.Particle> particleInstances;
        private NativeList<UInt32> particlesDiedLastUpdate;
        private NativeList<UInt32> particlesBornLastUpdate;
        private NativeParallelHashMap<UInt32, Int32> particleIdsToIndices;
        /// <summary>
        /// Particle ids that are parallel to the ParticleSystem.Particle
        /// array.  Used for checking against particleIdsToIndices HashMap
        /// to determine if that index has been replaced memory-wise by a
        /// new particle.
        /// </summary>
        private NativeArray<UInt32> particleIds;
        private UpdateParticleCachesJob updateJob;
        private AssignParticleIdsJob assignIdsJob;
        private CheckForDyingParticlesJob checkForDyingParticlesJob;
        private JobHandle particleJobHandle;
        private NativeArray<UInt32> maxIdContainerNativeArray;
        private List<ParticleCollisionEvent> particleCollisionEvents =
            new List<ParticleCollisionEvent>();
        private List<ParticleSystem.Particle> particlesEnteredTrigger =
            new List<ParticleSystem.Particle>();
        private List<ParticleSystem.Particle> particlesExitedTrigger =
            new List<ParticleSystem.Particle>();
        public ParticleSystem particleSystem { get; private set; }
        private void OnEnable()
        {
            // Check if this particle system had lost its ref. Perhaps
            // we should be regenerating caches if the reference is
            // lost.
            particleSystem = subjectParticleSystem;
            // A null subjectParticleSystem falls back to a ParticleSystem on this GameObject; if
            // neither exists no caches are created and every later native access must tolerate
            // uncreated containers.
            if (particleSystem == null)
            {
                particleSystem = GetComponent<ParticleSystem>();
            }
            if (particleSystem != null)
            {
                // Create the particle birth / death tracking caches
                if (this.particlesBornLastUpdate.IsCreated)
                {
                    this.particlesBornLastUpdate.Dispose();
                }
                // Capacity is main.maxParticles because the job writers use AddNoResize, which
                // cannot grow the list; more than maxParticles births or deaths in one update
                // would exceed it.
                this.particlesBornLastUpdate =
                    new NativeList<UInt32>(this.particleSystem.main.maxParticles, Allocator.Persistent);
                if (this.particlesDiedLastUpdate.IsCreated)
                {
                    this.particlesDiedLastUpdate.Dispose();
                }
                this.particlesDiedLastUpdate =
                    new NativeList<UInt32>(this.particleSystem.main.maxParticles, Allocator.Persistent);
                if (this.particleIdsToIndices.IsCreated)
                {
                    this.particleIdsToIndices.Dispose();
                }
                this.particleIdsToIndices =
                    new NativeParallelHashMap<UInt32, Int32>(this.particleSystem.main.maxParticles, Allocator.Persistent);

                if (particleIds.IsCreated)
                {
                    particleIds.Dispose();
                }

                // ClearMemory matters here: a zero entry means no id is assigned to that slot,
                // matching the zero custom data value that marks an unassigned particle.
                particleIds =
                    new NativeArray<UInt32>(particleSystem.main.maxParticles, Allocator.Persistent, NativeArrayOptions.ClearMemory);
                // Create particle instances
                if (this.particleInstances.IsCreated)
                {
                    this.particleInstances.Dispose();
                }
                this.particleInstances =
                    new NativeArray<ParticleSystem.Particle>(this.particleSystem.main.maxParticles, Allocator.Persistent,
                        NativeArrayOptions.ClearMemory);
                if (this.maxIdContainerNativeArray.IsCreated)
                {
                    this.maxIdContainerNativeArray.Dispose();
                }
                // Only element 0 is read or written; it carries the next free id out of
                // AssignParticleIdsJob back to the main thread.
                this.maxIdContainerNativeArray =
                    new NativeArray<UInt32>(8, Allocator.Persistent, NativeArrayOptions.ClearMemory);
                // Seeding with the current counter keeps ids increasing across a disable/enable,
                // so re-enabled tracking does not reissue ids already handed out.
                this.maxIdContainerNativeArray[0] = this.currentUniqueParticleId;
                // Ensure particle system has custom data 2, whose w channel
                // holds the unique id of each particle.
                this.particleSystem.AllocateCustomDataAttribute(ParticleSystemCustomData.Custom2);
                // Refresh particle instance array... if it shows as having particles
                // then we found some particles that might be alive and it sends the
                // events.
                this.RefreshParticleInstanceData();
            }
        }

        private void OnDisable()
        {
            // Jobs still running read and write the containers freed below.
            particleJobHandle.Complete();
            if (maxIdContainerNativeArray.IsCreated)
            {
                maxIdContainerNativeArray.Dispose();
            }
            if (particleInstances.IsCreated)
            {
                particleInstances.Dispose();
            }
            if (particleIds.IsCreated)
            {
                particleIds.Dispose();
            }
            if (particleIdsToIndices.IsCreated)
            {
                particleIdsToIndices.Dispose();
            }

            if (particlesDiedLastUpdate.IsCreated)
            {
                particlesDiedLastUpdate.Dispose();
            }

            if (particlesBornLastUpdate.IsCreated)
            {
                particlesBornLastUpdate.Dispose();
            }
        }

        private void OnParticleSystemStopped()
        {
            if (particleDied != null)
            {
                // Reports every slot of particleIds, including slots holding 0, so listeners can
                // receive id 0 here.
                for (Int32 i = 0; i < particleIds.Length; ++i)
                {
                    particleDied(new ParticleEventInfo() {
                        particleUniqueId = particleIds[i]
                    });
                }
            }
        }
        private void OnParticleCollision(GameObject other)
        {
            if (particleCollision != null)
            {
                // The list is cleared and refilled by GetCollisionEvents; only the returned count
                // of entries is valid.
                this.particleCollisionEvents.Clear();
                Int32 count = particleSystem.GetCollisionEvents(other, this.particleCollisionEvents);
                for (Int32 i = 0; i < count; ++i)
                {
                    particleCollision(this.particleCollisionEvents[i]);
                }
            }
        }

        private void OnParticleTrigger()
        {
            if (particleEnteredTrigger != null)
            {
                Int32 countEntered = particleSystem.GetTriggerParticles(
                        ParticleSystemTriggerEventType.Enter, particlesEnteredTrigger);
                for (Int32 i = 0; i < countEntered; ++i)
                {
                    particleEnteredTrigger(new ParticleEventInfo() {
                        particleUniqueId = particlesEnteredTrigger[i].randomSeed
                    });
                }
            }

            if (particleExitedTrigger != null)
            {
                Int32 countExited = particleSystem.GetTriggerParticles(
                        ParticleSystemTriggerEventType.Exit, particlesExitedTrigger);
                for (Int32 i = 0; i < countExited; ++i)
                {
                    particleExitedTrigger(new ParticleEventInfo()
                    {
                        particleUniqueId = particlesExitedTrigger[i].randomSeed
                    });
                }
            }
        }
        /// <summary>
        /// At the end of every frame, see if the particles have been updated,
        /// and swap to the old particles list.  Initialize the old particles
        /// list for logging birth and death events.
        /// </summary>
        private void OnParticleUpdateJobScheduled()
        {
            // The previous frame's jobs must finish before their lists are cleared and the
            // containers are handed to new jobs.
            particleJobHandle.Complete();
            if (particlesBornLastUpdate.IsCreated &&
                particlesDiedLastUpdate.IsCreated)
            {
                particlesBornLastUpdate.Clear();
                particlesDiedLastUpdate.Clear();
                updateJob = new UpdateParticleCachesJob()
                {
                    particleIdsToIndices = particleIdsToIndices,
                    particleIds = particleIds
                };
                assignIdsJob = new AssignParticleIdsJob()
                {
                    initialId = currentUniqueParticleId,
                    maxIdContainer = maxIdContainerNativeArray,
                    particlesBorn =
                        particlesBornLastUpdate.AsParallelWriter(),
                    particleIdsToIndices = particleIdsToIndices
                };
                checkForDyingParticlesJob = new CheckForDyingParticlesJob() {
                    particleIds = particleIds,
                    particleIdsToIndices = particleIdsToIndices,
                    particlesDied = particlesDiedLastUpdate.AsParallelWriter()
                };
                // One batch covers every particle: batches would run on several workers at once,
                // and the map's indexer is not safe to write from several threads.
                Int32 numParticlesToProcessPerTask = particleSystem.main.maxParticles;
                particleJobHandle =
                    updateJob.ScheduleBatch(particleSystem,
                                            numParticlesToProcessPerTask);
                // Each job depends on the previous handle, so the map and id array are written by
                // only one job at a time: cache refresh, then id assignment, then death checks.
                particleJobHandle = assignIdsJob.Schedule(
                    particleSystem, particleJobHandle);
                particleJobHandle = checkForDyingParticlesJob.Schedule(
                    particleSystem, particleJobHandle);

            }
        }

        /// <summary>
        /// Updates the cached the particle to indices hash map.
        /// </summary>
        [BurstCompile]
        private struct UpdateParticleCachesJob :
            IJobParticleSystemParallelForBatch
        {
            /// <summary>
            /// Batches write distinct indices, but map writes from parallel batches are not
            /// separated by the safety system once this restriction is lifted.
            /// </summary>
            [Unity.Collections.NativeDisableParallelForRestriction]
            public NativeParallelHashMap<UInt32, Int32> particleIdsToIndices;
            /// <summary>
            /// Ordered by their position in the ParticleSystem.Particle array,
            /// which is constant in length over the lifetime of the particle
            /// system.  Let's the particle birth / death events to create
            /// specific event info.
            /// </summary>
            [Unity.Collections.WriteOnly]
            public NativeArray<UInt32> particleIds;
            public void Execute(ParticleSystemJobData jobData,
                                Int32 startIndex, Int32 count)
            {
                for (Int32 i = 0; i < count; ++i)
                {
                    Int32 index = startIndex + i;
                    UInt32 uniqueId = (UInt32)jobData.customData2.w[index];
                    // Zero marks a particle without an id yet; such slots are left for
                    // AssignParticleIdsJob. A particle at the end of its life is not cached
                    // again, so it is reported died once.
                    if (uniqueId > 0 && jobData.aliveTimePercent[index] < kParticleLifetimeCompletedThreshold)
                    {
                        particleIdsToIndices[uniqueId] = index;
                        particleIds[index] = uniqueId;
                    }
                }
            }
        }
        [BurstCompile]
        private struct AssignParticleIdsJob : IJobParticleSystem
        {
            public UInt32 initialId;
            [Unity.Collections.WriteOnly]
            public NativeArray<UInt32> maxIdContainer;
            [Unity.Collections.WriteOnly]
            public NativeList<UInt32>.ParallelWriter particlesBorn;
            [Unity.Collections.NativeDisableParallelForRestriction]
            public NativeParallelHashMap<UInt32, Int32> particleIdsToIndices;
            public void Execute(ParticleSystemJobData jobData)
            {
                // Ids are handed out sequentially from the main-thread counter; e.g. initialId 5
                // with two new particles assigns 5 and 6 and stores 7 as the next id.
                UInt32 newMaxId = initialId;
                // Walk the custom data looking for 0 values denoting
                // possible newly-born particles.
                for (Int32 i = 0; i < jobData.count; ++i)
                {
                    var floats = jobData.customData2.w;
                    Single uniqueId = floats[i];
                    // Ids are stored as floats, so above 2^24 consecutive ids can round to the
                    // same value and the cast back to UInt32 no longer matches.
                    if (uniqueId == 0) // new particle!!
                    {
                        // Be careful not to touch the custom data of other
                        // particle types in other slots.
                        // -------
                        // The initial reason was to ensure that all particles
                        // are assigned unique ids per emission, but particles
                        // that fade out and get evicted post lifetime birth
                        // improperly bloated the particle id sequence,
                        // resulting in the detection of particles that were
                        // actually dead.  Since they were no longer included
                        // in the map, hijacking them was the method of the old
                        // daze.
                        // The remaining cost is that if multiple particle
                        // systems are tracked at once, they will use parallel
                        // unique id sequences, but perform correctly provided
                        // the species of unique identifier sequence is passed
                        // coherently (meaning, don't use the Particle Custom
                        // data 2 W channel for something else...)
                        var uIdToAssign = newMaxId++;
                        uniqueId = uIdToAssign;
                        particlesBorn.AddNoResize(uIdToAssign);
                        particleIdsToIndices[uIdToAssign] = i;
                    }
                    floats[i] = uniqueId;
                }
                // Read back on the main thread in RefreshParticleInstanceData after the job
                // completes.
                maxIdContainer[0] = newMaxId;
            }
        }
        [BurstCompile]
        private struct CheckForDyingParticlesJob : IJobParticleSystem
        {
            public NativeArray<UInt32> particleIds;
            public NativeParallelHashMap<UInt32, Int32> particleIdsToIndices;
            public NativeList<UInt32>.ParallelWriter particlesDied;
            public void Execute(ParticleSystemJobData jobData)
            {
                for (Int32 i = 0; i < jobData.count; ++i)
                {
                    UInt32 uniqueId = (UInt32)jobData.customData2.w[i];
                    Single aliveTimePercent =
                        jobData.aliveTimePercent[i];
                    // aliveTimePercent runs 0 to 100; a threshold of 99 catches the end of life
                    // without needing an exact 100.
                    if (uniqueId > 0 &&
                        aliveTimePercent >=
                        kParticleLifetimeCompletedThreshold &&
                        particleIdsToIndices.ContainsKey(uniqueId))
                    {
                        particlesDied.AddNoResize(uniqueId);
                        particleIdsToIndices.Remove(uniqueId);
                        particleIds[i] = 0;
                    }
                    // poor man's fast ordered particle death detection: the slot's last id has
                    // died only while the map still places it in this slot. Id 0 is no particle,
                    // and a particle that moved was cached at its new slot.
                    UInt32 assignedUid = particleIds[i];
                    if (assignedUid != uniqueId &&
                        particleIdsToIndices.TryGetValue(assignedUid, out Int32 assignedIndex) &&
                        assignedIndex == i)
                    {
                        particleIdsToIndices.Remove(assignedUid);
                        particlesDied.AddNoResize(assignedUid);
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to get the local representation of a particle, retrieved
        /// in the last LateUpdate call.  The returned particle
        /// will not be updated again until a new update to the particle system
        /// arrives right before LateUpdate.
        /// </summary>
        /// <param name="particleUniqueId">Unique identifier for the particle,
        /// given primarily through "particle birth" callbacks from the
        /// particle system itself.</param>
        /// <param name="particle"></param>
        /// <returns></returns>
        public Boolean TryGetParticle(UInt32 particleUniqueId,
                                      out ParticleSystem.Particle particle)
        {
            // The index is only meaningful when the lookup succeeds; the returned particle is the
            // copy taken in the last refresh, not live data.
            Int32 indexOfParticle;
            // If particle is not alive, indexOfParticle will remain at it's
            // initial value of zero.
            if (particleIdsToIndices.TryGetValue(particleUniqueId,
                                                 out indexOfParticle))
            {
                particle = particleInstances[indexOfParticle];
                return true;
            }
            particle = new ParticleSystem.Particle();
            return false;
        }
        /// <summary>
        /// Optimized version of getting a particle's position in world space.
        /// </summary>
        /// <param name="particleUniqueId"></param>
        /// <param name="worldPosition"></param>
        /// <returns></returns>
        public Boolean TryGetParticleWorldPosition(
                            UInt32 particleUniqueId, out Vector3 worldPosition)
        {
            ParticleSystem.Particle subjectParticle;
            if (TryGetParticle(particleUniqueId, out subjectParticle))
            {
                // Particle positions are stored in the simulation space, so they are converted to
                // world space according to that setting.
                switch (particleSystem.main.simulationSpace)
                {
                    case ParticleSystemSimulationSpace.World:
                        worldPosition = subjectParticle.position;
                        break;
                    case ParticleSystemSimulationSpace.Custom:
                        worldPosition = particleSystem.main.
                                                 customSimulationSpace.
                                                 TransformPoint(
                                                     subjectParticle.position);
                        break;
                    case ParticleSystemSimulationSpace.Local:
                    default:
                        worldPosition = particleSystem.transform.TransformPoint(
                                            subjectParticle.position);
                        break;
                }
                return true;
            }

            else
            {
                worldPosition = Vector3.zero;
                return false;
            }
        }
        /// <summary>
        /// Copies up to the maximum number of Particles from the underlying
        /// particle system at the point in time this method is called.
        /// </summary>
        private void RefreshParticleInstanceData()
        {
            // Runs after the jobs complete, so the counter picks up ids assigned during the last
            // update before the next scheduling uses it.
            currentUniqueParticleId = maxIdContainerNativeArray[0];
            // Copies at most particleInstances.Length particles, which equals maxParticles from
            // the last enable.
            particleSystem.GetParticles(particleInstances);
        }
        /// <summary>
        /// In LateUpdate, any dead particle ids are sent to the dead particle
        /// callback actions.
        /// </summary>
        private void SendEvents()
        {
            // 1. Send death messages about what re-born particles died
            if (particleDied != null)
            {
                // Deaths are sent before births so a reused slot reports the old id ending before
                // the new one starting.
                foreach (UInt32 deadParticleId in particlesDiedLastUpdate)
                {
                    ParticleEventInfo eventInfo = new()
                    {
                        particleUniqueId = deadParticleId,
                    };
                    particleDied(eventInfo);
                }
            }

            // 2. Routinely send out birth messages for data recorders.
            if (particleBorn != null)
            {
                foreach (UInt32 bornParticleId in particlesBornLastUpdate)
                {
                    ParticleEventInfo eventInfo = new()
                    {
                        particleUniqueId = bornParticleId
                    };
                    particleBorn(eventInfo);
                }
            }
        }
        /// <summary>
        /// Must be late update because Unity's particle system custom
        /// data is modified in the update.
        /// </summary>
        private void LateUpdate()
        {
            // Without a particle system no caches were created, so there is nothing to send.
            if (particleSystem == null)
            {
                return;
            }
            // Jobs scheduled this frame must complete before their born/died lists are read on the
            // main thread.
            particleJobHandle.Complete();
            SendEvents();
            // Emptied once sent, so a frame without a particle update sends nothing again.
            particlesBornLastUpdate.Clear();
            particlesDiedLastUpdate.Clear();
            // Refreshing after events means listeners inside the callbacks still see the previous
            // frame's particle snapshot.
            RefreshParticleInstanceData();
        }
    }
}
