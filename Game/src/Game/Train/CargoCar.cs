/*
 * Declares the cargo car, a vehicle without a control post that renders as 'C'.
 */
namespace Game.Train
{
    public class CargoCar : Vehicle
    {
        public override bool HasControlPost => false;

        public override char GetChar()
        {
            return 'C';
        }
    }
}
