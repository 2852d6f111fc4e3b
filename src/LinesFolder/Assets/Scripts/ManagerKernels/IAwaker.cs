// A component MainManager awakes by hand at start (ObjectAwakeOnStart).
internal interface IAwaker
{
    void Awake();
}
