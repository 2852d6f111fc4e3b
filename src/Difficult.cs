// Difficulty, in the order of the difficulty drop-down (index 2 is the hard one).
public enum Difficult
{
    Easy,
    Normal,
    Hard
}
