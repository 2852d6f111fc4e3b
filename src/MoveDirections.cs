// Allowed line directions as flags: Hor = 1, Ver = 2, Dia = 4, Zig = 8 (LineDirSelector).
[System.Flags]
public enum MoveDirections
{
    M0_Undefined = 0,
    M2_V = 2,
    /// <summary>
    /// Composite members OR the flags, e.g. 3 = Hor|Ver, 15 = all four.
    /// </summary>
    M4_HV = 3,
    M4_D = 4,
    M8_HVD = 7,
    Line = 8,
    M4_HVzigzag = 11,
    M4_Dzigzag = 12,
    M8_HVDzigzag = 15
}
