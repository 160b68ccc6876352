namespace Game.Train
{
    public class Locomotive : Vehicle
    {
        public override bool HasControlPost => true;

        /// <summary>
        /// A maintenance depot's service loco; it keeps the loco's reporting number while coupled
        /// to another train.
        /// </summary>
        public bool IsServiceUnit { get; set; }
        public string ServiceReportingNumber { get; set; }
        
        /// <summary>
        /// Single-letter code identifying a locomotive.
        /// </summary>
        public override char GetChar()
        {
            return 'L';
        }
    }
}
