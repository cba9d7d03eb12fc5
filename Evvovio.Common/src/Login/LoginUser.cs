/*
 * Holds a logged-in user's Kürzel, name, terminal number and authentication type as settable
 * properties.
 */
namespace Evvovio.Common.Login;

public class LoginUser
{
	public string                Kürzel       { get; set; } = null!;
	public string                Name         { get; set; } = null!;
	public string                Terminalnummer { get; set; }
	public LoginUserTyp          AuthType     { get; set; }
}
