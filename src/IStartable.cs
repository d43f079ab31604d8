internal interface IStartable
{
    void Start();
}
