/// <summary>
/// A one-method contract: implementers receive PropertyUpdated, which takes no arguments.
/// </summary>
public interface ISharedPropertyUser
{
    void PropertyUpdated();
}
