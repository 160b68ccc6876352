/*
 * Draws one track segment as a line renderer with an overlaid speed line, choosing colour and
 * materials by camera LOD and buy state. Handlers subscribed in Awake and removed in OnDestroy
 * follow LOD, player settings and connection speed changes, moving the speed line above or behind
 * the track. Particle effects sample points along the line and run as coroutines tracked per
 * effect, repeating while the parent connection stays in a given visual state. Width blinks run as
 * DOTween sequences, and a separate optional line shows maintenance condition.
 */
using Game.Railroad;
using Utils;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

namespace Game.Board
{
	public class BoardTrackLine : MonoBehaviour
	{
		// Maintenance overlay: a line along the track coloured by its condition.
		[SerializeField] private LineRenderer conditionIndicator;

		/// <summary>
		/// Sorting order changes only when a value is passed; a missing indicator makes both
		/// condition setters no-ops.
		/// </summary>
		public void SetConditionIndicatorActive(bool active, int? sortingOrder = null)
		{
			if (conditionIndicator == null) return;
			conditionIndicator.gameObject.SetActive(active);
			if (sortingOrder.HasValue) conditionIndicator.sortingOrder = sortingOrder.Value;
		}

		public void SetConditionColor(Color color)
		{
			if (conditionIndicator == null) return;
			conditionIndicator.startColor = color;
			conditionIndicator.endColor = color;
		}

		public LineRenderer LineRenderer;
		public LineRenderer SpeedLine;
		public Material[] TrackMaterial;
		public Material[] TrackShineMaterial;
		public Material[] BuyModeTrackMaterial;
		public Material[] BuyModeTrackShineMaterial;
		public Color ColorAdjustment;
		public Color ColorAdjustmentLod2;

		[Header("Particles")]
		public TrackParticleEffect HighlighteForBuyEffect;
		public TrackParticleEffect PossibleToBuyEffect;
		public TrackParticleEffect PossibleRouteDestinationEffect;
		public TrackParticleEffect BuildDustEffect;

		/// <summary>
		/// Current camera LOD level; also the index into every material array.
		/// </summary>
		private int _lodLevel;
		private Sequence blinkAnimation;
		private Color currentColor;
		private float speedLineOriginalWidth;
		private int speedLineOriginalSortingOrder;
		private int originalSortingOrder;
		private Coroutine speedLineCoroutine;
		private BoardConnection boardConnection;
		private float originalWidth;

		private void Awake()
		{
			originalWidth = LineRenderer.startWidth;

			SetSpeedIndicatorActive(false);

			// Copies the end width onto the start width so both match, and keeps it as the width
			// the speed line returns to.
			speedLineOriginalWidth = SpeedLine.startWidth = SpeedLine.endWidth;
			speedLineOriginalSortingOrder = SpeedLine.sortingOrder;
			originalSortingOrder = LineRenderer.sortingOrder;

			// Applies the current setting once before subscribing, since only later changes arrive
			// as events.
			SettingsChanged();
			Ctx.Deps.EventManager.LodChanged += LodChanged;
			Ctx.Deps.EventManager.ConnectionSpeedChanged += ConnectionSpeedChanged;
			Ctx.Deps.EventManager.SettingsChanged += SettingsChanged;
			boardConnection = GetComponentInParent<BoardConnection>();
		}

		private void OnDestroy()
		{
			Ctx.Deps.EventManager.LodChanged -= LodChanged;
			Ctx.Deps.EventManager.ConnectionSpeedChanged -= ConnectionSpeedChanged;
			Ctx.Deps.EventManager.SettingsChanged -= SettingsChanged;

			blinkAnimation?.Kill();
			if (speedLineCoroutine != null)
			{
				StopCoroutine(speedLineCoroutine);
				speedLineCoroutine = null;
			}
		}
		
		private void OnEnable()
		{
			// Pulls the camera's current LOD whenever the object is enabled, so colour, materials
			// and speed line placement match it at once.
			LodChanged(Ctx.Deps.CameraController.BoardCamera.LodLevel);
		}

		private void SettingsChanged()
		{
			// With speed colours enabled for construction the speed line stays above the track;
			// otherwise it goes back behind.
			if (PlayerSettings.GetShowSpeedColorsConstruction())
			{
				TrackSpeedOver();
				return;
			}

			TrackSpeedBehind();
		}

		public void PlayHighlightedForBuyEffect(BoardConnection connection)
		{
			var trackParticleEffect = HighlighteForBuyEffect;
			List<Vector3> particlePoints = GetParticlePoints(trackParticleEffect);

			// All four play methods follow this pattern: stop the effect's previous coroutine, if
			// any, then start a new one over freshly sampled points.
			if (trackParticleEffect.ParticlesCoroutine != null)
			{
				StopCoroutine(trackParticleEffect.ParticlesCoroutine);
			}

			trackParticleEffect.ParticlesCoroutine = StartCoroutine(EmitParticles(particlePoints, trackParticleEffect, connection));
		}

		public void PlayPossibleToBuyEffect(BoardConnection connection)
		{
			var trackParticleEffect = PossibleToBuyEffect;
			List<Vector3> particlePoints = GetParticlePoints(trackParticleEffect);

			if (trackParticleEffect.ParticlesCoroutine != null)
			{
				StopCoroutine(trackParticleEffect.ParticlesCoroutine);
			}

			trackParticleEffect.ParticlesCoroutine = StartCoroutine(EmitParticles(particlePoints, trackParticleEffect, connection));
		}

		public void PlayPossibleRouteDestinationEffect(BoardConnection connection)
		{
			var trackParticleEffect = PossibleRouteDestinationEffect;
			List<Vector3> particlePoints = GetParticlePoints(trackParticleEffect);

			if (trackParticleEffect.ParticlesCoroutine != null)
			{
				StopCoroutine(trackParticleEffect.ParticlesCoroutine);
			}

			trackParticleEffect.ParticlesCoroutine = StartCoroutine(EmitParticles(particlePoints, trackParticleEffect, connection));
		}

		public void PlayBuildDustEffect(BoardConnection connection)
		{
			var trackParticleEffect = BuildDustEffect;
			List<Vector3> particlePoints = GetParticlePoints(trackParticleEffect);

			if (trackParticleEffect.ParticlesCoroutine != null)
			{
				StopCoroutine(trackParticleEffect.ParticlesCoroutine);
			}
			trackParticleEffect.ParticlesCoroutine = StartCoroutine(EmitParticles(particlePoints, trackParticleEffect, connection));

			// The dust system is detached from this track and handed to its DestroyAfterTime
			// component with the longest start lifetime.
			trackParticleEffect.Particles.transform.SetParent(null);
			trackParticleEffect.Particles.GetComponent<DestroyAfterTime>().DestroyAfter(trackParticleEffect.Particles.main.startLifetime.constantMax);
		}

		private List<Vector3> GetParticlePoints(TrackParticleEffect trackParticleEffect)
		{
			Vector3[] points = new Vector3[LineRenderer.positionCount];
			LineRenderer.GetPositions(points);

			// Local positions are converted to world space so particles sit where the line is
			// drawn.
			if (!LineRenderer.useWorldSpace)
			{
				for (int i = 0; i < points.Length; i++)
				{
					points[i] = transform.TransformPoint(points[i]);
				}
			}

			// Needs at least one position, as the end point is read first. Each segment then adds
			// floor(length / DistanceBetweenParticles) evenly spaced points, starting at its first
			// vertex and stopping short of its second. Example: a 40-unit segment with spacing 16
			// gives floor(2.5) = 2 points, at 0 and 20 units along; a segment shorter than the
			// spacing adds none.
			var particlePoints = new List<Vector3> { points[points.Length - 1] };
			for (int i = 0; i < points.Length - 1; i++)
			{
				int subdivisions = Mathf.FloorToInt(Vector3.Distance(points[i], points[i + 1]) / trackParticleEffect.DistanceBetweenParticles);
				for (int j = 0; j < subdivisions; j++)
				{
					float t = j / (float)subdivisions;
					Vector3 p = Vector3.Lerp(points[i], points[i + 1], t);
					particlePoints.Add(p);
				}
			}

			return particlePoints;
		}

		private IEnumerator EmitParticles(List<Vector3> particlePoints, TrackParticleEffect trackParticleEffect, BoardConnection connectionToHighlight)
		{
			List<ParticleSystem> particleSystemsToEmit = trackParticleEffect.Particles.GetComponentsInChildren<ParticleSystem>().ToList();
			particleSystemsToEmit.Add(trackParticleEffect.Particles);

			// A null position picks a random sampled point separately for each system; a given
			// position is used as is.
			void SpawnParticle(Vector3? spawnPosition)
			{
				foreach (var particle in particleSystemsToEmit)
				{
					var randomSphere = Vector3.zero;
					if (trackParticleEffect.BurstInRandomSphereDirections)
					{
						randomSphere = UnityEngine.Random.onUnitSphere;

						// Random directions are flipped into the hemisphere facing the transform's
						// forward axis.
						if (Vector3.Dot(randomSphere, transform.forward) < 0)
						{
							randomSphere = -randomSphere;
						}
					}

					var main = particle.main;
					ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

					emitParams.position = spawnPosition ?? particlePoints[UnityEngine.Random.Range(0, particlePoints.Count)];
					// With ranged lifetime each particle gets a random value between the system's
					// constant min and max; otherwise the constant lifetime is used.
					emitParams.startLifetime = trackParticleEffect.UseRangedStartLifeTime ? UnityEngine.Random.Range(main.startLifetime.constantMin, main.startLifetime.constantMax) : particle.main.startLifetime.constant;
					emitParams.startColor = main.startColor.color;
					emitParams.velocity = trackParticleEffect.BurstInRandomSphereDirections ? main.startSpeed.constant * randomSphere : Vector3.zero;

					particle.Emit(emitParams, trackParticleEffect.NumOfParticlesInSamePosition);
				}
			}

			// The initial burst either covers every sampled point or emits at one random point.
			if (trackParticleEffect.SpawnAtAllPositions)
			{
				foreach (var position in particlePoints)
				{
					SpawnParticle(position);
				}
			}
			else
			{
				SpawnParticle(null);
			}
			// Waits out the longest lifetime of the initial burst before any repeat emission.
			yield return new WaitForSeconds(trackParticleEffect.Particles.main.startLifetime.constantMax);

			// Repeating effect loop
			while (connectionToHighlight.State == trackParticleEffect.PlayWhileState && !trackParticleEffect.PlayOnlyOnce)
			{
				var position = particlePoints[UnityEngine.Random.Range(0, particlePoints.Count)];

				foreach (var particle in particleSystemsToEmit)
				{
					ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
					var main = particle.main;

					emitParams.position = position;
					// Repeat emissions take directions inside the unit sphere with no hemisphere
					// flip, so their speed varies with the vector's length.
					emitParams.velocity = trackParticleEffect.BurstInRandomSphereDirections ? UnityEngine.Random.insideUnitSphere * main.startSpeed.constant : Vector3.zero;
					emitParams.startLifetime = trackParticleEffect.UseRangedStartLifeTime ? UnityEngine.Random.Range(main.startLifetime.constantMin, main.startLifetime.constantMax) : particle.main.startLifetime.constant;
					emitParams.startColor = main.startColor.color;

					particle.Emit(emitParams, 1);
				}

				yield return new WaitForSeconds(1f);
			}
		}

		#region Speed

		private void TrackSpeedOver()
		{
			UpdateSortingOrderForRouting(false);
			// Puts the speed line five sorting orders above the track and ten units narrower,
			// after returning the track to its original order.
			SpeedLine.sortingOrder = LineRenderer.sortingOrder + 5;
			SpeedLine.startWidth = SpeedLine.endWidth = speedLineOriginalWidth - 10;
		}

		private void TrackSpeedBehind()
		{
			SpeedLine.sortingOrder = speedLineOriginalSortingOrder;
			SpeedLine.startWidth = SpeedLine.endWidth = speedLineOriginalWidth;
		}

		#endregion Speed

		private void LodChanged(int newLevel)
		{
			_lodLevel = newLevel;

			RefreshColorAndMaterials();

			// When speed colours are off, only LOD 2 raises the speed line over the track; other
			// levels keep it behind.
			if (!PlayerSettings.GetShowSpeedColorsConstruction())
			{
				if (_lodLevel == 2)
				{
					TrackSpeedOver();
				}
				else
				{
					TrackSpeedBehind();
				}
			}
		}

		private void ConnectionSpeedChanged(Connection connection, int oldspeed, int newspeed)
		{
			// Reacts only in building mode with speed colours off and on an active object; the
			// connection and speed arguments are not read, so any speed change triggers it.
			if (Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Building || PlayerSettings.GetShowSpeedColorsConstruction())
			{
				return;
			}

			if (!gameObject.activeSelf)
			{
				return;
			}

			TrackSpeedOver();
			// Restarts the timer, so the speed line stays on top until five seconds after the
			// latest change.
			if (speedLineCoroutine != null)
			{
				StopCoroutine(speedLineCoroutine);
				speedLineCoroutine = null;
			}
			speedLineCoroutine = StartCoroutine(ReturnSpeedLinesBack());
		}

		private IEnumerator ReturnSpeedLinesBack()
		{
			if (PlayerSettings.GetShowSpeedColorsConstruction())
			{
				yield break;
			}

			yield return new WaitForSeconds(5f);
			TrackSpeedBehind();
		}

		public Bounds GetBounds()
		{
			return this.LineRenderer.bounds;
		}

		public void SetPositions(Vector3[] pointsArray)
		{
			this.LineRenderer.positionCount = pointsArray.Length;
			this.LineRenderer.SetPositions(pointsArray);
			
			this.SpeedLine.positionCount = pointsArray.Length;
			this.SpeedLine.SetPositions(pointsArray);
		}

		public Vector3[] GetWorldPositions()
		{
			Vector3[] positions = new Vector3[this.LineRenderer.positionCount];
			this.LineRenderer.GetPositions(positions);

			for (int i = 0; i < positions.Length; i++)
			{
				// Shifts by the object's world position only; the transform's rotation and scale
				// are not applied here, unlike GetParticlePoints.
				positions[i] += this.transform.position; 
			}

			return positions;
		}

		public void SetColor(Color currentColor)
		{
			this.currentColor = currentColor;

			this.RefreshColorAndMaterials();
		}

		private void RefreshColorAndMaterials()
		{
			// Below LOD 2 the base colour is multiplied component-wise by ColorAdjustment; from
			// LOD 2 ColorAdjustmentLod2 is added. Example: (1, 0.5, 0, 1) times (0.8, 0.8, 0.8, 1)
			// gives (0.8, 0.4, 0, 1).
			Color currentColor = this._lodLevel < 2 ? this.currentColor * this.ColorAdjustment : this.currentColor + this.ColorAdjustmentLod2;

			this.LineRenderer.startColor = currentColor;
			this.LineRenderer.endColor = currentColor;
			
			this.UpdateMaterials();
		}

		public void UpdateSortingOrderForRouting(bool routingActive)
		{
			// Routing puts the track at a fixed sorting order of 51; otherwise the order captured
			// in Awake is restored.
			LineRenderer.sortingOrder = routingActive ? 51 : originalSortingOrder;
		}

		private void UpdateMaterials()
		{
			if (boardConnection == null)
			{
				boardConnection = GetComponentInParent<BoardConnection>();
			}
			// Buy-mode materials apply only while the parent connection shows PossibleToBuy. The
			// shine variant is chosen whenever the adjusted start colour differs from the default
			// colour, and the speed line always takes the plain one. Each array needs an entry for
			// every LOD level reached.
			if (boardConnection?.State == VisualState.PossibleToBuy)
			{
				LineRenderer.sharedMaterial = LineRenderer.startColor == Ctx.Deps.Colors.DefaultColor ? BuyModeTrackMaterial[this._lodLevel] : BuyModeTrackShineMaterial[this._lodLevel];
				SpeedLine.sharedMaterial = BuyModeTrackMaterial[this._lodLevel];
			}
			else
			{
				LineRenderer.sharedMaterial = LineRenderer.startColor == Ctx.Deps.Colors.DefaultColor ? TrackMaterial[this._lodLevel] : TrackShineMaterial[this._lodLevel];
				SpeedLine.sharedMaterial = TrackMaterial[this._lodLevel];
			}
		}

		public void Blink()
		{
			// Completing first snaps any running blink to its end so the next one starts from the
			// original width.
			blinkAnimation?.Complete();
			
			// Only the start width is animated: up by 18 units in 0.05 s, then back in 0.05 s; the
			// field is cleared when the sequence is killed.
			blinkAnimation = DOTween.Sequence()
				.Append(DOTween.To(() => LineRenderer.startWidth, (value) => LineRenderer.startWidth = value, originalWidth + 18, 0.05f).SetEase(Ease.InExpo))
				.Append(DOTween.To(() => LineRenderer.startWidth, (value) => LineRenderer.startWidth = value, originalWidth, 0.05f).SetEase(Ease.OutExpo))
				.SetAutoKill().OnKill(() => blinkAnimation = null)
				.Play();
		}

		public void SetVisibility(bool visible)
		{
			// Hides only the track line; the speed line and condition indicator keep their own
			// visibility.
			this.LineRenderer.enabled = visible;
		}
		
		[Serializable]
		public class TrackParticleEffect
		{
			public ParticleSystem Particles;
			/// <summary>
			/// Holds the running emission coroutine so a replay can stop it first.
			/// </summary>
			public Coroutine ParticlesCoroutine;
			public int NumOfParticlesInSamePosition = 2;
			public VisualState PlayWhileState;
			public bool PlayOnlyOnce = false;
			[Tooltip("Set to true to spawn particles at all the track calculated positions")]
			public bool SpawnAtAllPositions = false;
			public float DistanceBetweenParticles = 16f;
			[Tooltip("If true, StartSpeed of the particles will be used to burst the particles in random sphere directions")]
			public bool BurstInRandomSphereDirections = false;
			[Tooltip("Set to true if the start life time of the particles system is a constant and not a random value between two constants")]
			public bool UseRangedStartLifeTime = true;
		}

		public void SetSpeedColor(Color speedColor)
		{
			this.SpeedLine.startColor = this.SpeedLine.endColor = speedColor;
		}

		public void SetSpeedIndicatorActive(bool active)
		{
			this.SpeedLine.gameObject.SetActiveWithCheck(active);
		}
	}
}
