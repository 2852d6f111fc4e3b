// Something on MainManager's escape stack that closes on Escape.
internal interface ESCAPECALLER
{
    void BackAction();
}
