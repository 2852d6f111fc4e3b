// A cell's flow directions, one bit each in MapCell's direction bytes.
public enum CellDir : byte
{
    Up = 1,
    UpRight = 2,
    Right = 4,
    RightDown = 8,
    Down = 16,
    DownLeft = 32,
    Left = 64,
    LeftUp = 128
}
