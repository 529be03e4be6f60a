// Something that the escape key closes: Escapable calls Escaped on the newest one.
public interface EscapableAction
{
	void Escaped();
}
