// A world object that a touch ray can hit (MainManager.WorldCasting).
using static MyTouchModule;

internal interface TouchableObject
{
    bool Used { get; set; }
    void OnDown(MyTouch touch);
}
