/*
 * Named-pipe server typed with PWMessageHead, PWMessageBag and PWClient; default pipe "PWServer",
 * backlog 200.
 */
using WelneTro.Communication.Pipes;
using System.IO.Pipes;

namespace WelneTro.ProcessWatcher.Communication
{
	public class PWServer : NamePipeServer<PWMessageHead, PWMessageBag, PWClient>
	{
		public PWServer(string pipeName = "PWServer", int backBlog = 200)
			: base(pipeName, backBlog)
		{ }
	}
}
