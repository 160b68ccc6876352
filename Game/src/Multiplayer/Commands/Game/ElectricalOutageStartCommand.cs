/*
 * Starts an electrical outage incident on each peer from a shared seed. Run picks an area with the
 * seed and gathers the sensors in it. It records each sensor's prior malfunction state and the
 * expiry time under the incident id, then marks the sensors malfunctioned and shows a
 * notification. The matching end command restores sensors from this record, so the snapshot has to
 * be taken before any sensor is changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Maintenance;
using Game.Maintenance.Incidents;
using Game.Railroad;
using Game.Railroad.Sensor;
using Mirror;
using UnityEngine;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("electricalOutageStart")]
public class ElectricalOutageStartCommand : AbstractCommand
{
    public string IncidentId = null!;
    /// <summary>
    /// Only the seed is sent; each peer derives the outage area from it locally through
    /// AreaSelector in Run.
    /// </summary>
    public int Seed;
    public float DurationSeconds;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.Write(IncidentId ?? "");
        writer.Write(Seed);
        writer.Write(DurationSeconds);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        IncidentId = reader.ReadString();
        Seed = reader.ReadInt();
        DurationSeconds = reader.ReadFloat();
    }

    public override bool Validate() => !string.IsNullOrEmpty(IncidentId);

    public override void Run()
    {
        // Get the Controller
        var disruptions = Context.Ctx.Deps.DisruptionSystem as DisruptionsController;
        if (disruptions == null)
        {
            return;
        }

        // Check if duplicate incident message
        if (disruptions.GetSensorOutage(IncidentId) != null)
        {
            return; // duplicate delivery
        }

        // Select the area
        var area = AreaSelector.Select(Seed, ElectricalIncidentModule.ElectricalMaxRadiusHops, ElectricalIncidentModule.ElectricalMinAreaElements, ElectricalIncidentModule.ElectricalSeedRadiusWorld, ElectricalIncidentModule.ElectricalAreaEligible);
        if (area == null)
        {
            return;
        }

        // Collect the sensors that are "near"
        var affected = ElectricalIncidentModule.CollectAffectedSensors(area);
        if (affected.Count == 0)
        {
            return;
        }

        // Snapshot current malfunction states BEFORE flipping anything
        var snap = new Dictionary<Node, bool>();
        foreach (var s in affected)
        {
            if (s != null)
            {
                // Keying by node means a sensor listed twice keeps a single entry holding its
                // state from before the outage.
                snap[s] = s.IsMalfunctioned;
            }
        }

        // Compute the current time
        var now = Context.Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;

        var entry = new ActiveSensorOutage
        {
            Id = IncidentId,
            SensorSnapshots = snap,
            ExpiresAt = now + TimeSpan.FromSeconds(Math.Max(0f, DurationSeconds)),
        };

        // The entry is registered before any sensor changes; its ActivePanel is filled in later,
        // once the notification exists.
        disruptions.RegisterSensorOutage(entry);

        // Make all sensors malfunction and send an event out
        foreach (var s in affected)
        {
            // Sensors that are already malfunctioning are skipped, so no second malfunction event
            // is raised for them, and their snapshot value of true keeps them malfunctioning when
            // the outage ends.
            if (s == null || s.IsMalfunctioned)
            {
                continue;
            }
            s.SetMalfunctioned(true);
            Context.Ctx.Deps.EventManager.TriggerNodeMalfunctioned(s);
        }

        // Show the notification
        Bounds? epicenter = area.Epicenter?.BoardNode != null
            ? area.Epicenter.BoardNode.GetBounds()
            : (Bounds?)null;
        // The notification gets every node of the area, while the epicenter bounds stay null when
        // the area has no epicenter or the epicenter has no board node.
        var affectedNodes = new List<Node>(area.Area.Count);
        foreach (var (n, _) in area.Area) { affectedNodes.Add(n); }
        entry.ActivePanel = IncidentNotifier.ShowActive(
            IncidentStrings.ElectricalTitle(),
            IncidentStrings.ElectricalBody(),
            entry.ExpiresAt,
            epicenter,
            affectedNodes);
    }

    /// <summary>
    /// The duration is shown with no decimals and rounded, so 42.6 seconds prints as 43s.
    /// </summary>
    public override string ToString() =>
        $"{nameof(ElectricalOutageStartCommand)} id={IncidentId} seed={Seed} dur={DurationSeconds:0}s";
}
