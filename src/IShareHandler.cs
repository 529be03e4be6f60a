// Who a share is meant for.
public enum IShareType
{
    Broadcast,
    All,
    Asset,
    User,
    URL
}

// One kind of share in collaboration: builds its payload, names it, and acts on one that arrives.
public interface IShareHandler
{
    string ShareCommand { get; }
    string ActionName(string User, string Payload);
    bool CloseOnAccept();
    bool RemoveOnAccept();
    string GetPayload();
    IShareType GetShareType();
    void HandleShare(string Payload);
    string ShareName();
}
