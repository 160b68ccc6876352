/*
 * Declares the passenger car, a vehicle without a control post that renders as 'P'.
 */
namespace Game.Train
{
    public class PassengerCar : Vehicle
    {
        public override bool HasControlPost => false;
        
        public override char GetChar()
        {
            return 'P';
        }
    }
}
