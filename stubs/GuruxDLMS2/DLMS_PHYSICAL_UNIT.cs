// Stand-in for the DLMS_PHYSICAL_UNIT enum of GuruxDLMS2 (outside library, no registry serves it):
// the units 009 names, with their IEC 62056-6-2 unit codes.
namespace GuruxDLMS2
{
    public enum DLMS_PHYSICAL_UNIT : byte
    {
        NONE = 0,
        SEC = 7,
        DEGREE_C = 9,
        MASS_KG = 20,
        ACTIVE_POWER_W = 27,
        REACTIVE_POWER_VAR = 29,
        ACTIVE_ENERGY_WH = 30,
        REACTIVE_ENERGY_VARH = 32,
        CURRENT_A = 33,
        VOLTAGE_V = 35,
        MAGN_FIELD_STRENGTH_AM = 42,
        FREQUENCY_HZ = 44,
        NO_UNIT = 255
    }
}
