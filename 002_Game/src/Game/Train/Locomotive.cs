namespace Game.Train
{
    public class Locomotive : Vehicle
    {
        public override bool HasControlPost => true;
        
        /// <summary>
        /// Single-letter code identifying a locomotive.
        /// </summary>
        public override char GetChar()
        {
            return 'L';
        }
    }
}
