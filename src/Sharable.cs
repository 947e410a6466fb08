/// <summary>
/// A sharing module of ARCCCollaboration: what it is offered as, the code its messages carry, the
/// parameters it sends and what it does with parameters that arrive.
/// </summary>
public interface Sharable
{
    string GetShareName();
    string GetIncomingShareName();
    string GetShareCode();
    void IncomingShare(string Settings);
    string OutgoingShare();
    bool Active();
    void Initialise();
}
