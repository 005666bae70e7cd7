namespace ObroRia.Models.Client
{
	/// <summary>
	/// The kind of window the client is running in.
	/// </summary>
	public enum WindowType
	{
		ThickClient,
		Extension,
		Widget,
		Popup,
        Verification,
        AutoFill,
        // The client window goes by several names; settings pages live in it too.
        Main = ThickClient,
        ClientWindow = ThickClient,
        Settings = ThickClient,
        VerificationCode = Verification
	}
}
