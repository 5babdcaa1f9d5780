/*
 * Defines queries for an object's children and whether it has any.
 */
using System.Collections;
 

namespace MAXControls
{
	public interface ITreeModel
	{
		IEnumerable GetChildren(object parent);
		bool HasChildren(object parent);
	}
}
