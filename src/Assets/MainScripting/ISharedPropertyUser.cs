// A response that depends on shared properties: told when one of them changes.
public interface ISharedPropertyUser
{
    void PropertyUpdated();
}
