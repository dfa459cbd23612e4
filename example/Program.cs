using System;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia.Example
{
    /// <summary>
    /// Plays the host's part: calls a few of the library's jobs on input of its own, starts both
    /// components on GameObjects and drives their messages as the engine's loop would.
    /// </summary>
    public static class Program
    {
        private class PrintingListener : MonoBehaviour, ITransformChangeListener
        {
            public void TransformChanged()
            {
                Console.WriteLine($"transform of {gameObject.name} changed, now at {transform.position}");
            }
        }

        public static void Main()
        {
            // Which points of a 5 x 5 lattice lie inside a diamond.
            var points = new float2[25];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new float2(i % 5, i / 5);
            }
            var diamond = new[] { new float2(2.1f, -0.6f), new float2(4.6f, 2.1f), new float2(2.1f, 4.6f), new float2(-0.6f, 2.1f) };
            using (var filter = new PointsInsidePolygonFilter2D(points, diamond))
            {
                filter.ExecuteFilterJobSync();
                Console.WriteLine($"inside the diamond: {string.Join(" ", filter.filteredPointsArray)}");
            }

            // Blue-noise points over a 10 x 10 area, none closer than 1.
            using (var cloud = new PointCloud2DGrid(new float2(0), new float2(10), 1f, 7))
            {
                cloud.SetUp();
                cloud.GenerateBlueNoiseDistribution();
                Console.WriteLine($"blue noise: {cloud.pointArray.Length} points, first {cloud.pointArray[0]}");
            }

            // A transform change detector with a listener beside it.
            var mover = new GameObject("mover");
            var detector = mover.AddComponent<TransformChangeDetector>();
            detector.modesToExecute = TransformChangeDetector.Mode.Play;
            mover.AddComponent<PrintingListener>();
            mover.SendMessage("Start");
            mover.transform.position = new Vector3(1, 2, 3);
            mover.SendMessage("Update");
            mover.SendMessage("Update");

            // Particle events on a particle system that lives for one second.
            var emitter = new GameObject("emitter");
            var particleSystem = emitter.AddComponent<ParticleSystem>();
            var main = particleSystem.main;
            main.startLifetime = 1f;
            var events = emitter.AddComponent<ParticleSystemEvents>();
            events.particleBorn += info => Console.WriteLine($"particle {info.particleUniqueId} born");
            events.particleDied += info =>
            {
                if (info.particleUniqueId != 0)
                {
                    Console.WriteLine($"particle {info.particleUniqueId} died");
                }
            };
            particleSystem.Emit(3);
            for (int frame = 0; frame < 3; frame++)
            {
                particleSystem.Simulate(0.6f);
                emitter.SendMessage("LateUpdate");
            }
        }
    }
}
