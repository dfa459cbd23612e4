/*
 * Drives Unity components by sending their message methods (Start, Update, LateUpdate,
 * OnParticleCollision, OnParticleTrigger) with SendMessage, and runs a transform job that is
 * scheduled and completed at once. The particle tests share StartParticleSystem and Frame. Frame
 * first steps the simulation and then sends LateUpdate, and events are only checked after that, so
 * every assert on recorded events follows a Frame call. RecordedEvents subscribes to each
 * ParticleSystemEvents event and keeps the ids or collisions in the order they arrive.
 */
using System.Collections.Generic;
using System.Linq;
using Brivatia;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using Xunit;

namespace Brivatia.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Counts TransformChanged calls so a test can check how often a detector notified it.
        /// </summary>
        private class CountingListener : MonoBehaviour, ITransformChangeListener
        {
            public int changes;

            public void TransformChanged()
            {
                changes++;
            }
        }

        [Fact]
        public void TransformsToPositionsJobWritesEachWorldPosition()
        {
            var parent = new GameObject("parent").transform;
            parent.position = new Vector3(1, 0, 0);
            // With the parent at x 1 and scale 2, the child's local offset of 1 on y becomes 2 in
            // world space, so the child's world position is (1, 2, 0).
            parent.localScale = new Vector3(2, 2, 2);
            var child = new GameObject("child").transform;
            child.parent = parent;
            child.localPosition = new Vector3(0, 1, 0);

            var transforms = new TransformAccessArray(new[] { parent, child });
            using var positions = new NativeArray<float3>(2, Allocator.TempJob);
            // Complete waits until the job has written one position per transform, in the order of
            // the access array; only then are the transforms disposed and the array read.
            new TransformsToPositionsJob { positions = positions }.Schedule(transforms).Complete();
            transforms.Dispose();

            Assert.Equal(new float3[] { new float3(1, 0, 0), new float3(1, 2, 0) }, positions.ToArray());
        }

        [Fact]
        public void TransformChangeDetectorTellsEachListenerOnceAfterAMove()
        {
            var gameObject = new GameObject("watched");
            var detector = gameObject.AddComponent<TransformChangeDetector>();
            // Only Play is enabled here; the next test shows that under its default modes the
            // detector reports nothing.
            detector.modesToExecute = TransformChangeDetector.Mode.Play;
            var listeners = new[] { gameObject.AddComponent<CountingListener>(), gameObject.AddComponent<CountingListener>() };
            // Start is sent before the move so that the following Update sees the move as a change
            // and tells both listeners once.
            gameObject.SendMessage("Start");
            gameObject.transform.position = new Vector3(0, 1, 0);
            gameObject.SendMessage("Update");
            Assert.All(listeners, listener => Assert.Equal(1, listener.changes));

            // A second Update with no further move notifies nobody, so the count stays at 1.
            gameObject.SendMessage("Update");
            Assert.Equal(1, listeners[0].changes);
        }

        [Fact]
        public void TransformChangeDetectorStaysSilentOutsideItsModes()
        {
            var gameObject = new GameObject("watched");
            var detector = gameObject.AddComponent<TransformChangeDetector>();
            var listener = gameObject.AddComponent<CountingListener>();
            gameObject.SendMessage("Start");
            gameObject.transform.position = new Vector3(0, 1, 0);
            gameObject.SendMessage("Update");
            // With no modes set, the move goes unreported and shouldExecute is false; enabling
            // Edit and Play makes it true.
            Assert.Equal(0, listener.changes);
            Assert.False(detector.shouldExecute);

            detector.modesToExecute = TransformChangeDetector.Mode.Edit | TransformChangeDetector.Mode.Play;
            Assert.True(detector.shouldExecute);
        }

        [Fact]
        public void GetComponentsOnlyInChildrenFindsDescendantsButNeverTheObjectItself()
        {
            var root = new GameObject("root");
            var self = root.AddComponent<CountingListener>();
            var child = new GameObject("child");
            child.transform.parent = root.transform;
            var grandchild = new GameObject("grandchild");
            grandchild.transform.parent = child.transform;
            var deep = grandchild.AddComponent<CountingListener>();
            var sibling = new GameObject("sibling");
            sibling.transform.parent = root.transform;
            var near = sibling.AddComponent<CountingListener>();

            // Only descendants are searched, so the listener on root itself is left out; the
            // grandchild's listener, under the first child, comes before the sibling's.
            Assert.Equal(new[] { deep, near }, self.GetComponentsOnlyInChildren<CountingListener>());
            // An interface type argument finds the same two components, and string, which no
            // component can be, finds none.
            Assert.Equal(new ITransformChangeListener[] { deep, near }, self.GetComponentsOnlyInChildren<ITransformChangeListener>());
            Assert.Empty(self.GetComponentsOnlyInChildren<string>());
        }

        private class RecordedEvents
        {
            public readonly List<uint> born = new List<uint>();
            public readonly List<uint> died = new List<uint>();
            public readonly List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>();
            public readonly List<uint> entered = new List<uint>();
            public readonly List<uint> exited = new List<uint>();

            public RecordedEvents(ParticleSystemEvents events)
            {
                // Each handler keeps only the particle's unique id, except collisions, which are
                // kept whole.
                events.particleBorn += info => born.Add(info.particleUniqueId);
                events.particleDied += info => died.Add(info.particleUniqueId);
                events.particleCollision += collisions.Add;
                events.particleEnteredTrigger += info => entered.Add(info.particleUniqueId);
                events.particleExitedTrigger += info => exited.Add(info.particleUniqueId);
            }
        }

        private static (ParticleSystem, ParticleSystemEvents, RecordedEvents) StartParticleSystem()
        {
            var gameObject = new GameObject("particles");
            // The object sits at x 10, so local and world particle positions differ by that
            // offset.
            gameObject.transform.position = new Vector3(10, 0, 0);
            var particleSystem = gameObject.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particleSystem.main;
            // With a one-second lifetime, a particle is reported died on the first Frame that
            // takes its age past 1.
            main.startLifetime = 1f;
            var events = gameObject.AddComponent<ParticleSystemEvents>();
            return (particleSystem, events, new RecordedEvents(events));
        }

        private static void Frame(ParticleSystem particleSystem, float deltaTime)
        {
            particleSystem.Simulate(deltaTime);
            // LateUpdate is sent after Simulate so the events see the particles as just stepped.
            particleSystem.gameObject.SendMessage("LateUpdate");
        }

        [Fact]
        public void ParticleSystemEventsReportsBirthsDeathsCollisionsAndTriggers()
        {
            var (particleSystem, events, recorded) = StartParticleSystem();
            for (int i = 1; i <= 3; i++)
            {
                particleSystem.Emit(new ParticleSystem.EmitParams { position = new Vector3(0, i, 0) }, 1);
            }
            Frame(particleSystem, 0.4f);
            // Ids start at 1 and follow the order of emission.
            Assert.Equal(new uint[] { 1, 2, 3 }, recorded.born);
            Assert.Empty(recorded.died);
            // A frame in which the particle system does not update sends nothing again.
            particleSystem.gameObject.SendMessage("LateUpdate");
            Assert.Equal(3, recorded.born.Count);

            Assert.True(events.TryGetParticle(2, out ParticleSystem.Particle particle));
            // TryGetParticle returns the particle as the system stores it, in local space; the
            // world position adds the object's x of 10.
            Assert.Equal(new Vector3(0, 2, 0), particle.position);
            Assert.True(events.TryGetParticleWorldPosition(2, out Vector3 world));
            Assert.Equal(new Vector3(10, 2, 0), world);
            Assert.False(events.TryGetParticleWorldPosition(7, out world));
            // An unknown id returns false and sets the out value to zero.
            Assert.Equal(Vector3.zero, world);

            Frame(particleSystem, 0.4f);
            Assert.Equal(3, recorded.born.Count);
            // At an age of 0.8 s no particle has reached its 1 s lifetime.
            Assert.Empty(recorded.died);

            Frame(particleSystem, 0.4f);
            Frame(particleSystem, 0.4f);
            Frame(particleSystem, 0.4f);
            // By 2.0 s all three have died, and a dead id can no longer be looked up; the ids are
            // sorted first, so only the set of deaths is checked.
            Assert.Equal(new uint[] { 1, 2, 3 }, recorded.died.OrderBy(id => id));
            Assert.False(events.TryGetParticle(1, out _));
            Assert.Equal(0, particleSystem.particleCount);

            particleSystem.collisionEvents.Add(new ParticleCollisionEvent { intersection = new Vector3(1, 2, 3) });
            // The collision message forwards the system's collision events, and the one queued
            // here arrives with its intersection unchanged.
            particleSystem.gameObject.SendMessage("OnParticleCollision", new GameObject("wall"));
            Assert.Equal(new Vector3(1, 2, 3), recorded.collisions.Single().intersection);

            particleSystem.triggerParticles[ParticleSystemTriggerEventType.Enter] = new List<ParticleSystem.Particle> { new ParticleSystem.Particle { randomSeed = 42 } };
            particleSystem.gameObject.SendMessage("OnParticleTrigger");
            // The trigger event reports the particle's randomSeed, 42, as its unique id; only the
            // Enter list is filled, so nothing exits.
            Assert.Equal(new uint[] { 42 }, recorded.entered);
            Assert.Empty(recorded.exited);

            // A long-lived particle stepped in small steps spends several updates past the
            // threshold, and is reported died once.
            ParticleSystem.MainModule main = particleSystem.main;
            main.startLifetime = 4f;
            // These two take ids 4 and 5, because numbering carries on after the first three.
            particleSystem.Emit(2);
            recorded.died.Clear();
            for (int i = 0; i < 130; i++)
            {
                // 130 steps of 1/32 s reach 4.0625 s, just past the 4 s lifetime.
                Frame(particleSystem, 1f / 32);
            }
            Assert.Equal(new uint[] { 4, 5 }, recorded.died);
        }

        [Fact]
        public void ParticleSystemEventsKeepsIdsThroughSlotMovesAndFindsWorldPositionsInEachSpace()
        {
            var (particleSystem, events, recorded) = StartParticleSystem();
            particleSystem.Emit(new ParticleSystem.EmitParams { position = new Vector3(0, 1, 0) }, 1);
            Frame(particleSystem, 0.5f);
            // Particle 1 is emitted at y 1 and aged 0.5 s before particle 2 is emitted at y 2.
            particleSystem.Emit(new ParticleSystem.EmitParams { position = new Vector3(0, 2, 0) }, 1);
            // Particle 2 is held in its slot for an update before particle 1 dies.
            Frame(particleSystem, 0.3f);
            Frame(particleSystem, 0.3f);
            // After two more steps of 0.3 s, particle 1 is 1.1 s old and has died, while particle
            // 2, at 0.6 s, lives on.
            Assert.Equal(new uint[] { 1 }, recorded.died);

            // Particle 1 is gone, so particle 2 moves into its slot, and particle 3 takes the slot
            // that particle 2 left.
            Frame(particleSystem, 0.1f);
            particleSystem.Emit(1);
            Frame(particleSystem, 0.1f);
            // Particle 2 is still not reported died after changing slot, so ids follow the
            // particle rather than its slot.
            Assert.Equal(new uint[] { 1 }, recorded.died);
            Assert.True(events.TryGetParticleWorldPosition(2, out Vector3 world));
            // In the default local space, the world position is the stored (0, 2, 0) offset by the
            // object's x of 10.
            Assert.Equal(new Vector3(10, 2, 0), world);

            ParticleSystem.MainModule main = particleSystem.main;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            Assert.True(events.TryGetParticleWorldPosition(2, out world));
            // In world simulation space the stored position is already the world position, so the
            // object's offset is not added.
            Assert.Equal(new Vector3(0, 2, 0), world);

            main.simulationSpace = ParticleSystemSimulationSpace.Custom;
            main.customSimulationSpace = new GameObject("space").transform;
            main.customSimulationSpace.position = new Vector3(0, 0, 5);
            Assert.True(events.TryGetParticleWorldPosition(2, out world));
            // In custom space the offset comes from the given transform, here z 5, and not from
            // the particle system's object.
            Assert.Equal(new Vector3(0, 2, 5), world);
        }
    }
}
