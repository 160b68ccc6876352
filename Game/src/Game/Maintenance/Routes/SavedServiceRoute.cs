/*
 * Converts service routes to and from serializable records that hold only plain fields.
 * SavedServiceRoute copies a ServiceRoute's id, name, steps, schedule and enabled flag, and
 * ToServiceRoute rebuilds a live route from those fields. Each step stores its kind as an int and
 * its path as two parallel float lists. Each schedule stores its TimeSpans as raw ticks, with -1
 * meaning no fired offset. SavedServiceRouteRun keeps a run's route snapshot, loco id and current
 * step index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    [Serializable]
    public class SavedServiceRoute
    {
        public string               Uuid;
        public string               Name;
        public List<SavedServiceRouteStep> Steps;
        public SavedServiceRouteSchedule Schedule;
        public bool                 Enabled;
        public SavedServiceRouteRun ActiveRun;

        private SavedServiceRoute() { } 

        public SavedServiceRoute(ServiceRoute route)
        {
            Uuid = route.Uuid;
            Name = route.Name;
            Steps = route.Steps.Select(s => new SavedServiceRouteStep(s)).ToList();
            Schedule = new SavedServiceRouteSchedule(route.Schedule);
            Enabled = route.Enabled;
        }

        public ServiceRoute ToServiceRoute()
        {
            // A null Uuid gets a fresh GUID and a null Schedule gets a default
            // ServiceRouteSchedule, so a record that lacks these fields still yields a usable
            // route.
            var route = new ServiceRoute(Uuid ?? Guid.NewGuid().ToString())
            {
                Name = Name,
                Enabled = Enabled,
                Schedule = Schedule?.ToSchedule() ?? new ServiceRouteSchedule()
            };

            // When Steps is null the route has no steps; otherwise each step is rebuilt through
            // ToStep in its stored order.
            if (Steps != null)
                foreach (var step in Steps)
                    route.Steps.Add(step.ToStep());
            return route;
        }
    }

    [Serializable]
    public class SavedServiceRouteRun
    {
        public SavedServiceRoute Route;
        public string LocoUuid;
        public int StepIndex;

        private SavedServiceRouteRun() { }

        public SavedServiceRouteRun(ServiceRouteRun run)
        {
            // The route is kept as a nested SavedServiceRoute snapshot; a run with no route or no
            // loco stores null in that field.
            Route = run.Route != null ? new SavedServiceRoute(run.Route) : null;
            LocoUuid = run.Loco?.Uuid;
            StepIndex = run.CurrentStepIndex;
        }
    }

    [Serializable]
    public class SavedServiceRouteStep
    {
        /// <summary>
        /// Kind holds the EServiceRouteStepKind value cast to int, and X and Y hold the destination
        /// cell.
        /// </summary>
        public int    Kind;       
        public float  X;          
        public float  Y;
        public List<float> PathX;  
        public List<float> PathY;

        private SavedServiceRouteStep() { } 

        public SavedServiceRouteStep(ServiceRouteStep step)
        {
            Kind = (int)step.Kind;
            X    = step.DestinationCell.x;
            Y    = step.DestinationCell.y;
            // A null or empty path leaves both PathX and PathY null, so ToStep restores a null
            // path.
            if (step.PathCells != null && step.PathCells.Count > 0)
            {
                PathX = step.PathCells.Select(c => c.x).ToList();
                PathY = step.PathCells.Select(c => c.y).ToList();
            }
        }

        public ServiceRouteStep ToStep()
        {
            List<Vector2> path = null;
            // The path is rebuilt only when both lists exist, are non-empty and have equal length;
            // PathX [1,2] with PathY [5] gives a null path rather than a partly paired one.
            if (PathX != null && PathY != null && PathX.Count > 0 && PathX.Count == PathY.Count)
            {
                path = new List<Vector2>(PathX.Count);
                for (int i = 0; i < PathX.Count; i++)
                    path.Add(new Vector2(PathX[i], PathY[i]));
            }
            return new ServiceRouteStep((EServiceRouteStepKind)Kind, new Vector2(X, Y), path);
        }
    }

    [Serializable]
    public class SavedServiceRouteSchedule
    {
        public long FirstOffsetTicks;
        public long PeriodTicks;
        public long LastFiredOffsetTicks;   

        /// <summary>
        /// Defaulting LastFiredOffsetTicks to -1 means a record built without the copy constructor
        /// restores no fired offset.
        /// </summary>
        private SavedServiceRouteSchedule() { LastFiredOffsetTicks = -1; }

        public SavedServiceRouteSchedule(ServiceRouteSchedule schedule)
        {
            FirstOffsetTicks   = schedule.FirstOffset.Ticks;
            PeriodTicks        = schedule.Period.Ticks;
            LastFiredOffsetTicks = schedule.LastFiredOffset?.Ticks ?? -1;
        }

        public ServiceRouteSchedule ToSchedule()
        {
            var schedule = new ServiceRouteSchedule(TimeSpan.FromTicks(FirstOffsetTicks),
                                                    TimeSpan.FromTicks(PeriodTicks));
            // A non-negative value restores LastFiredOffset and marks BaselineSeeded; with -1 the
            // new schedule keeps null and false.
            if (LastFiredOffsetTicks >= 0)
            {
                schedule.LastFiredOffset = TimeSpan.FromTicks(LastFiredOffsetTicks);
                schedule.BaselineSeeded  = true;            
            }
            return schedule;
        }
    }
}
