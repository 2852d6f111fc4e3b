// A map skin's decoration set, in the order of MapWorldGenerator's decoration switch.
public enum SkinEnveromentType
{
    TIME_electric,
    DM_Mramor,
    DM_Tech,
    DM_Stone,
    ADV_egypet
}
