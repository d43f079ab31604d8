internal interface IStateHolder
{
    bool IsAvailable();

    object GetState();

    void Reset();
}
