using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Remote Control for ARC.
/// </summary>
public class ARCRemoteControl : MonoBehaviour
{
    public enum ControlMode { None, Broadcasting, Watching }
    public ControlMode Mode = ControlMode.None;

    /// <summary>
    /// Class for controlled actions.
    /// </summary>
    public class PendingAction
    {
        public string Code;
        public string Param;
        public float LastUpdate = -1f;

        /// <summary>
        /// Initiailse.
        /// </summary>
        /// <param name="C">Message Code.</param>
        /// <param name="P">Message Parameters.</param>
        public PendingAction(string C, string P)
        {
            Code = C;
            Param = P;
            LastUpdate = Time.time;
        }
    }

    /// <summary>
    /// Queued events to process, such as selection based events.
    /// </summary>
    [HideInInspector]
    public List<PendingAction> Pending = new List<PendingAction>();

    /// <summary>
    /// Access to collaboration network.
    /// </summary>
    private static ARCCCollaboration ARC;

    /// <summary>
    /// Initialise.
    /// </summary>
    private void Start()
    {
        ARC = DataCore.GetCore().GetComponent<ARCCCollaboration>();
    }

    /// <summary>
    /// Process pending messages.
    /// </summary>
    private void Update()
    {
        // A broadcaster sends where its camera is; Queue merges these to one message per half second.
        if (Mode == ControlMode.Broadcasting) TriggerShare("LOCATION", true);

        // Returns early so an empty queue costs nothing each frame.
        if (Pending.Count == 0) return;

        // Iterates backwards so RemoveAt does not skip the following entry.
        for(int i=Pending.Count-1;i>=0;i--)
        {
            // If half second has passed, send that last packet.
            if ((Time.time - Pending[i].LastUpdate) > 0.5f)
            {
                ARC.SendText("CAST|" + Pending[i].Code + "|" + Pending[i].Param);
                Pending.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Override a queued item.
    /// </summary>
    /// <param name="A">The new action.</param>
    private void Queue(PendingAction A)
    {
        foreach (PendingAction P in Pending)
        {
            if (A.Code == P.Code)
            {
                // A newer action with the same code replaces the parameters but keeps the first
                // timestamp, so a steady stream still sends at least every half second.
                P.Param = A.Param;
                return;
            }
        }

        Pending.Add(A);
    }

    /// <summary>
    /// Trigger a share event for remote control.
    /// </summary>
    /// <param name="ShareCode">Share Code of the Sharable Module.</param>
    /// <param name="HappensFast">Whether or not this event happens fast (i.e. every update).</param>
    public static void TriggerShare(string ShareCode, bool HappensFast = false)
    {
        // Does nothing unless the core object carries an ARCRemoteControl.
        ARCRemoteControl ARCR = DataCore.GetCore().GetComponent<ARCRemoteControl>();

        if (ARCR == null) return; // No remote control.

        if (ARCR.Mode == ControlMode.Broadcasting)
        {
            // Let's find it!
            foreach (Sharable S in ARC.Modules)
            {
                // Only the first module with this code that returns parameters is sent.
                if (S.GetShareCode() == ShareCode)
                {
                    string Parameters = S.OutgoingShare();
                    if (Parameters != string.Empty)
                    {
                        // Events that fire every frame are merged per code through Queue instead
                        // of each being sent.
                        if (!HappensFast)
                        {
                            ARC.SendText("CAST|" + ShareCode + "|" + Parameters);
                        }
                        else
                        {
                            ARCR.Queue(new PendingAction(ShareCode, Parameters));
                        }

                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trigger an action for remote control.
    /// </summary>
    /// <param name="Code">Message Code.</param>
    /// <param name="Parameters">Message Parameters.</param>
    /// <param name="HappensFast">Whether or not this is a lots of messages event (i.e. on update).</param>
    public static void Action(string Code, string Parameters, bool HappensFast = false)
    {
        ARCRemoteControl ARCR = DataCore.GetCore().GetComponent<ARCRemoteControl>();

        if (ARCR == null) return; // No remote control.

        // Only a broadcaster sends; None and Watching drop the action.
        if (ARCR.Mode == ControlMode.Broadcasting)
        {
            if (!HappensFast)
            {
                ARC.SendText("CAST|" + Code + "|" + Parameters);
            }
            else
            {
                ARCR.Queue(new PendingAction(Code, Parameters));
            }
        }
    }
}
