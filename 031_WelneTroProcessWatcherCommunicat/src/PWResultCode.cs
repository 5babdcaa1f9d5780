/*
 * Result codes; Timeout is -1, whose top bit makes IsError true.
 */
namespace WelneTro.ProcessWatcher.Communication
{
	public enum PWResultCode
	{
		Timeout = -1,
		OK = 0,
	}
}
