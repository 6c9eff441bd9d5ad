/*
 * Plain data for one profile cycle: start and on times for fluid, air and vacuum, an optional
 * repeat count, and a field-by-field copy.
 */
namespace CBProFirmwareUtils
{
    public class ProfileCycle
    {
        public int FluidStartTime { get; set; }
        public int FluidOnTime { get; set; }

        public int AirStartTime { get; set; }
        public int AirOnTime { get; set; }

        public int VacuumStartTime { get; set; }
        public int VacuumOnTime { get; set; }

        public int? Repeats { get; set; }

        /// <summary>
        /// Every member is a value type, so after the copy the two objects share no state.
        /// </summary>
        public void CopyFrom(ProfileCycle src)
        {
            FluidStartTime = src.FluidStartTime;
            FluidOnTime = src.FluidOnTime;

            AirStartTime = src.AirStartTime;
            AirOnTime = src.AirOnTime;

            VacuumStartTime = src.VacuumStartTime;
            VacuumOnTime = src.VacuumOnTime;

            Repeats = src.Repeats;
        }
    }
}
