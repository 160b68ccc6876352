/*
 * Holds a named time-of-day span from Start to End, identified by a uuid. A serializable snapshot
 * class copies its four fields and rebuilds an equivalent window through Load.
 */
using System;
using Serilog;
using static Game.Contract.Contract;
using Log = Serilog.Log;

namespace Game.Contract {
    public class ContractWindow {
        public readonly string Uuid;
        public string Name;
        public TimeSpan Start;
        public TimeSpan End;

        public ContractWindow(string uuid, string name, TimeSpan start, TimeSpan end) {
            // A null uuid gets a fresh GUID string, so every window has an identifier. Load passes
            // the saved uuid back, so it survives a save and reload.
            Uuid = uuid ?? Guid.NewGuid().ToString();
            Name = name;
            Start = start;
            End = end;
        }

        public override string ToString() {
            return $"ContractWindow {Name} ({Uuid}) {Start}-{End}";
        }

        [Serializable]
        public class SavedContractWindow {
            private readonly string uuid;
            private readonly string name;
            private readonly TimeSpan start;
            private readonly TimeSpan end;

            private SavedContractWindow() {
            }

            public SavedContractWindow(ContractWindow window) {
                uuid = window.Uuid;
                name = window.Name;
                start = window.Start;
                end = window.End;
            }

            public ContractWindow Load() {
                return new ContractWindow(uuid, name, start, end);
            }
        }
    }
}
