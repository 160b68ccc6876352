/*
 * Base NetworkBehaviour for controllers; its Weaved override unconditionally returns true.
 */
using Game.Context;
using Mirror;
using Serilog;
using UnityEngine;

namespace Game.Controller {
    public class AbstractNetworkController : NetworkBehaviour {
        public override bool Weaved() {
            return true;
        }
    }
}
