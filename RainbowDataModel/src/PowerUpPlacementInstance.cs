/*
 * Flags which power-ups (speed, tornado and oil) apply to the hill given by HillID, with each flag
 * set independently. The constructor assigns a fresh Id, and Clone gives each copy a cloned or new
 * Id.
 */
using Firewood;

namespace RainbowDataModel
{
	public class PowerUpPlacementInstance : ICloneable, IInstance
	{
        public GuidClass Id { get; set; }

        public int HillID { get; set; }
        public bool SpeedPower { get; set; }
        public bool TornadoPower { get; set; }
        public bool OilPower { get; set; }

        public object Clone()
        {
            PowerUpPlacementInstance clone = (PowerUpPlacementInstance)MemberwiseClone();

            clone.Id = Id != null ? (GuidClass)Id.Clone() : new GuidClass();

            return clone;
        }

        public PowerUpPlacementInstance()
        {
            Id = new GuidClass();
        }
	}
}
