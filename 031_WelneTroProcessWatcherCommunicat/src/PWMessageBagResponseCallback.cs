namespace WelneTro.ProcessWatcher.Communication
{
	/// <summary>
	/// Gets the client, the reply or synthesized timeout bag, and msgRst.
	/// </summary>
	public delegate void PWMessageBagResponseCallback(PWClient comm, PWMessageBag msgRnd, PWMessageBag msgRst);
}
