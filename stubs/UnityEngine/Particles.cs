// Unity engine stand-in for ParticleSystem. No particles are simulated: a system plays from its creation
// (play on awake) until its duration and the particles' start lifetime have passed, unless it loops.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Color32 startColor;
		}

		public struct MinMaxGradient
		{
			public Gradient gradient;

			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem system;

			internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get { return system.colorOverLifetimeEnabled; } set { system.colorOverLifetimeEnabled = value; } }
			public MinMaxGradient color { get { return system.colorOverLifetimeColor; } set { system.colorOverLifetimeColor = value; } }
		}

		bool colorOverLifetimeEnabled;
		MinMaxGradient colorOverLifetimeColor;
		[NonSerialized] float startTime = Time.time;	// a clone starts playing when made

		public Color startColor = Color.white;
		public float startLifetime = 1f;
		public bool loop = false;
		public int maxParticles = 1000;

		public float duration { get { return 1f; } }

		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

		public bool isPlaying { get { return loop || Time.time < startTime + duration + startLifetime; } }

		// No particle is alive in the stand-in.
		public int GetParticles(Particle[] particles)
		{
			return 0;
		}

		public void SetParticles(Particle[] particles, int size)
		{
		}
	}
}
