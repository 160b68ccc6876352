/*
 * Pooled sprite for one vehicle of a train on the board. Setters for prototype, highlight and
 * operation mode only set redrawNeeded. RedrawIfNeeded later applies material and color once and
 * clears the flag. The sprite is picked from per-LOD arrays by vehicle type and shunting state.
 * Each frame, Update drives smoke particles from train speed, hides the sprite while the precision
 * key is held, and swaps the sprite when shunting starts or stops. A collision with another
 * train's vehicle ends the game, except where both trains share a node allocated for shunting.
 */
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Train;
using Pool;
using UnityEngine;

namespace Game.Board
{
    public class BoardVehicle : PooledObject, IFocusable
    {
        #region Serialized fields

        public SpriteRenderer SpriteRenderer;

        public ParticleSystem ParticleSystem;
        public BoxCollider2D ClickCollider;

        public Material MaterialNormal;
        public Material MaterialHover;
        public Material MaterialLod2;

        /// <summary>
        /// Indexed by lodLevel, so each array needs an entry for every LOD level the camera
        /// reports.
        /// </summary>
        public Sprite[] SpriteLoco;
        public Sprite[] SpriteLocoShunting;
        public Sprite[] SpritePassenger;
        public Sprite[] SpriteCargo;
        #endregion

        Vehicle vehicle;
        Colors colors;
        bool redrawNeeded = true;

        public BoardTrain ParentTrain;

        private Vector2 originalSize;

        float CurrentSpeed;
        private ParticleSystem.EmissionModule emissionModule;
        private ParticleSystem.MainModule mainModule;
        private bool highlight;
        private Game.Train.OperationMode trainOperationMode;

        /// <summary>
        /// Assigning the same vehicle does nothing. A new one gets its sprite at once, but color
        /// and material wait for RedrawIfNeeded.
        /// </summary>
        public Vehicle Prototype
        {
            get => vehicle;

            set
            {
                if (vehicle == value) return;
                vehicle = value;
                redrawNeeded = true;
                UpdateSprites(value);
            }
        }

        /// <summary>
        /// Write-only. The hover material appears only after the next RedrawIfNeeded.
        /// </summary>
        public bool Highlight
        {
            set
            {
                if (highlight == value) return;
                highlight = value;
                redrawNeeded = true;
            }
        }

        public Game.Train.OperationMode TrainOperationMode
        {
            set
            {
                if (trainOperationMode == value) return;
                trainOperationMode = value;
                redrawNeeded = true;
            }
        }

        private Vector3 orientation;

        bool coloredStations;

        private int lodLevel;

        private bool trainShunting;

        public Vector3 Center
        {
            set => this.transform.localPosition = value;
        }

        /// <summary>
        /// orientation is the vector from the head to the centre, so Center should be set before
        /// Head. An unchanged vector returns early. If twice its length is shorter than the
        /// original width, the sprite shrinks to that width. For example, with width 10, a head 3
        /// units away gives width 6 and a head 6 away keeps 10. The rotation maps the sprite's left
        /// onto the centre-minus-head vector, so its right side faces the head.
        /// </summary>
        public Vector3 Head
        {
            set
            {
                var diff = transform.localPosition - value;

                if (diff.Equals(orientation))
                    return;

                orientation = diff;

                SpriteRenderer.size = orientation.magnitude * 2f < originalSize.x ? new Vector2(orientation.magnitude * 2, originalSize.y) : originalSize;
                transform.localRotation = Quaternion.FromToRotation(Vector3.left, diff);
            }
        }

        private void Awake()
        {
            // Captured before any Head assignment can shrink the sprite. The particle modules are
            // stored once and used by UpdateSettings and Update.
            originalSize = SpriteRenderer.size;
            emissionModule = ParticleSystem.emission;
            mainModule = ParticleSystem.main;
            colors = Ctx.Deps.Colors;

            // punch
            arriveTween = transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f, 10, 1).SetAutoKill(false).OnKill(() => arriveTween = null);

            // These subscriptions are removed only in OnDestroy, so pooled instances that are
            // inactive keep receiving the events.
            Ctx.Deps.EventManager.StationColorChanged += ForceRedraw;
            Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            Ctx.Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            Ctx.Deps.EventManager.LodChanged += LodChanged;
        }

        public void OnEnable()
        {
            // Re-reads state that may have changed while the object sat in the pool. Without a
            // ParentTrain, trainShunting becomes false.
            trainShunting = ParentTrain?.Train.OperationMode == OperationMode.Shunting;
            UpdateSettings();
            InterfaceConfigurationChanged();
            LodChanged(Ctx.Deps.CameraController.BoardCamera.LodLevel);
        }

        /// <summary>
        /// Redraws first for the LOD2 material, then picks the sprite for the new level.
        /// </summary>
        void LodChanged(int newLevel)
        {
            lodLevel = newLevel;
            redrawNeeded = true;
            RedrawIfNeeded();
            UpdateSprites(vehicle);
        }

        private void OnDestroy()
        {
            arriveTween?.Kill();
            Ctx.Deps.EventManager.StationColorChanged -= ForceRedraw;
            Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            Ctx.Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        private void UpdateSettings()
        {
            emissionModule.enabled = PlayerSettings.GetTrainParticles();
        }

        private void InterfaceConfigurationChanged()
        {
            coloredStations = Ctx.Deps.InterfaceController.ColoredStationSigns;
            // ForceRedraw is skipped without a train, because RedrawIfNeeded reads
            // ParentTrain.Train for locomotives.
            if (ParentTrain != null)
            {
                ForceRedraw();
            }
        }

        private void Update()
        {
            if (ParentTrain is null)
                return;

            CurrentSpeed = ParentTrain.Train.CurrentSpeed;

            // Smoke is emitted only when CurrentSpeed times 3.6 exceeds 15. For example, speed 6
            // gives 21.6, and the rate is then between 6/120=0.05 and 6/60=0.1. Simulation speed
            // follows the game's time multiplier only while emitting.
            if (CurrentSpeed * 3.6f > 15)
            {
                emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(ParentTrain.Train.CurrentSpeed / 120,
                                                                             ParentTrain.Train.CurrentSpeed / 60);
                mainModule.simulationSpeed = Ctx.Deps.GameControllers.TimeController.TimeMultiplier;
            }
            else
            {
                emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            }

            // Writes the renderer only when its state disagrees with the key: hidden while the
            // precision key is held, shown otherwise.
            if (Ctx.Deps.InputController.PrecissionKeyPressed() == SpriteRenderer.enabled)
            {
                SpriteRenderer.enabled = !Ctx.Deps.InputController.PrecissionKeyPressed();
            }

            if ((ParentTrain.Train.OperationMode == OperationMode.Shunting) != trainShunting)
            {
                trainShunting = ParentTrain.Train.OperationMode == OperationMode.Shunting;
                UpdateSprites(vehicle);
            }
        }

        /// <summary>
        /// Base color depends on the vehicle type. A locomotive shows the highlighted color while
        /// ReverseOnceStopped is set. The LOD2 material takes priority over the hover material.
        /// With colored station signs, vehicles without a control post take the next station's
        /// color. Without a ParentTrain no color is written, yet the flag is still cleared.
        /// </summary>
        public void RedrawIfNeeded()
        {
            if (!redrawNeeded)
                return;

            Color color;
            if (vehicle is Locomotive)
            {
                color = ParentTrain.Train.ReverseOnceStopped ? colors.HighlightedColor : colors.LocomotiveColor;
            }
            else if (vehicle is PassengerCar)
            {
                color = colors.PassangerCarColor;
            }

            else
            {
                color = colors.CargoCarColor;
            }

            if (lodLevel == 2)
            {
                SpriteRenderer.sharedMaterial = MaterialLod2;
            }
            else if (highlight)
            {
                SpriteRenderer.sharedMaterial = MaterialHover;
            }
            else if (trainOperationMode == OperationMode.Shunting)
            {
                SpriteRenderer.sharedMaterial = MaterialNormal;
            }
            else
            {
                SpriteRenderer.sharedMaterial = MaterialNormal;
            }

            if (ParentTrain != null)
            {
                var nextStation = ParentTrain.Train.NextStationVisitForDispatching();
                if (coloredStations &&
                    nextStation != null &&
                    !vehicle.HasControlPost) // jsou(!) stanice zvýraznny, tak se zvýrazni i vozidlo
                {
                    SpriteRenderer.color = Colors.GetStationColor(nextStation.Station);
                }
                else
                {
                    SpriteRenderer.color = color;
                }
            }

            redrawNeeded = false;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            var collider = other.collider;

            // first check it it is a train collider
            var boardTrain = collider.GetComponentInParent<BoardTrain>();
            if (boardTrain == null) return;

            // ignore collision if outlined object is self or part of self
            if (boardTrain == ParentTrain) return;

            // ignore collision if train is not visible
            if (!ParentTrain.Train.TrainIsVisible) return;

            // ignore collisions in stations while shunting
            var justNode = boardTrain.Train.OccupiedNodes.Intersect(ParentTrain.Train.OccupiedNodes).FirstOrDefault();
            // Only the first node shared by both trains is checked for the shunting allocation
            // state.
            if (justNode != null && justNode.AllocationState == global::Game.Railroad.Node.State.Shunting) return;

            // game over on train collision
            Ctx.Deps.GameController.TrainCrashGameOver(GameController.ECrashType.Collision,
                                                       ParentTrain.Train.ReportingNumber,
                                                       boardTrain.Train.ReportingNumber);
        }

        /// <summary>
        /// Returns the object to the pool instead of destroying it, so the Awake subscriptions and
        /// tween stay alive.
        /// </summary>
        public void Clear()
        {
            ReturnToPool();
        }

        public Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }

        Tweener arriveTween;

        /// <summary>
        /// Replays the punch-scale tween built once in Awake: 0.2 scale, 0.3 seconds, 10
        /// vibrations. Auto-kill is off so it can be restarted on every arrival.
        /// </summary>
        public void Arrive()
        {     
            arriveTween.Restart();
        }


        public void ForceRedraw()
        {
            redrawNeeded = true;
            RedrawIfNeeded();
        }

        /// <summary>
        /// Any vehicle that is not a Locomotive or PassengerCar, including null, gets the cargo
        /// sprite. Only locomotives have a shunting variant.
        /// </summary>
        private void UpdateSprites(Vehicle vehicle)
        {
            switch (vehicle)
            {
                case Locomotive _:
                    SpriteRenderer.sprite = trainShunting ? SpriteLocoShunting[lodLevel] : SpriteLoco[lodLevel];
                    break;
                case PassengerCar _:
                    SpriteRenderer.sprite = SpritePassenger[lodLevel];
                    break;
                default:
                    SpriteRenderer.sprite = SpriteCargo[lodLevel];
                    break;
            }
        }
    }
}
