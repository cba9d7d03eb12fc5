namespace Evvovio.Common.Login;

/// <summary>
/// How a user logs in.
/// </summary>
public enum LoginUserTyp
{
	NoPassword,
	WindowsUser,
	PasswordUser,
}
