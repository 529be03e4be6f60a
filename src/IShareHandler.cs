/// <summary>
/// Share kinds, and the handler contract: a command, names, the payload out and in, a share type
/// and what happens on accept.
/// </summary>
public enum IShareType
{
    Broadcast,
    All,
    Asset,
    User,
    URL
}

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
