/// <summary>
/// A one-method contract: implementers get an Escaped call, which takes no arguments.
/// </summary>
public interface EscapableAction
{
	void Escaped();
}
