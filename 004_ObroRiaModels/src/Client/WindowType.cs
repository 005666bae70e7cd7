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
        Verification
	}
}
