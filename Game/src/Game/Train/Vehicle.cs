/*
 * A vehicle is saved as a kind tag and restored as a new instance of the matching class. DeepCopy
 * clones a list through that round trip, so each copy keeps only its vehicle kind and none of the
 * original instance's other state.
 */
using System.Collections.Generic;
using System.Linq;


namespace Game.Train {
    public abstract class Vehicle {
        public abstract char GetChar();

        public abstract bool HasControlPost { get; }

        [System.Serializable]
        public class SavedVehicle {
            public enum VehicleType {
                Passenger,
                Cargo,
                Locomotive,
            }

            private readonly VehicleType type;

            private SavedVehicle() { }

            public SavedVehicle(Vehicle vehicle) {
                // Only PassengerCar, CargoCar and Locomotive can be saved. Any other subclass
                // throws here, and that also makes DeepCopy throw.
                if (vehicle is PassengerCar)
                    type = VehicleType.Passenger;
                else if (vehicle is CargoCar)
                    type = VehicleType.Cargo;
                else if (vehicle is Locomotive)
                    type = VehicleType.Locomotive;
                else
                    throw new System.Exception("Cannot save type " + vehicle);
            }

            public Vehicle Load() {
                switch (type) {
                    case VehicleType.Cargo:
                        return new CargoCar();
                    case VehicleType.Passenger:
                        return new PassengerCar();
                    case VehicleType.Locomotive:
                        return new Locomotive();
                    default:
                        throw new System.Exception("Cannoed load vehicel type " + type);
                }
            }
        }

        public static List<Vehicle> DeepCopy(List<Vehicle> prototypeVehicles) {
            return prototypeVehicles.Select(vehicle => new SavedVehicle(vehicle).Load()).ToList();
        }
    }
}
